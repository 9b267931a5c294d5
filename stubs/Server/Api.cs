// The stand-in for the app's backend: the endpoints, one per call the app's TALVITIAClient makes
// (see ../../../shared/ref/api.md). Replies follow the client: JSON with camelCase names, raw text
// for GetString/DoPostString/uploads, "true"/"false" for ToBool, a bare integer for counts; 404 only
// for a missing or unknown session, 403 for a staff endpoint called by a non-staff user.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TALVITIA.StandIn.Server;

public partial class Store
{
    static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static IResult Json(JsonNode? n) => Results.Text(n?.ToJsonString(Out) ?? "null", "application/json; charset=utf-8");
    static IResult Json(IEnumerable<JsonObject> items) =>
        Results.Text("[" + string.Join(",", items.Select(i => i.ToJsonString(Out))) + "]", "application/json; charset=utf-8");
    static IResult Text(string s) => Results.Text(s, "text/plain; charset=utf-8");
    static IResult Bool(bool b) => Text(b ? "true" : "false");

    /// <summary>Request bodies: property names are read case-insensitively (first letter lowered).</summary>
    static JsonNode? Norm(JsonNode? n)
    {
        if (n is JsonObject o)
        {
            var r = new JsonObject();
            foreach (var (k, v) in o) r[k.Length > 0 ? char.ToLowerInvariant(k[0]) + k[1..] : k] = Norm(v);
            return r;
        }
        return n is JsonArray a ? new JsonArray(a.Select(Norm).ToArray()) : n?.DeepClone();
    }

    static JsonNode? Parse(string s)
    {
        try { return Norm(JsonNode.Parse(s)); }
        catch (Exception) { return null; }
    }

    /// <summary>Drops the navigation properties the app sends along (nested objects and lists).</summary>
    static JsonObject Strip(JsonObject o)
    {
        foreach (var k in o.Where(p => p.Value is JsonObject or JsonArray).Select(p => p.Key).ToList()) o.Remove(k);
        return o;
    }

    static JsonObject Body(string body) => Strip(Parse(body) as JsonObject ?? new JsonObject());
    static List<Guid> Guids(string body) =>
        (Parse(body) as JsonArray ?? new JsonArray()).Select(x => Guid.TryParse(x?.ToString(), out var g) ? g : Guid.Empty).ToList();

    static string Decode(string auth)
    {
        try { return Encoding.UTF8.GetString(Convert.FromBase64String(auth[(auth.IndexOf(' ') + 1)..].Trim())); }
        catch (FormatException) { return ""; }
    }

    /// <summary>The session header is Basic base64("token#funcId"), split at the last '#'.</summary>
    JsonObject? SessionUser(string auth)
    {
        var raw = Decode(auth);
        var i = raw.LastIndexOf('#');
        return sessions.TryGetValue(i < 0 ? raw : raw[..i], out var uid) ? Find("User", uid.ToString()) : null;
    }

