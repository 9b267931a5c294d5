/*
 * Wraps one REST resource of the server in a generic client. The constructor builds the resource's
 * base URL from Constants.ApiUrl and an object name. When a user is logged in, it also attaches a
 * Basic authorization header built from the current token. Each public method builds a URL under
 * that base, sends one request and turns the body into T, a list of T, a bool, a number, a string
 * or bytes. Most methods share one path: a success status is parsed, a 404 calls
 * ExceptionHelper.ReLogin and falls through to a fallback, and any other status is thrown.
 * Exceptions caught in the method go to ExceptionHelper.HandlingExceptions before a fallback value
 * is returned. DoLoginAsync and DoRegisterAsync overwrite the instance's default authorization
 * header, so later calls on that instance send the new one.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Xamarin.Essentials;
using System.Net;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace TALVITIA.Services
{
    /// <summary>
    /// T is the model type the resource sends and receives; it is used both as a request body and
    /// as the target of JSON deserialization, so it must round-trip through the shared serializer
    /// options.
    /// </summary>
    class TALVITIAClient<T>
    {
        /// <summary>
        /// One HttpClient per instance; its default headers are shared by every request this
        /// instance makes, so a header replaced by a login or register call applies to all later
        /// calls here.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Filled lazily by GetJsonSerializerOptions and then reused for every serialize and
        /// deserialize call on this instance.
        /// </summary>
        JsonSerializerOptions serializerOptions;

        /// <summary>
        /// Base URL for this resource, fixed at construction; every method builds its request URL
        /// by appending to it.
        /// </summary>
        private string restUrl;
        /// <summary>
        /// Used to build server routes such as Get{name}sByPage and Get{name}Count, so it must
        /// match the server's naming exactly, including letter case where the server cares.
        /// </summary>
        private string _objectName;

        /// <summary>
        /// The authorization header is read from the global login state only here, once. An
        /// instance created before login sends no header unless DoLoginAsync or DoRegisterAsync
        /// later sets one on it.
        /// </summary>
        public TALVITIAClient(string objectName)
        {
            _objectName = objectName;
            GetInsecureHandler();
            client = new HttpClient();

            // The object name becomes the last path segment, e.g. "Course" gives ".../api/Course",
            // and every other route is appended to this.
            restUrl = string.Format(Constants.ApiUrl, objectName);
            if (Constants.CurrentLoginInfo != null && Constants.CurrentLoginInfo.IsLogin)
            {
                // The credential is token, then "#", then the current function id, UTF-8 encoded
                // and then Base64 encoded; for example token "abc" and function id 5 give "abc#5",
                // which is sent as "Basic YWJjIzU=".
                string credentialBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(Constants.CurrentLoginInfo.Token + "#" + Constants.CurrentFuncID));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentialBase64);
            }
            // Applies to every request from this instance; a call that runs longer throws, and
            // that exception is caught by the calling method and passed to HandlingExceptions.
            client.Timeout = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Sends the whole current login record as the credential on a GET to the base URL. On
        /// success it replaces the global login record with the server's reply.
        /// Constants.CurrentLoginInfo must already be set: if it is null, the first assignment
        /// throws, and that exception is caught and handled like any other.
        /// </summary>
        public async Task DoLoginAsync()
        {
            Uri uri = new Uri(restUrl);
            try
            {
                // These two fields are stamped before serialization so the server receives the app
                // version and the device manufacturer inside the credential.
                Constants.CurrentLoginInfo.AppVersion = Constants.AppVersion;
                Constants.CurrentLoginInfo.MobileOS = DeviceInfo.Manufacturer;
                string json = JsonSerializer.Serialize(Constants.CurrentLoginInfo, GetJsonSerializerOptions());

                // Here the Basic credential is the Base64 of the full JSON login record, not
                // token#funcid as in the constructor. Because it replaces the default header,
                // every later request on this instance also carries this JSON credential.
                string credentialBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentialBase64);
                HttpResponseMessage response = await client.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // The reply becomes the new global login record; AppVersion is set again right
                    // after, so the local app version wins over whatever the server returned.
                    Constants.CurrentLoginInfo = JsonSerializer.Deserialize<LoginInfo>(result, GetJsonSerializerOptions());
                    Constants.CurrentLoginInfo.AppVersion = Constants.AppVersion;
                    // The raw response text, not the parsed object, is what gets stored under
                    // "token".
                    StoreHelper.Set("token", result);
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// Uses the current login record as the credential, without restamping version or
        /// manufacturer as DoLoginAsync does, and posts the registration data as the JSON body.
        /// </summary>
        public async Task<bool> DoRegisterAsync(RegisterInfo registerInfo)
        {
            Uri uri = new Uri(restUrl);
            try
            {
                string json = JsonSerializer.Serialize(Constants.CurrentLoginInfo, GetJsonSerializerOptions());

                string credentialBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentialBase64);

                var content = new StringContent(JsonSerializer.Serialize(registerInfo, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // Only a body that equals "true" after trimming counts as success; the
                    // comparison is case-sensitive, so "True" or "1" give false.
                    if (result.Trim() == "true")
                        return true;
                    else return false;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                    // Reached only after the 404 branch has called ReLogin; any other failure
                    // status was thrown and ends in the catch, which also returns false.
                    return false;
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// Posts a JSON array of ids to {base}/Collect and returns the raw body on success. Callers
        /// must tell three outcomes apart: the server's text, a message built from the reason
        /// phrase after a 404, or an empty string after any exception.
        /// </summary>
        public async Task<string> Collect(IEnumerable<Guid> lst)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/Collect"));
            // The URL and body are built before the try, so a serialization failure here reaches
            // the caller instead of HandlingExceptions; the same layout is used by most methods
            // below.
            var content = new StringContent(JsonSerializer.Serialize(lst, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // Reached only on 404, after ReLogin; the returned text is a fixed message prefix
                // followed by the reason phrase, so it is not empty.
                return ("服务器出错：" + response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                // An empty string marks that an exception was handled, including the one thrown
                // for non-404 failure statuses.
                return "";
            }
        }

        /// <summary>
        /// Like Collect but posts to {base}/NewCollect and expects a JSON array of ids back. On a
        /// non-404 failure the thrown message is the response body rather than the reason phrase,
        /// so the server's own error text reaches HandlingExceptions. Null is returned both after a
        /// 404 and after an exception.
        /// </summary>
        public async Task<IEnumerable<Guid>> NewCollect(IEnumerable<Guid> lst)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/NewCollect"));
            var content = new StringContent(JsonSerializer.Serialize(lst, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<IEnumerable<Guid>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(await response.Content.ReadAsStringAsync()); 
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the resource id in the query string and the tag list as the JSON body. The success
        /// body must be a JSON string holding a Guid, for example
        /// "\"0f8fad5b-d9cb-469f-a165-70867728950e\"", because it is deserialized with the shared
        /// options. Null means a 404 or an exception.
        /// </summary>
        public async Task<Guid?> CollectAndLabeling(Guid resid,List<Tag> tags) 
        {
            Uri uri = new Uri(string.Format($"{restUrl}/CollectAndLabeling?resid={UrlEncoder.Default.Encode(resid.ToString())}"));
            var content = new StringContent(JsonSerializer.Serialize(tags, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<Guid>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(await response.Content.ReadAsStringAsync());
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Posts ids to {base}/UnCollect; the success body is converted with the ToBool extension,
        /// and false is returned for a 404, a non-404 failure and any exception alike.
        /// </summary>
        public async Task<bool> UnCollect(IEnumerable<Guid> lst)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/UnCollect"));
            var content = new StringContent(JsonSerializer.Serialize(lst, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// Posts one serialized T to the base URL and reads the body through ToBool. A successful
        /// HTTP status whose body ToBool rejects is still reported as false.
        /// </summary>
        public async Task<bool> CreateAsync(T obj)
        {
            Uri uri = new Uri(restUrl);
            var content = new StringContent(JsonSerializer.Serialize(obj, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends exactly the same request as CreateAsync(T): a POST of the serialized object to the
        /// base URL, with the body read through ToBool.
        /// </summary>
        public async Task<bool> CreateByJsonAsync(T obj)
        {
            Uri uri = new Uri(restUrl);
            var content = new StringContent(JsonSerializer.Serialize(obj, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// A List&lt;T&gt; argument binds to this overload rather than CreateAsync(T), so the body
        /// is a JSON array of T posted to the same base URL.
        /// </summary>
        public async Task<bool> CreateAsync(List<T> obj)
        {
            Uri uri = new Uri(restUrl);
            var content = new StringContent(JsonSerializer.Serialize(obj, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// PUT to {base}/{id}; id is inserted without URL encoding, so it must already be
        /// path-safe.
        /// </summary>
        public async Task<bool> ChangeAsync(string id, T obj)
        {
            Uri uri = new Uri($"{restUrl}/{id}");
            // This body is produced by the Serialize extension, not by GetJsonSerializerOptions as
            // the other methods do, so its JSON settings are whatever that extension applies.
            var content = new StringContent(obj.Serialize(), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns object rather than a typed result: on success a parsed JsonNode, otherwise the
        /// placeholder created below, so callers must type-test the result.
        /// </summary>
        public async Task<object> PutAsync(IEnumerable<T> items)
        {
            // Starts as a plain object so that a 404 or a handled exception still returns a
            // non-null value; a caller checking for null cannot detect failure.
            object returnValue = new object();

            Uri uri = new Uri(restUrl);
            var content = new StringContent(JsonSerializer.Serialize(items, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // JsonNode.Parse gives a JsonObject, JsonArray or JsonValue depending on the
                    // body, and null when the body is the JSON literal null.
                    returnValue = System.Text.Json.Nodes.JsonNode.Parse(result);
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }

            // Single exit point for all three outcomes: parsed node, placeholder after 404, or
            // placeholder after a handled exception.
            return returnValue;
        }

        /// <summary>
        /// DELETE to {base}/{id}; id is not URL encoded.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            Uri uri = new Uri($"{restUrl}/{id}");

            try
            {
                HttpResponseMessage response = await client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    // Any success status counts as deleted; the response body is never read.
                    return true;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// The route is built by appending "s" to the object name, so with object name "Course",
        /// pageIndex 2 and pageSize 20 the request is
        /// {base}/GetCoursesByPage?pageIndex=2&amp;pageSize=20. Whether pages start at 0 or 1 is up
        /// to the server.
        /// </summary>
        public async Task<IEnumerable<T>> GetListByPageAsync(int pageIndex, int pageSize)
        {
            IEnumerable<T> rets = null;
            // string.Format is applied to the already interpolated text, so a literal brace
            // reaching this string would make Format throw before the try; the same holds wherever
            // Format wraps an interpolated URL below.
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}sByPage?pageIndex={pageIndex}&pageSize={pageSize}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());

                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Same paging route as the overload above with an extra id filter, for example
        /// {base}/GetCoursesByPage?id=7&amp;pageIndex=1&amp;pageSize=20 for object name "Course".
        /// </summary>
        public async Task<IEnumerable<T>> GetListByPageAsync(int id, int pageIndex, int pageSize)
        {
            IEnumerable<T> rets = null;
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}sByPage?id={id}&pageIndex={pageIndex}&pageSize={pageSize}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Search by text on the Get{name}sByWhere route. The key is URL encoded before the try, so
        /// a null key fails when the URL is built and that exception reaches the caller.
        /// </summary>
        public async Task<IEnumerable<T>> GetListByWhereAsync(string key, int pageIndex, int pageSize)
        {
            IEnumerable<T> rets = null;
            // Encoding the key keeps characters such as "&", "=" or spaces from breaking the
            // query; "a b&c" is sent as "a%20b%26c".
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}sByWhere?key={UrlEncoder.Default.Encode(key)}&pageIndex={pageIndex}&pageSize={pageSize}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same ByWhere route as GetListByWhereAsync with a typeid added before the key,
        /// so one server action serves both filtered and unfiltered searches.
        /// </summary>
        public async Task<IEnumerable<T>> GetListByTypeAsync(int typeid, string key, int pageIndex, int pageSize)
        {
            IEnumerable<T> rets = null;
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}sByWhere?typeid={typeid}&key={UrlEncoder.Default.Encode(key)}&pageIndex={pageIndex}&pageSize={pageSize}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// GET {base}/{id} deserialized as a list, unlike GetAsync, which reads the same URL shape
        /// as a single T; the server route decides which shape comes back.
        /// </summary>
        public async Task<IEnumerable<T>> GetListAsync(int id)
        {
            IEnumerable<T> rets = null;
            Uri uri = new Uri(string.Format($"{restUrl}/{id}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// GET on the bare base URL, read as the whole collection; null means a 404 or a handled
        /// exception, not an empty list.
        /// </summary>
        public async Task<IEnumerable<T>> GetListAsync()
        {
            IEnumerable<T> rets = null;
            Uri uri = new Uri(restUrl);

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());

                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// The Guid is formatted by interpolation in its default hyphenated form, such as
        /// 0f8fad5b-d9cb-469f-a165-70867728950e, and appended as the last path segment.
        /// </summary>
        public async Task<T> GetAsync(Guid id)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/{id}"));

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // default(T) is null for reference types, but for a value type T it is a
                // real-looking value, so callers cannot tell failure from data in that case.
                return default(T);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Same as the Guid overload, but the string id goes into the path as given, with no
        /// encoding.
        /// </summary>
        public async Task<T> GetAsync(string id)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/{id}"));

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return default(T);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Count for a search key on Get{name}Count; the body is converted with ToInt.
        /// </summary>
        public async Task<int> GetCount(string key)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}Count?key={UrlEncoder.Default.Encode(key)}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToInt();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // A 404 and a handled exception both yield 0, so a zero result cannot be told
                // apart from a genuine empty count.
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return 0;
            }
        }

        /// <summary>
        /// Count filtered by numeric id on the same Get{name}Count route.
        /// </summary>
        public async Task<int> GetCount(int id)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/Get{_objectName}Count?id={id}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToInt();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return 0;
            }
        }
     
        /// <summary>
        /// Reads a JSON array of integers; the server defines what each position counts.
        /// </summary>
        public async Task<List<int>> GetStateCount()
        {
            // The interpolated text has no placeholder, so the extra _objectName argument changes
            // nothing and the route is always {base}/GetStateCount.
            Uri uri = new Uri(string.Format($"{restUrl}/GetStateCount", _objectName));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<List<int>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw body for a key on {base}/GetString.
        /// </summary>
        public async Task<string> GetString(string key)
        {
            Uri uri = new Uri(string.Format($"{restUrl}/GetString?key={UrlEncoder.Default.Encode(key)}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // After a 404 the result is an empty string, while a handled exception gives null,
                // so callers can tell the two apart.
                return "";
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }
      
        /// <summary>
        /// Each dictionary entry becomes one multipart part typed application/octet-stream, with
        /// file name {guid}.jpg, whatever the bytes actually contain. An empty dictionary posts a
        /// multipart body with no parts.
        /// </summary>
        public async Task<string> UploadFilesAsync(Dictionary<Guid, byte[]> files)
        {
            Uri uri = new Uri(restUrl);
            try
            {
                var content = new MultipartFormDataContent();

                foreach (var key in files.Keys)
                {
                    var streamContent = new StreamContent(files[key].BytesToStream());
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");

                    // The Guid key alone is the file name the server sees, for example
                    // 0f8fad5b-d9cb-469f-a165-70867728950e.jpg.
                    streamContent.Headers.ContentDisposition.FileName = key.ToString() + ".jpg";
                    content.Add(streamContent);
                }

                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // Reached only on 404 after ReLogin; throwing here sends the 404 case through
                // HandlingExceptions too, so every non-success outcome of this method returns
                // null.
                throw new Exception(response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// The file name goes in the query string of the base URL itself, not under a sub-route,
        /// and it is URL encoded.
        /// </summary>
        public async Task<byte[]> DownloadFile(string  fileName)
        {
            Uri uri = new Uri(string.Format($"{restUrl}?fileName={ UrlEncoder.Default.Encode(fileName)}"));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    // The body is expected to be a JSON string of Base64 text, which
                    // System.Text.Json turns into bytes; for example "\"AQID\"" gives the three
                    // bytes 1, 2, 3.
                    return JsonSerializer.Deserialize<byte[] >(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Generic GET on {base}/{funcName} that returns a list of T. Parameter keys go into the
        /// query as given and only values are URL encoded, so {"name": "x y"} gives ?name=x%20y.
        /// With no parameters no "?" is added. routeParameters must not be null, because Count is
        /// read before the try.
        /// </summary>
        public async Task<IEnumerable<T>> GetItemAsync(string funcName, IDictionary<string, string> routeParameters)
        {
            IEnumerable<T> rets = null;
            Uri uri;
            if (routeParameters.Count > 0)
            {
                // Pairs are joined in the dictionary's enumeration order; the server should not
                // rely on parameter order.
                string customQuery = string.Join(
                                            "&",
                                            routeParameters.Select(
                                                p => p.Key + "=" + UrlEncoder.Default.Encode(p.Value)
                                                )
                                       );
                uri = new Uri(string.Format($"{restUrl}/{funcName}?{customQuery}"));
            }
            else
            {
                uri = new Uri(string.Format($"{restUrl}/{funcName}"));
            }
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Like GetItemAsync but sends the id list as a JSON body in a PUT and reads a list of T
        /// back. Here the URL is built inside the try, so an invalid URL or a null dictionary is
        /// handled and returns null instead of reaching the caller.
        /// </summary>
        public async Task<IEnumerable<T>> DoPutAsync(string funcName, List<Guid> guids, IDictionary<string, string> routeParameters)
        {
            IEnumerable<T> rets = null;
            try
            {
                Uri uri;

                if (routeParameters.Count > 0)
                {
                    string customQuery = string.Join(
                                                "&",
                                                routeParameters.Select(
                                                    p => p.Key + "=" + UrlEncoder.Default.Encode(p.Value)
                                                    )
                                           );
                    uri = new Uri(string.Format($"{restUrl}/{funcName}?{customQuery}"));
                }
                else
                {
                    uri = new Uri(string.Format($"{restUrl}/{funcName}"));
                }
                var content = new StringContent(JsonSerializer.Serialize(guids, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    rets = JsonSerializer.Deserialize<IEnumerable<T>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                    return rets;
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return rets;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// POST with an empty body to {base}/{funcName}; arguments travel only in the query string,
        /// and the body is read through ToBool.
        /// </summary>
        public async Task<bool> DoPost(string funcName, IDictionary<string, string> routeParameters)
        {
            // Unlike GetItemAsync there is no empty check, so an empty dictionary still produces a
            // URL ending in "?", for example {base}/Refresh?.
            string customQuery = string.Join(
                                                "&",
                                                routeParameters.Select(
                                                    p => p.Key + "=" + UrlEncoder.Default.Encode(p.Value)
                                                    )
                                           );
            Uri uri = new Uri(string.Format($"{restUrl}/{funcName}?{customQuery}"));
            // The content is an empty string, yet it is still labelled application/json.
            var content = new StringContent("", System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsStringAsync()).ToBool();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return false;
            }
        }

        /// <summary>
        /// Same request as DoPost, but the success body is returned as text.
        /// </summary>
        public async Task<string> DoPostString(string funcName, IDictionary<string, string> routeParameters)
        {
            string customQuery = string.Join(
                                                "&",
                                                routeParameters.Select(
                                                    p => p.Key + "=" + UrlEncoder.Default.Encode(p.Value)
                                                    )
                                           );
            Uri uri = new Uri(string.Format($"{restUrl}/{funcName}?{customQuery}"));
            var content = new StringContent("", System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                // After a 404 the caller receives the reason phrase as if it were the result,
                // while a handled exception gives null.
                return response.ReasonPhrase;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }

        /// <summary>
        /// Posts the serialized object to {base}/h5 and expects a JSON array of strings back. A 404
        /// returns an empty list and a handled exception returns null.
        /// </summary>
        public async Task<List<string>> TenPay(T obj)
        {
            Uri uri = new Uri(restUrl + "/h5");
            var content = new StringContent(JsonSerializer.Serialize(obj, GetJsonSerializerOptions()), System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<List<string>>(await response.Content.ReadAsStringAsync(), GetJsonSerializerOptions());
                }
                else
                {
                    // 未获得授权，跳转到登录框
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ExceptionHelper.ReLogin();
                    else
                        throw new Exception(response.ReasonPhrase);
                }
                return new List<string>();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
                return null;
            }
        }
 

        /// <summary>
        /// Builds a handler whose certificate check accepts any certificate whose issuer is exactly
        /// "CN=localhost" and, for all others, accepts only when the platform reports no policy
        /// errors. It creates and returns a new handler on each call.
        /// </summary>
        HttpClientHandler GetInsecureHandler()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback =
                (message, cert, chain, errors) =>
                {
                    // The issuer comparison is an exact, case-sensitive string match, so an issuer
                    // such as "CN=localhost, O=Dev" does not take this branch.
                    if (cert.Issuer.Equals("CN=localhost"))
                        return true;
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };
            return handler;
        }

        /// <summary>
        /// 初始化序列化器
        /// </summary>
        /// <returns></returns>
        public JsonSerializerOptions GetJsonSerializerOptions()
        {
            // Lazily fetched once per instance and then reused. There is no locking, so two
            // concurrent first calls may each fetch options, and the last assignment is kept.
            if (serializerOptions == null)
            {
                serializerOptions = StringHelper.GetJsonSerializerOptions();
            }
            return serializerOptions;
        }

     
    }
}
