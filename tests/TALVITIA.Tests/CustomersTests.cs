/*
 * Drives the customer screens end to end through a Phone that takes text commands and returns the
 * rendered screen, while an Api client signed in as the same user seeds data on the server first.
 * Customers gives a signed-in phone on the customer tab after an optional setup, and Detail builds
 * on it to open one seeded customer. Open, After and Swipe turn screen text into the control
 * numbers that "tap" commands need. They read the current render, so a number found before a
 * command can point elsewhere after it. Break is set to a request pattern before a step whose
 * failure is checked, and back to null before the step is retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace TALVITIA.Tests
{
    public class CustomersTests
    {
        /// <summary>Signed in, on the 管理客户 tab, after the data set up through the API.</summary>
        static Phone Customers(Action<Api> setup = null)
        {
            var phone = new Phone();
            // Setup runs before SignIn, so the seeded rows are already on the server when the list
            // first loads. Data posted later only shows after a refresh, as the 客户22 steps in
            // ListPagesRefreshesAndDeletesAfterConfirmation show.
            setup?.Invoke(new Api());
            phone.SignIn();
            // The sign-in ends on the launch splash, which has to be closed before the tabs can be
            // used.
            phone.CloseSplash();
            // Fails at once if "tab 3" did not reach the customer list, rather than later in a
            // confusing way.
            Assert.Contains("== 管理客户 ==", phone.Run("tab 3"));
            return phone;
        }

        /// <summary>Signed in, on the detail page of a customer added through the API.</summary>
        static Phone Detail(string name = "深圳市测试科技有限公司", string contact = "李四", string mobile = "13612345678")
        {
            // Province and city are posted with the customer so the detail page has them to show.
            // DetailShowsTheCompanyAndAddsAndDeletesAContact checks the province label.
            var phone = Customers(api => api.Post("Customer", new { cusName = name, contacts = contact, rank = "总经理", mobile, province = "广东省", city = "深圳市", cusType = 108 }));
            Assert.Contains("== 客户详情 ==", Open(phone, name));
            return phone;
        }

        /// <summary>Taps a customer in the list (the tap area holds its image and then its name).</summary>
        static string Open(Phone phone, string name) => phone.Run("tap " + (phone.Find("label " + name) - 2));

        /// <summary>The numbered controls on the screen.</summary>
        static List<(int N, string Text)> Controls(Phone phone) =>
            Regex.Matches(phone.Screen.Render(), @"^\s*\[(\d+)\] (.*)$", RegexOptions.Multiline)
                .Select(m => (int.Parse(m.Groups[1].Value), m.Groups[2].Value)).ToList();

        /// <summary>The number of the first control holding text after the first one holding anchor.</summary>
        static int After(Phone phone, string anchor, string text)
        {
            // Controls parses lines shaped like "[12] button 删除" into (12, "button 删除") pairs, in
            // screen order.
            var all = Controls(phone);
            // FindIndex gives -1 when no control holds the anchor, so the assert below reports a
            // readable message instead of searching the whole list.
            int from = all.FindIndex(c => c.Text.Contains(anchor));
            Assert.True(from >= 0, $"'{anchor}' is not on the screen");
            // The search starts just past the anchor, so a row's own button wins over the same
            // button in an earlier row. For [5] label A, [6] button 删除, [7] label B, [8] button
            // 删除, After(phone, "label B", "button 删除") skips to index 3 and returns 8. First
            // throws if no later control matches.
            return all.Skip(from + 1).First(c => c.Text.Contains(text)).N;
        }

        /// <summary>A swipe action: the swipe control right before its label.</summary>
        static string Swipe(Phone phone, string anchor, string label) => phone.Run("tap " + (After(phone, anchor, "label " + label) - 1));

        /// <summary>
        /// Adds a contact record from the detail page for the named contact. It submits the form
        /// and closes the alert reporting the save with its cancel choice. It then returns the
        /// render of tab 2, where the records are listed.
        /// </summary>
        static string AddRecord(Phone phone, string contact, string type, string notes)
        {
            Assert.Contains("== 添加联系记录 ==", phone.Run("tap " + After(phone, "label " + contact, "button 添加记录")));
            phone.Pick("picker 请选择联系方式", type);
            phone.Type("editor (请输入沟通记录", notes);
            Assert.Contains("保存成功", phone.Tap("button 提交"));
            phone.Answer("cancel");
            return phone.Run("tab 2");
        }

        /// <summary>The same user signed in on another device: sets data up through the server's API.</summary>
        sealed class Api
        {
            /// <summary>
            /// One client keeps the Authorization header set in the constructor, so every later Get
            /// and Post is sent as the signed-in user.
            /// </summary>
            readonly HttpClient http = new HttpClient();

            public Api()
            {
                // The login request puts the command, mobile and password into a JSON object. The
                // object is Base64-encoded into a Basic header, not sent as a body.
                var login = JsonSerializer.Serialize(new { command = "CheckPassword", mobile = Phone.User, password = Phone.UserPassword });
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login)));
                // The call blocks on .Result. If the login response has no "token" field, the
                // indexer gives null and ToString throws, so a failed sign-in stops the test here.
                string token = JsonNode.Parse(http.GetStringAsync(Url("Login")).Result)["token"].ToString();
                // The login header is replaced, so every later request carries the token followed
                // by "#" instead of the password.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token + "#")));
            }

            /// <summary>
            /// Constants.ApiUrl is a format string: the path is substituted for its {0}, e.g.
            /// Url("Customer").
            /// </summary>
            static string Url(string path) => string.Format(Constants.ApiUrl, path);

            public JsonNode Get(string path) => JsonNode.Parse(http.GetStringAsync(Url(path)).Result);

            /// <summary>
            /// With no body, JsonSerializer writes the text "null". The response body is returned
            /// whatever the status code, so callers parse it or ignore it.
            /// </summary>
            public string Post(string path, object body = null) =>
                http.PostAsync(Url(path), new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void AddedCustomerIsListedAndItsSmsOpensTheSendPlan()
        {
            using var phone = Customers();
            Assert.Contains("== 添加客户 ==", phone.Tap("toolbar 添加客户"));
            phone.Type("entry (请输入企业名称)", "深圳市测试科技有限公司");
            phone.Pick("picker 选择客户类型", "软件信息");
            phone.Pick("picker 省份", "广东省");
            phone.Pick("picker 城市", "深圳市");
            phone.Pick("picker 区县", "南山区");
            phone.Type("entry (请输入联系人)", "李四");
            phone.Type("entry (请输入手机号)", "13612345678");
            // A save the server refuses keeps the form.
            phone.Break("POST /api/Customer");
            // This submit runs while the customer POST is broken, so the error has to appear and
            // the form has to remain for the retry below.
            phone.Tap("button 提交");
            Assert.Contains("label 保存失败！", phone.CloseErrors());
            phone.Break(null);
            // The retry submits the same filled form, which shows the fields survived the failed
            // save.
            string list = phone.Tap("button 提交");
            Assert.Contains("== 管理客户 ==", list);
            Assert.Contains("label 深圳市测试科技有限公司", list);
            Assert.Contains("label 自建", list);

            // The swipe action on the new row asks for confirmation with its per-message cost
            // first. Accepting it opens the send plan holding just this one company and its one
            // contact.
            Assert.Contains("每条短信将消耗1个云豆", Swipe(phone, "label 深圳市测试科技有限公司", "发短信"));
            string plan = phone.Answer("accept");
            Assert.Contains("== 发广告短信 ==", plan);
            Assert.Contains("将发给下列1家企业的1人", plan);
        }

        [Fact]
        public void NameCopiesIntoTheAliasUntilTheAliasIsChangedAndLongNamesAreRefused()
        {
            using var phone = Customers();
            phone.Tap("toolbar 添加客户");
            // Typing the name also fills the alias entry until the alias is edited by hand.
            Assert.Contains("entry 华创", phone.Type("entry (请输入企业名称)", "华创"));
            // The expected layout is name entry, alias label, alias entry, which is why the alias
            // is reached below as the name entry's number plus 2.
            Assert.Matches(@"\] entry 华创电子\s+\[\d+\] label 企业简称 \*\s+\[\d+\] entry 华创电子\s", phone.Type("entry 华创", "华创电子"));
            // Editing the alias by hand breaks the link, so the next name change leaves the alias
            // as it was.
            phone.Run($"type {phone.Find("entry 华创电子") + 2} 华创");
            string screen = phone.Type("entry 华创电子", "华创电子科技");
            Assert.Matches(@"\] entry 华创电子科技\s+\[\d+\] label 企业简称 \*\s+\[\d+\] entry 华创\s", screen);

            // A 51-character name is refused outright. The entry keeps its previous text and none
            // of the new characters appear anywhere on screen.
            screen = phone.Type("entry 华创电子科技", new string('长', 51));
            Assert.Contains("entry 华创电子科技", screen);
            Assert.DoesNotContain("长", screen);
        }

        [Theory]
        [InlineData("name")]
        [InlineData("type")]
        [InlineData("city")]
        [InlineData("contact")]
        [InlineData("mobile")]
        public void SaveIsEnabledOnlyWithEveryRequiredField(string missing)
        {
            // Each case leaves out one required field, or gives ten digits as the mobile. The
            // submit button must then render as disabled.
            using var phone = Customers();
            phone.Tap("toolbar 添加客户");
            if (missing != "name") phone.Type("entry (请输入企业名称)", "深圳市测试科技有限公司");
            if (missing != "type") phone.Pick("picker 选择客户类型", "软件信息");
            // The province is picked in every case, so the "city" case tests a missing city alone.
            phone.Pick("picker 省份", "广东省");
            if (missing != "city") phone.Pick("picker 城市", "深圳市");
            if (missing != "contact") phone.Type("entry (请输入联系人)", "李四");
            // Ten digits are not a mobile number.
            phone.Type("entry (请输入手机号)", missing == "mobile" ? "1361234567" : "13612345678");
            Assert.Contains("button 提交 (disabled)", phone.Screen.Render());
        }

        [Fact]
        public void ListPagesRefreshesAndDeletesAfterConfirmation()
        {
            Api api = null;
            using var phone = Customers(a =>
            {
                api = a;
                // Twenty-one customers make the list fill a first page of 20 and leave one for
                // "more".
                for (int i = 1; i <= 21; i++)
                {
                    api.Post("Customer", new { cusName = $"客户{i:00}", contacts = "李四", mobile = "13612345678" });
                }
            });
            Assert.Contains("list, 20 items", phone.Screen.Render());
            // "more" is aimed at the list's own control number and loads the 21st customer into
            // the same list.
            Assert.Contains("list, 21 items", phone.Run("more " + phone.Find("list, 20 items")));

            // This customer is added behind the phone's back, so only the refresh below can bring
            // it in. The refresh also resets the list to its first page of 20.
            api.Post("Customer", new { cusName = "客户22", contacts = "李四", mobile = "13612345678" });
            Assert.Contains("list, 20 items", phone.Run("refresh " + phone.Find("refresh")));
            // The new customer's label sits three controls after the first item's marker, so it is
            // listed in the first item.
            Assert.Equal(phone.Find("item 1") + 3, phone.Find("label 客户22"));

            Assert.Contains("是否删除此客户？", Swipe(phone, "label 客户22", "删除"));
            // Cancelling the delete confirmation leaves the row in place.
            Assert.Contains("label 客户22", phone.Answer("cancel"));
            Swipe(phone, "label 客户22", "删除");
            Assert.DoesNotContain("客户22", phone.Answer("accept"));
            // The customer stays gone after a refresh, so the delete reached the server.
            Assert.DoesNotContain("客户22", phone.Run("refresh " + phone.Find("refresh")));
            // The same check is made on the server, through the API, for any customer with that
            // name.
            Assert.DoesNotContain(api.Get("Customer/GetCustomersByWhere?key=2&pageIndex=1&pageSize=100").AsArray(), c => c["cusName"].ToString() == "客户22");
        }

        [Fact]
        public void DetailShowsTheCompanyAndAddsAndDeletesAContact()
        {
            using var phone = Detail();
            // The detail is read without acting, to check the posted province and contact.
            string screen = phone.Screen.Render();
            Assert.Contains("label 广东省", screen);
            Assert.Contains("label 李四", screen);

            Assert.Contains("== 添加联系人 ==", phone.Tap("button 添加联系人"));
            phone.Type("entry (请输入联系人姓名", "王五");
            phone.Type("entry (请输入职务)", "采购经理");
            phone.Type("entry (请输入手机号", "13511112222");
            // The contact POST fails once; the error label must show and the form stays for the
            // retry below.
            phone.Break("POST /api/CustomerPerson");
            phone.Tap("button 提交");
            Assert.Contains("label 保存失败！", phone.CloseErrors());
            phone.Break(null);
            screen = phone.Tap("button 提交");
            Assert.Contains("== 客户详情 ==", screen);
            // After the retry, the page lists two contacts: the one posted with the customer and
            // the new one.
            Assert.Contains("list, 2 items", screen);
            Assert.Contains("label 13511112222", screen);

            // After finds the delete button that follows the new contact's label, not the first
            // contact's.
            phone.Run("tap " + After(phone, "label 王五", "button 删除"));
            Assert.Contains("删除成功", phone.Answer("accept"));
            // Closing the delete alert with cancel returns to the detail, which reloads with one
            // contact left.
            screen = phone.Answer("cancel");
            Assert.Contains("list, 1 items", screen);
            Assert.DoesNotContain("王五", screen);
        }

        [Fact]
        public void CallAndSmsAreDeviceActionsThatWriteRecords()
        {
            using var phone = Detail();
            // Calling and texting are shown as "device: ..." lines in the screen, not as app
            // pages.
            Assert.Contains("device: dial 13612345678", phone.Tap("button 打电话"));
            Assert.Contains("device: sms 13612345678: 尊敬的李四，", phone.Tap("button 发短信"));
            string records = phone.Run("tab 2");
            // Each of the two device actions also writes a contact record, so the records tab
            // shows two items.
            Assert.Contains("list, 2 items", records);
            Assert.Matches(@"label 短信\s+\[\d+\] label 李四\s+\[\d+\] label \S+\s+\[\d+\] label 发了一条短信", records);
            Assert.Matches(@"label 电话\s+\[\d+\] label 李四\s+\[\d+\] label \S+\s+\[\d+\] label 电话沟通", records);
        }

        [Fact]
        public void ComplaintNeedsAReasonAndTwoConfirmationsThenTheContactsReload()
        {
            using var phone = Detail();
            phone.Tap("button 添加联系人");
            phone.Type("entry (请输入联系人姓名", "王五");
            phone.Type("entry (请输入手机号", "13511112222");
            phone.Tap("button 提交");
            // A report popup closed unsent reloads the contacts once, and the next one again once.
            phone.Run("tap " + After(phone, "label 王五", "button 投诉"));
            // Leaving the popup with "back", without sending, still reloads the contact list.
            Assert.Contains("list, 2 items", phone.Run("back"));

            Assert.Contains("投诉手机号无效", phone.Run("tap " + After(phone, "label 王五", "button 投诉")));
            // A confirm with no reason chosen is refused with an alert, which is closed with
            // cancel.
            Assert.Contains("请选择投诉原因", phone.Tap("button 确认"));
            phone.Answer("cancel");
            phone.Check("radio ( ) 其他");
            // Choosing 其他 also needs text typed for it, so confirming again is refused.
            Assert.Contains("请输入其他投诉原因", phone.Tap("button 确认"));
            phone.Answer("cancel");
            phone.Check("radio ( ) 空号");
            Assert.Contains("确认投诉并删除此联系人", phone.Tap("button 确认"));
            // A reason leads to two confirmations in turn. Accepting the first shows the second.
            Assert.Contains("请再次确认", phone.Answer("accept"));
            // Cancelling the second confirmation returns to the complaint popup, not to the
            // detail.
            Assert.Contains("-- popup --", phone.Answer("cancel"));
            phone.Tap("button 确认");
            phone.Answer("accept");
            // Both confirmations accepted close the popup and reload the contacts without the
            // reported one.
            string screen = phone.Answer("accept");
            Assert.DoesNotContain("-- popup --", screen);
            Assert.Contains("list, 1 items", screen);
            Assert.DoesNotContain("王五", screen);
        }

        [Fact]
        public void ContactRecordIsCreatedEditedAndDeleted()
        {
            using var phone = Detail();
            Assert.Contains("== 添加联系记录 ==", phone.Tap("button 添加记录"));
            // Only a date is picked, so the record later shows its time as 00:00.
            phone.Pick("date", "2026-12-10");
            phone.Pick("picker 请选择联系方式", "上门拜访");
            phone.Type("editor (请输入沟通记录", "面谈了合作意向");
            phone.Break("POST /api/ContactRecord");
            phone.Tap("button 提交");
            // Here the failure shows as an alert; closing it with cancel returns to the
            // still-filled form.
            Assert.Contains("-- alert: 销售助手: 保存失败！", phone.CloseErrors());
            Assert.Contains("== 添加联系记录 ==", phone.Answer("cancel"));
            phone.Break(null);
            Assert.Contains("保存成功", phone.Tap("button 提交"));
            phone.Answer("cancel");
            string records = phone.Run("tab 2");
            Assert.Matches(@"label 2026-12-10 00:00\s+\[\d+\] label 上门拜访\s+\[\d+\] label 李四\s+\[\d+\] label \S+\s+\[\d+\] label 面谈了合作意向", records);

            // The 修改 swipe opens the form prefilled with the record's current type.
            Assert.Contains("picker 请选择联系方式*: 上门拜访", Swipe(phone, "label 面谈了合作意向", "修改"));
            phone.Pick("picker 请选择联系方式", "微信");
            phone.Type("editor 面谈了合作意向", "微信上发了报价");
            Assert.Contains("保存成功", phone.Tap("button 提交"));
            records = phone.Answer("cancel");
            // Editing updates the record in place: the list still holds one item.
            Assert.Contains("list, 1 items", records);
            Assert.Matches(@"label 2026-12-10 00:00\s+\[\d+\] label 微信\s+\[\d+\] label 李四\s+\[\d+\] label \S+\s+\[\d+\] label 微信上发了报价", records);

            Assert.Contains("是否删除当前记录？", Swipe(phone, "label 微信上发了报价", "删除"));
            Assert.Contains("删除成功", phone.Answer("accept"));
            // Closing the delete alert with cancel reloads the records, now empty.
            Assert.Contains("list, 0 items", phone.Answer("cancel"));
        }

        [Theory]
        [InlineData("电话")]
        [InlineData("短信")]
        [InlineData("微信")]
        [InlineData("邮件")]
        [InlineData("营销短信")]
        [InlineData("营销邮件")]
        [InlineData("上门拜访")]
        public void RecordShowsTheNameOfItsType(string type)
        {
            using var phone = Detail();
            // Each record type must be shown by its own name in the record row, ahead of the
            // contact and notes.
            Assert.Matches($@"label {type}\s+\[\d+\] label 李四\s+\[\d+\] label \S+\s+\[\d+\] label 备注", AddRecord(phone, "李四", type, "备注"));
        }

        [Fact]
        public void CollectedCustomerListsOnlyRevealedContactsAndMasksTheOthersInRecords()
        {
            using var phone = Customers(api =>
            {
                // The first company that the resource search finds is collected as a customer
                // through the API.
                var company = api.Get("Resource/GetResourcesByWhere?key=华创&pageIndex=1&pageSize=20")[0];
                // NewCollect takes an array of resource ids and returns an array whose first
                // element is the new customer's id.
                string cusId = JsonNode.Parse(api.Post("Resource/NewCollect", new[] { company["resId"].ToString() }))[0].ToString();
                var persons = api.Get($"CustomerPerson/GetCustomerPersonsByWhere?key={cusId}&pageIndex=1&pageSize=100").AsArray();
                string shown = persons[0]["cusPersonId"].ToString(), hidden = persons[1]["cusPersonId"].ToString();
                // Only the first contact's number is revealed. The record below is written for the
                // second, still hidden contact.
                api.Post($"Customer/GetMobileNum?id={cusId}&psnid={shown}");
                api.Post("ContactRecord", new { cusId, cusPersonId = hidden, contactDate = DateTimeOffset.Now, contactType = 0, contactTypeName = "电话", talkNotes = "前台转接" });
            });
            string detail = Open(phone, "深圳市华创电子有限公司");
            // The detail lists only the revealed contact.
            Assert.Contains("list, 1 items", detail);
            Assert.Contains("label 陈志强", detail);
            // The record for the hidden contact shows the name masked: one character followed by
            // two asterisks.
            Assert.Matches(@"label 电话\s+\[\d+\] label \S\*\*\s+\[\d+\] label \S+\s+\[\d+\] label 前台转接", phone.Run("tab 2"));
        }
    }
}