    internal IResult Handle(HttpContext ctx, string obj, string? seg, string body, Dictionary<string, byte[]>? upload)
    {
        lock (Gate)
        {
            SendDuePlans();
            var rq = ctx.Request;
            string m = rq.Method, o = obj.ToLowerInvariant(), f = (seg ?? "").ToLowerInvariant();
            string Q(string k) => rq.Query[k].ToString();
            int Qi(string k, int d) => int.TryParse(Q(k), out var i) ? i : d;
            IEnumerable<JsonObject> Page(IEnumerable<JsonObject> items)
            {
                int size = Qi("pageSize", 20), index = Qi("pageIndex", 1);
                size = size < 1 ? 20 : size;
                return items.Skip((Math.Max(index, 1) - 1) * size).Take(size);
            }

            if (o == "login")
            {
                var li = Parse(Decode(rq.Headers.Authorization.ToString())) as JsonObject ?? new JsonObject();
                return m == "GET" ? Json(Login(li)) : Bool(Register(li, Parse(body) as JsonObject));
            }
            var me = SessionUser(rq.Headers.Authorization.ToString());
            if (me == null && !(m == "GET" && o is "tag" or "district" or "appinfo" or "minio"))
                return Results.NotFound();
            var uid = G(me, "userId");
            bool staff = IsStaff(me);
            var forbidden = Results.StatusCode(403);
            var none = Enumerable.Empty<JsonObject>();

            switch (o)
            {
                case "appinfo":
                {
                    var a = Find("AppInfo", seg)?.DeepClone() as JsonObject;
                    if (a != null && ForcedVersion != null)
                    {
                        a["appVersion"] = ForcedVersion;
                        a["isForceUpdate"] = true;
                    }
                    return Json(a);
                }
                case "district":
                    return f == "getdistrictsbywhere"
                        ? Json(Page(Set("District").Where(d => I(d, "distLevel") == Qi("typeid", 2) && (S(d, "distCode") ?? "").StartsWith(Q("key")))))
                        : Json(Set("District"));
                case "tag":
                    return Json(Set("Tag"));
                case "rolefuncauth":
                    return Json(Funcs(me!));
                case "log":
                    if (m == "POST")
                    {
                        var l = Body(body);
                        l["logId"] ??= NewId();
                        l["userId"] = uid.ToString();
                        l["companyId"] = S(me, "companyId");
                        l["mobile"] = S(me, "mobile");
                        l["opTime"] = Now();
                        l["clientIp"] = ctx.Connection.RemoteIpAddress?.ToString();
                        Set("Log").Add(l);
                        return Bool(true);
                    }
                    if (!staff) return forbidden;
                    if (f == "getstring") return Text(Board());
                    return Json(Page(Newest(Set("Log").Where(l => Q("key") != "fail" || S(l, "source") == RegFail), "opTime")));
                case "account":
                    return Json(AccountOf(staff && Guid.TryParse(seg, out var who) ? who : uid));
                case "serviceproduct":
                    return Json(Set("ServiceProduct"));
                case "serviceorder":
                {
                    var mine = Set("ServiceOrder").Where(x => Is(x, "userId", uid));
                    if (f == "getserviceordersbypage") return Json(Page(Newest(mine, "orderDate")));
                    if (f != "dodelete") return Json(mine.FirstOrDefault(x => Is(x, "serviceOrderId", seg)));
                    var so = mine.FirstOrDefault(x => Is(x, "serviceOrderId", Q("id")));
                    if (so == null) return Text("没有这个订单");
                    if (!B(so, "canDelete")) return Text("已支付的订单不能删除");
                    Set("ServiceOrder").Remove(so);
                    return Text("删除成功");
                }
                case "order":
                {
                    var p = Find("ServiceProduct", S(Body(body), "productId"));
                    if (f != "h5" || p == null) return Json(new JsonArray());
                    var id = "SO" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Random.Shared.Next(100, 1000);
                    Set("ServiceOrder").Add(new JsonObject
                    {
                        ["serviceOrderId"] = id, ["serviceProductId"] = S(p, "serviceProductId"), ["userId"] = uid.ToString(),
                        ["amount"] = N(p, "currentPrice"), ["orderDate"] = Now(), ["payState"] = "待支付",
                        ["remark"] = S(p, "productName"), ["canDelete"] = true,
                    });
                    return Json(new JsonArray($"{rq.Scheme}://{rq.Host}/pay/{id}", id));
                }
                case "bill":
                {
                    var mm = Regex.Match(Q("key"), @"^(\d{4})年(\d{1,2})月$");
                    var bills = Set("Bill").Where(b => Is(b, "userId", uid) && mm.Success
                        && D(b, "billDate").Year == int.Parse(mm.Groups[1].Value) && D(b, "billDate").Month == int.Parse(mm.Groups[2].Value)).ToList();
                    if (f != "getstring") return Json(Page(Newest(bills, "billDate")));
                    var income = bills.Where(b => N(b, "amount") > 0).Sum(b => N(b, "amount"));
                    var spent = -bills.Where(b => N(b, "amount") < 0).Sum(b => N(b, "amount"));
                    return Text($"本月收入{income:0.##}云豆，支出{spent:0.##}云豆");
                }
                case "customer":
                {
                    var mine = Set("Customer").Where(c => Is(c, "userId", uid));
                    JsonObject? One(string? id) => mine.FirstOrDefault(c => Is(c, "cusId", id));
                    switch (m, f)
                    {
                        case ("POST", ""):
                        {
                            var c = Body(body);
                            if (string.IsNullOrWhiteSpace(S(c, "cusName"))) return Bool(false);
                            c["cusId"] ??= NewId();
                            c["userId"] = uid.ToString();
                            c["createDate"] = Now();
                            c["cusSource"] = 1;
                            c["cusState"] ??= 4;
                            c["contactState"] ??= "未联系";
                            Set("Customer").Add(c);
                            if (!string.IsNullOrWhiteSpace(S(c, "contacts")) || !string.IsNullOrWhiteSpace(S(c, "mobile")))
                                Set("CustomerPerson").Add(NewPerson(c, S(c, "contacts"), S(c, "rank"), S(c, "mobile"), S(c, "mailBox"), true, null));
                            return Bool(true);
                        }
                        case ("DELETE", _):
                        {
                            var c = One(seg);
                            if (c != null) DeleteCustomer(c);
                            return Bool(true);
                        }
                        case ("POST", "uncollect"):
                            foreach (var c in Guids(body).Select(id => One(id.ToString())).OfType<JsonObject>().ToList()) DeleteCustomer(c);
                            return Bool(true);
                        case ("POST", "getmobilenum"):
                        {
                            var c = One(Q("id"));
                            return Text(c == null ? "" : Reveal(c, Q("psnid"), uid));
                        }
                        case ("GET", "getstatecount"):
                            return Json(new JsonArray(Enumerable.Range(0, 8).Select(i => (JsonNode)mine.Count(c => I(c, "cusState") == i)).ToArray()));
                        case ("GET", "getcustomersbypage"):
                        {
                            int state = Qi("id", -1);
                            return Json(Page(Newest(mine.Where(c => state < 0 || I(c, "cusState") == state), "createDate")).Select(CusView));
                        }
                        case ("GET", "getcustomersbywhere"):
                            return Json(Page(Newest(mine.Where(c => Q("key") != "2" || HasNumber(c)), "createDate")).Select(CusView));
                        case ("GET", "getcustomercount"):
                            return Text(mine.Count(c => I(c, "cusState") == Qi("id", 0)).ToString());
                        case ("PUT", "getcustomersbylst"):
                            return Json(Guids(body).Select(id => One(id.ToString())).OfType<JsonObject>().Select(CusView));
                        case ("GET", _):
                        {
                            var c = One(seg);
                            return Json(c == null ? null : CusView(c));
                        }
                    }
                    break;
                }
                case "resource":
                    switch (m, f)
                    {
                        case ("GET", "getresourcesbywhere"):
                            return Json(Page(Resources(uid, Q("key"), Qi("pageIndex", 1))).Select(r => ResView(r, uid)));
                        case ("POST", "newcollect"):
                            return Json(new JsonArray(Guids(body).Select(id => Collect(id, me!)).OfType<JsonObject>().Select(c => (JsonNode)S(c, "cusId")!).ToArray()));
                        case ("POST", "collectandlabeling"):
                        {
                            var c = Guid.TryParse(Q("resid"), out var rid) ? Collect(rid, me!) : null;
                            if (c == null) return Results.BadRequest("没有这个企业");
                            foreach (var t in (Parse(body) as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                            {
                                var rt = Set("ResourceTag").FirstOrDefault(x => Is(x, "resId", rid) && Is(x, "tagId", S(t, "tagId")));
                                if (rt == null) Set("ResourceTag").Add(rt = new JsonObject { ["resTagId"] = NewId(), ["resId"] = rid.ToString(), ["tagId"] = I(t, "tagId"), ["signCount"] = 0 });
                                rt["signCount"] = I(rt, "signCount") + 1;
                            }
                            return Json(JsonValue.Create(S(c, "cusId")));
                        }
                        case ("POST", "uncollect"):
                            foreach (var id in Guids(body))
                                foreach (var c in Set("Customer").Where(c => Is(c, "userId", uid) && Is(c, "resId", id)).ToList()) DeleteCustomer(c);
                            return Bool(true);
                        case ("POST", "getmobilenum"):
                        {
                            var c = Guid.TryParse(Q("id"), out var rid) ? Collect(rid, me!) : null;
                            if (c == null) return Text("");
                            var psn = Q("psnid") is "" or "null" ? null
                                : S(Persons(c).FirstOrDefault(p => Is(p, "resPersonId", Q("psnid"))), "cusPersonId") ?? "none";
                            return Text(Reveal(c, psn, uid));
                        }
                        case ("POST", "docomplaint"):
                            if (Find("Resource", Q("id")) == null) return Text("没有找到这家企业，无法投诉");
                            if (string.IsNullOrWhiteSpace(Q("text"))) return Text("请输入投诉原因");
                            Set("ResComplaint").Add(new JsonObject { ["resId"] = Q("id"), ["userId"] = uid.ToString(), ["complaintReason"] = Q("text"), ["complaintDate"] = Now() });
                            return Text("");
                        case ("GET", _):
                        {
                            var r = Find("Resource", seg);
                            return Json(r == null ? null : ResView(r, uid));
                        }
                    }
                    break;
                case "resourceperson":
                    return Json(Page(Set("ResourcePerson").Where(p => Is(p, "resId", Q("key")))).Select(p => ResPersonView(p, uid)));
                case "customerperson":
                {
                    JsonObject? MyCus(string? id) => Set("Customer").FirstOrDefault(c => Is(c, "cusId", id) && Is(c, "userId", uid));
                    JsonObject? MyPerson(string? id)
                    {
                        var p = Find("CustomerPerson", id);
                        return MyCus(S(p, "cusId")) == null ? null : p;
                    }
                    switch (m, f)
                    {
                        case ("GET", "getcustomerpersonsbywhere"):
                            return Json(Page(Persons(MyCus(Q("key")))).Select(PersonView));
                        case ("POST", ""):
                        {
                            var p = Body(body);
                            var c = MyCus(S(p, "cusId"));
                            if (c == null || string.IsNullOrWhiteSpace(S(p, "personName"))) return Bool(false);
                            p["cusPersonId"] ??= NewId();
                            p["createDate"] = Now();
                            p["cusName"] = S(c, "cusName");
                            p["isAuthorize"] = true;
                            p["isManualEntry"] = true;
                            p["isComplaint"] = false;
                            Set("CustomerPerson").Add(p);
                            Raise(c, 4);
                            return Bool(true);
                        }
                        case ("DELETE", _):
                        {
                            var p = MyPerson(seg);
                            if (p != null) Set("CustomerPerson").Remove(p);
                            return Bool(true);
                        }
                        case ("POST", "docomplaint"):
                        {
                            var p = MyPerson(Q("id"));
                            if (p == null) return Text("没有找到这个联系人");
                            p["isComplaint"] = true;
                            p["complaintReason"] = Q("text");
                            p["complaintUserId"] = uid.ToString();
                            return Text("");
                        }
                    }
                    break;
                }
                case "contactrecord":
                {
                    var mine = Set("ContactRecord").Where(r => Is(r, "userId", uid));
                    void Fill(JsonObject r)
                    {
                        var p = Find("CustomerPerson", S(r, "cusPersonId"));
                        if (p == null) return;
                        r["contacts"] = S(p, "personName");
                        r["mobile"] = PersonView(p)["mobile"]?.DeepClone();
                        r["mobileDisplay"] = MaskMobile(S(p, "mobile"));
                        r["isAuthorize"] = B(p, "isAuthorize");
                    }
                    switch (m, f)
                    {
                        case ("GET", "getcontactrecordsbywhere"):
                            return Json(Page(Newest(mine.Where(r => Is(r, "cusId", Q("key"))), "contactDate")));
                        case ("POST", ""):
                        {
                            var r = Body(body);
                            var c = Set("Customer").FirstOrDefault(x => Is(x, "cusId", S(r, "cusId")) && Is(x, "userId", uid));
                            if (c == null) return Bool(false);
                            r["recordId"] ??= NewId();
                            r["userId"] = uid.ToString();
                            Fill(r);
                            Set("ContactRecord").Add(r);
                            Raise(c, 5);
                            return Bool(true);
                        }
                        case ("PUT", _):
                        {
                            var r = mine.FirstOrDefault(x => Is(x, "recordId", seg));
                            if (r == null) return Bool(false);
                            Merge(r, Body(body), "contactDate", "contactType", "contactTypeName", "talkNotes", "cusPersonId");
                            Fill(r);
                            return Bool(true);
                        }
                        case ("DELETE", _):
                        {
                            var r = mine.FirstOrDefault(x => Is(x, "recordId", seg));
                            if (r != null) Set("ContactRecord").Remove(r);
                            return Bool(true);
                        }
                    }
                    break;
                }
                case "product":
                {
                    var company = S(me, "companyId");
                    var mine = Set("Product").Where(p => Is(p, "companyId", company));
                    var one = mine.FirstOrDefault(p => Is(p, "productId", seg));
                    static JsonObject View(JsonObject p)
                    {
                        var v = (JsonObject)p.DeepClone();
                        v["mainImage"] ??= "";
                        return v;
                    }
                    switch (m, f)
                    {
                        case ("GET", ""):
                            return Json(Enumerable.Reverse(mine.ToList()).Select(View));
                        case ("POST", ""):
                        {
                            var p = Body(body);
                            if (string.IsNullOrWhiteSpace(S(p, "productName"))) return Bool(false);
                            p["productId"] ??= NewId();
                            p["companyId"] = company;
                            p["canModify"] = true;
                            Set("Product").Add(p);
                            return Bool(true);
                        }
                        case ("PUT", _):
                            if (one == null) return Bool(false);
                            Merge(one, Body(body), "productName", "productDesc", "mainImage", "mainImageFileName");
                            return Bool(true);
                        case ("DELETE", _):
                            if (one != null) Set("Product").Remove(one);
                            return Bool(true);
                        case ("GET", _):
                            one ??= staff ? Find("Product", seg) : null;
                            return Json(one == null ? null : View(one));
                    }
                    break;
                }
                case "minio":
                    if (m == "POST")
                    {
                        foreach (var (name, bytes) in upload ?? new()) files["uploads/" + name] = bytes;
                        return Text("uploads/");
                    }
                    return Json(files.TryGetValue(Q("fileName"), out var data) ? JsonValue.Create(Convert.ToBase64String(data)) : null);
                case "feedback":
                {
                    JsonObject? One(string? id)
                    {
                        var x = Find("Feedback", id);
                        return staff || Is(x, "userId", uid) ? x : null;
                    }
                    switch (m, f)
                    {
                        case ("POST", ""):
                        {
                            var x = Body(body);
                            x["feedbackId"] ??= NewId();
                            x["userId"] = uid.ToString();
                            x["userName"] = S(me, "userName");
                            x["mobile"] = S(me, "mobile");
                            x["feedbackDate"] = Now();
                            x["feedbackStateImage"] = "feedback.png";
                            x["isReply"] = false;
                            x["isCanDelete"] = true;
                            Set("Feedback").Add(x);
                            return Bool(true);
                        }
                        case ("GET", "getfeedbacksbywhere"):
                        {
                            var key = Q("key");
                            if (key != "my" && !staff) return forbidden;
                            return Json(Page(Newest(Set("Feedback").Where(x => key == "my" ? Is(x, "userId", uid) : B(x, "isReply") == (key == "audited")), "feedbackDate")));
                        }
                        case ("POST", "dofeedback"):
                        {
                            var x = One(Q("id"));
                            if (x == null || string.IsNullOrWhiteSpace(Q("feedbackinfo"))) return Bool(false);
                            x["feedbackInfo"] = S(x, "feedbackInfo") + "\n我:\n" + Q("feedbackinfo");
                            x["feedbackStateImage"] = "feedback.png";
                            x["isReply"] = false;
                            return Bool(true);
                        }
                        case ("POST", "doreply"):
                        {
                            if (!staff) return forbidden;
                            var x = One(Q("id"));
                            if (x == null || string.IsNullOrWhiteSpace(Q("replydesc"))) return Bool(false);
                            x["replyDesc"] = Q("replydesc");
                            x["replyDate"] = Now();
                            x["feedbackStateImage"] = "complete.png";
                            x["isReply"] = true;
                            x["isCanDelete"] = false;
                            return Bool(true);
                        }
                        case ("DELETE", _):
                        {
                            var x = One(seg);
                            if (x != null && (staff || B(x, "isCanDelete"))) Set("Feedback").Remove(x);
                            return Bool(true);
                        }
                        case ("GET", _):
                            return Json(One(seg));
                    }
                    break;
                }
                case "sendplan":
                {
                    JsonObject? One(string? id, bool staffToo)
                    {
                        var p = Find("SendPlan", id);
                        return Is(p, "userId", uid) || staffToo && staff ? p : null;
                    }
                    switch (m, f)
                    {
                        case ("POST", ""):
                            return Bool(AddPlan(me!, Parse(body) as JsonObject));
                        case ("GET", "getsendplancount"):
                        {
                            var p = One(Q("key"), true);
                            return Text((p == null ? 0 : Children(p).Sum(ch => Recipients(ch).Count)).ToString());
                        }
                        case ("GET", "getsendplansbywhere"):
                        {
                            var key = Q("key");
                            if (key is "waitaudit" or "audited" && !staff) return forbidden;
                            return Json(Page(Newest(Set("SendPlan").Where(p => key == "waitaudit" ? I(p, "sendState") == 0
                                : key == "audited" ? I(p, "sendState") != 0 : Is(p, "userId", uid)), "createDate")));
                        }
                        case ("POST", _):
                        {
                            if (f is "doagree" or "dodisagree" && !staff) return forbidden;
                            var p = One(Q("id"), f is "doagree" or "dodisagree" or "dodelete");
                            return Text(p == null ? "没有这个发送计划" : PlanAction(p, f, Q("opinion")));
                        }
                        case ("GET", _):
                            return Json(One(seg, true));
                    }
                    break;
                }
                case "sendplanchild":
                {
                    var p = Find("SendPlan", Q("key"));
                    return Json(p != null && (staff || Is(p, "userId", uid)) ? Page(Children(p)) : none);
                }
                case "sendlog":
                {
                    if (Q("key") == "mis") return staff ? Json(Page(Newest(Set("SendLog"), "createTime"))) : forbidden;
                    var ch = Find("SendPlanChild", Q("key"));
                    var p = Find("SendPlan", S(ch, "planId"));
                    return Json(ch != null && (staff || Is(p, "userId", uid)) ? Page(Logs(ch)) : none);
                }
                case "user":
                    if (f is "getitems" or "getusersbywhere" or "dodelete" or "addmoney" or "sendsms" && !staff) return forbidden;
                    switch (m, f)
                    {
                        case ("GET", "getitems"):
                        {
                            JsonObject Item(int id, string text) => new() { ["id"] = id, ["text"] = text };
                            var versions = Set("User").Select(u => S(u, "appVersion")).OfType<string>().Distinct().Select(v => Item(0, v));
                            var systems = Set("User").Select(u => S(u, "mobileOs")).OfType<string>().Distinct().Select(v => Item(1, v));
                            return Json(versions.Concat(systems));
                        }
                        case ("GET", "getusersbywhere"):
                        {
                            // key = "<version>#<os>#<0|1 only with credits>#<all | part of name or mobile>"
                            var k = Q("key").Split('#');
                            string ver = k[0], os = k.Length > 1 ? k[1] : "全部", text = k.Length > 3 ? string.Join("#", k[3..]) : "all";
                            bool rich = k.Length > 2 && k[2] == "1";
                            var users = Set("User").Where(u => (ver is "全部" or "" || S(u, "appVersion") == ver) && (os is "全部" or "" || S(u, "mobileOs") == os)
                                && (!rich || N(AccountOf(G(u, "userId")), "totalAccount") > 0)
                                && (text is "all" or "" || (S(u, "userName") ?? "").Contains(text) || (S(u, "mobile") ?? "").Contains(text)));
                            return Json(Page(Newest(users, "regDate")).Select(u => UserView(u, uid)));
                        }
                        case ("POST", "dodelete"):
                        {
                            var u = Find("User", Q("id"));
                            if (u == null) return Text("没有这个用户");
                            if (!UserView(u, uid)["canDelete"]!.GetValue<bool>()) return Text("不能删除运营人员或自己");
                            DeleteUser(u);
                            return Text("删除成功");
                        }
                        case ("POST", "addmoney"):
                        {
                            var u = Find("User", Q("userid"));
                            int n = Qi("money", 0);
                            if (u == null || n < 1 || n > 500) return Bool(false);
                            AddCredits(G(u, "userId"), n, "平台赠送", $"平台赠送{n}云豆");
                            return Bool(true);
                        }
                        case ("POST", "sendsms"):
                        {
                            var phones = (Parse(Q("phones")) as JsonArray ?? new JsonArray()).Select(x => x?.ToString() ?? "").Where(IsMobile).ToList();
                            var msg = Q("msg");
                            if (phones.Count == 0 || string.IsNullOrWhiteSpace(msg) || msg.Length > 104) return Bool(false);
                            foreach (var phone in phones) SendSms(phone, msg, "通知");
                            return Bool(true);
                        }
                        case ("GET", _):
                        {
                            var u = Find("User", seg);
                            return Json(u != null && (staff || u == me) ? UserView(u, uid) : null);
                        }
                        case ("PUT", _):
                            if (!Is(me, "userId", seg)) return Bool(false);
                            Merge(me!, Body(body), "userName", "nickname", "mailBox", "weChat");
                            return Bool(true);
                    }
                    break;
                case "company":
                {
                    // The app saves its company with PUT /Company/{userId}: the caller's company is meant.
                    var mine = Find("Company", S(me, "companyId"));
                    if (m != "PUT") return Json(Is(mine, "companyId", seg) ? mine : staff ? Find("Company", seg) : null);
                    if (mine == null) return Bool(false);
                    Merge(mine, Body(body), "companyName", "companyAlias", "companyAddress", "companyTel", "website", "province", "city", "district");
                    me!["companyName"] = S(mine, "companyName");
                    return Bool(true);
                }
                case "usercity":
                case "usertag":
                {
                    var set = o == "usercity" ? "UserCity" : "UserTag";
                    if (m != "POST") return Json(Set(set).Where(x => Is(x, "userId", uid)));
                    var items = (Parse(body) as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                    if (items.Count == 0) return Bool(false);
                    Set(set).RemoveAll(x => Is(x, "userId", uid));
                    foreach (var x in items)
                    {
                        x[KeyOf[set]] ??= NewId();
                        x["userId"] = uid.ToString();
                        Set(set).Add(Strip(x));
                    }
                    return Bool(true);
                }
                case "userquerykey":
                    return Json(Enumerable.Reverse(Set("UserQueryKey").Where(x => Is(x, "userId", uid)).ToList()).Take(10));
            }
            return Results.BadRequest("The stand-in server has no such endpoint.");
        }
    }

    /// <summary>The home list: the caller's cities and company types, a search key, no complained companies.</summary>
    IEnumerable<JsonObject> Resources(Guid uid, string key, int pageIndex)
    {
        var cities = Set("UserCity").Where(c => Is(c, "userId", uid)).ToList();
        var types = Set("UserTag").Where(t => Is(t, "userId", uid)).Select(t => I(t, "tagId")).Where(t => t < 1000).ToHashSet();
        var hidden = Set("ResComplaint").Where(c => Is(c, "userId", uid)).Select(c => S(c, "resId")!).ToHashSet(StringComparer.OrdinalIgnoreCase);
        bool search = key is not ("" or "Nothing");
        if (search && pageIndex <= 1)
        {
            var keys = Set("UserQueryKey");
            keys.RemoveAll(k => Is(k, "userId", uid) && S(k, "queryKey") == key);
            keys.Add(new JsonObject { ["queryKeyId"] = NewId(), ["userId"] = uid.ToString(), ["queryKey"] = key, ["queryTime"] = Now() });
            var mine = keys.Where(k => Is(k, "userId", uid)).ToList();
            foreach (var old in mine.Take(mine.Count - 10)) keys.Remove(old);
        }
        return Newest(Set("Resource").Where(r => !hidden.Contains(S(r, "resId")!)
            && (cities.Count == 0 || cities.Any(c => S(c, "province") == S(r, "province") && (S(c, "city") == "全部" || S(c, "city") == S(r, "city"))))
            && (types.Count == 0 || types.Contains(I(r, "tagId")))
            && (!search || new[] { "companyName", "companyAlias", "comAddress", "city", "district" }.Any(k => S(r, k)?.Contains(key) == true))), "createDate");
    }

    /// <summary>GET /api/Login: the login commands; the reply echoes the request's LoginInfo.</summary>
    JsonObject Login(JsonObject li)
    {
        var r = (JsonObject)li.DeepClone();
        string cmd = S(li, "command") ?? "", mobile = S(li, "mobile") ?? "", token = S(li, "token") ?? "";
        var su = sessions.TryGetValue(token, out var sid) ? Find("User", sid.ToString()) : null;
        var user = UserByMobile(mobile);
        r["isLogin"] = su != null;
        if (su == null) r["token"] = "";
        r["userID"] ??= Guid.Empty.ToString();
        r["companyID"] ??= Guid.Empty.ToString();
        void SignIn(JsonObject u, string? t = null)
        {
            t ??= Guid.NewGuid().ToString("N");
            sessions[t] = G(u, "userId");
            u["appVersion"] = S(li, "appVersion") ?? S(u, "appVersion");
            u["mobileOs"] = S(li, "mobileOS") ?? S(u, "mobileOs");
            r["token"] = t;
            r["isLogin"] = true;
            r["userID"] = S(u, "userId");
            r["companyID"] = S(u, "companyId") ?? Guid.Empty.ToString();
            r["companyName"] = S(u, "companyName");
            r["userName"] = S(u, "userName");
            r["mobile"] = S(u, "mobile");
            r["email"] = S(u, "mailBox");
            r["password"] = "";
            r["verifCode"] = "";
        }
        int res = 0;
        string msg = "";
        switch (cmd)
        {
            case "CheckMobile":
                (res, msg) = !IsMobile(mobile) ? (-2, "请输入正确的手机号码") : user == null ? (-1, "该手机号尚未注册")
                    : string.IsNullOrEmpty(S(user, "password")) ? (1, "请用短信验证码登录") : (0, "");
                break;
            case "RegCheckMobile":
                (res, msg) = !IsMobile(mobile) ? (-1, "请输入正确的手机号码") : user != null ? (3, "该手机号已注册，请直接登录") : (0, "");
                break;
            case "SendVerifCode":
                if (!IsMobile(mobile))
                {
                    (res, msg) = (-1, "请输入正确的手机号码");
                    break;
                }
                var code = Random.Shared.Next(1000, 10000).ToString();
                codes[mobile] = (code, DateTime.Now.AddMinutes(5));
                SendSms(mobile, $"您的验证码是{code}，5分钟内有效，请勿告诉他人。", "验证码");
                msg = "验证码已发送";
                break;
            case "CheckVerifCode":
                if (codes.TryGetValue(mobile, out var c) && c.Until > DateTime.Now && c.Code == S(li, "verifCode"))
                {
                    codes.Remove(mobile);
                    verified[mobile] = DateTime.Now.AddMinutes(30);
                }
                else
                {
                    (res, msg) = (-1, "验证码错误或已过期");
                }
                break;
            case "CheckPassword":
                if (user != null && !string.IsNullOrEmpty(S(user, "password")) && S(user, "password") == S(li, "password"))
                    SignIn(user);
                else
                    (res, msg) = (-1, "手机号或密码错误");
                break;
            case "SetPswLogin":
                if (user == null || !Verified(mobile))
                    (res, msg) = (-1, "请先通过短信验证");
                else if ((S(li, "password") ?? "").Length < 6)
                    (res, msg) = (-1, "密码至少6位");
                else
                {
                    verified.Remove(mobile);
                    user["password"] = S(li, "password");
                    SignIn(user);
                }
                break;
            case "CacheLogin":
                if (su != null)
                {
                    res = 1;
                    SignIn(su, token);
                }
                else
                {
                    msg = "登录已过期，请重新登录";
                }
                break;
            case "LogOut":
                sessions.Remove(token);
                r["isLogin"] = false;
                r["token"] = "";
                break;
            case "Logoff":
                if (su == null || !Verified(S(su, "mobile")))
                {
                    (res, msg) = (-1, "请先通过短信验证");
                    break;
                }
                verified.Remove(S(su, "mobile")!);
                DeleteUser(su);
                r["isLogin"] = false;
                r["token"] = "";
                msg = "账号已注销";
                break;
            default:
                (res, msg) = (-1, "无法识别的请求");
                break;
        }
        r["commandResult"] = res;
        r["commandResultMessage"] = msg;
        return r;
    }

    /// <summary>POST /api/Login: registration after a checked code; a refused one is logged for the RegFail page.</summary>
    bool Register(JsonObject li, JsonObject? ri)
    {
        string mobile = S(ri, "mobile") ?? "", pw = S(ri, "password") ?? "", name = (S(ri, "userName") ?? "").Trim();
        var device = (S(ri, "commandResultMessage") ?? S(li, "mobileOS") ?? "").Split('#');
        string? version = device.Length > 1 ? device[1] : S(li, "appVersion");
        var why = ri == null ? "注册信息无效" : !IsMobile(mobile) ? "手机号码格式不正确" : UserByMobile(mobile) != null ? "该手机号已注册"
            : !Verified(mobile) ? "手机号未通过短信验证" : pw.Length < 6 ? "密码至少6位" : name == "" ? "用户名为空" : null;
        if (why != null)
        {
            Set("Log").Add(new JsonObject
            {
                ["logId"] = NewId(), ["opTime"] = Now(), ["mobile"] = mobile, ["mobileOs"] = device[0], ["appVersion"] = version,
                ["source"] = RegFail, ["opContent"] = $"注册失败：{why}", ["funcId"] = "",
            });
            return false;
        }
        verified.Remove(mobile);
        var uid = Guid.NewGuid();
        string cid = NewId(), company = string.IsNullOrWhiteSpace(S(ri, "companyName")) ? name : S(ri, "companyName")!;
        Set("Company").Add(new JsonObject
        {
            ["companyId"] = cid, ["companyName"] = company, ["companyState"] = 0, ["createDate"] = Now(), ["companySource"] = 0,
            ["userId"] = uid.ToString(), ["isShare"] = false, ["tagId"] = I(ri, "companyType"), ["country"] = "中国", ["province"] = S(ri, "province"),
        });
        Set("User").Add(new JsonObject
        {
            ["userId"] = uid.ToString(), ["userName"] = name, ["nickname"] = name, ["mobile"] = mobile, ["mailBox"] = S(ri, "email"),
            ["weChat"] = S(ri, "weChat"), ["companyId"] = cid, ["companyName"] = company, ["appVersion"] = version,
            ["mobileOs"] = device[0], ["regDate"] = Now(), ["password"] = pw, ["roles"] = new JsonArray("user"),
        });
        foreach (var city in (S(ri, "likeCitys") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            Set("UserCity").Add(new JsonObject { ["userCityId"] = NewId(), ["userId"] = uid.ToString(), ["province"] = S(ri, "province"), ["city"] = city });
        foreach (var tag in (S(ri, "likeComTypes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (int.TryParse(tag, out var t))
                Set("UserTag").Add(new JsonObject { ["userTagId"] = NewId(), ["userId"] = uid.ToString(), ["tagId"] = t });
        }
        AccountOf(uid);
        if (B(Find("AppInfo", "TALVITIA"), "regGiveYundou")) AddCredits(uid, 50, "注册赠送", "新用户注册赠送50云豆");
        return true;
    }

    /// <summary>The back office's data board, counted from the store.</summary>
    string Board()
    {
        int Count(string set, Func<JsonObject, bool>? when = null) => Set(set).Count(when ?? (_ => true));
        bool Today(JsonObject e, string k) => D(e, k).LocalDateTime.Date == DateTime.Today;
        return $"用户：{Count("User")} 人，今日注册 {Count("User", u => Today(u, "regDate"))} 人，注册失败 {Count("Log", l => S(l, "source") == RegFail)} 次\n"
            + $"企业库：{Count("Resource")} 家，联系人 {Count("ResourcePerson")} 人\n"
            + $"关注客户：{Count("Customer")} 家，已获取电话 {Count("CustomerPerson", p => B(p, "isAuthorize"))} 个\n"
            + $"短信计划：{Count("SendPlan")} 个，待审核 {Count("SendPlan", p => I(p, "sendState") == 0)} 个，已发短信 {Count("SendLog", l => I(l, "sendState") == 3)} 条\n"
            + $"订单：{Count("ServiceOrder")} 个，已支付 {Count("ServiceOrder", x => S(x, "payState") == Paid)} 个\n"
            + $"意见反馈：{Count("Feedback")} 条，待回复 {Count("Feedback", x => !B(x, "isReply"))} 条\n"
            + $"今日访问：{Count("Log", l => Today(l, "opTime") && S(l, "source") != RegFail)} 次";
    }
}
