/*
 * Tests the work tab: its tiles and sales funnel, the followed-leads list with filters, selection
 * and row actions, a lead's detail page, and the ad poster editor with its photo upload. Set-up
 * the screens need not show is done straight against the in-process server through Api, in the
 * signed-in user's session. SignIn must therefore run before Follow, Reveal, CusState or Poster.
 * Screen checks go through Shows and WaitFor, because some results, such as photo compression,
 * arrive after the screen has settled. Near and Number turn rendered text into control numbers for
 * phone.Run taps, and StandInMedia.ChooseFile supplies the generated photo to the picker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Media;
using SkiaSharp;
using Xunit;

namespace TALVITIA.Tests
{
    /// <summary>[work] the work dashboard, the leads (clues) and the ad posters (products).</summary>
    public class WorkTests
    {
        // ---- helpers ----

        /// <summary>Signs in the ordinary user and closes the launch splash (a fresh phone shows it once).</summary>
        static void SignIn(Phone phone)
        {
            phone.SignIn();
            phone.CloseSplash();
        }

        /// <summary>A call to the in-process server in the signed-in user's session (set-up only).</summary>
        static string Api(string method, string path, string body = null)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(new HttpMethod(method), string.Format(Constants.ApiUrl, path));
            // The session header is the current login token with the #MA03 suffix, Base64-encoded
            // as a Basic credential.
            string session = Constants.CurrentLoginInfo.Token + "#MA03";
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(session)));
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            // Send is synchronous, so each set-up step is complete on the server before the test
            // goes on.
            HttpResponseMessage response = http.Send(request);
            // A failed call stops the test with its method, path and status code in the message.
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Follows seed companies 1..n of the user's region; returns the new leads' ids.</summary>
        static List<Guid> Follow(params int[] companies)
        {
            // n fills the last 12 digits, zero-padded, so Follow(3) includes the id ending in
            // 000000000003.
            string ids = string.Join(",", companies.Select(n => $"\"10000000-0000-0000-0000-{n:D12}\""));
            // NewCollect replies with a JSON array of the new leads' ids. The tests read it by
            // position, so ids[0] stands for company 1's lead.
            return JsonNode.Parse(Api("POST", "Resource/NewCollect", "[" + ids + "]"))!.AsArray().Select(x => Guid.Parse(x!.ToString())).ToList();
        }

        /// <summary>
        /// GetMobileNum answers with the lead's own id on success. Each reveal costs 5 credits: one
        /// reveal takes 100 down to 95.
        /// </summary>
        static void Reveal(Guid cusId) => Assert.Equal(cusId.ToString(), Api("POST", $"Customer/GetMobileNum?id={cusId}&psnid=null"));

        /// <summary>
        /// Reads cusState from the server store. The null-forgiving access throws if the lead has
        /// been deleted.
        /// </summary>
        static int CusState(Phone phone, Guid cusId) => phone.Store.Get("Customer", cusId.ToString())!["cusState"]!.GetValue<int>();

        static decimal Balance(Phone phone) => phone.Store.Balance(Constants.CurrentLoginInfo.UserID);

        /// <summary>
        /// Takes the first bracketed number on a line: "[12] button 编辑" gives 12. A line without
        /// one makes int.Parse throw.
        /// </summary>
        static int Number(string line) => int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);

        /// <summary>The number of the nearest control at or before (after) the line holding anchor whose line holds target.</summary>
        static int Near(Phone phone, string anchor, string target, bool after)
        {
            string[] lines = phone.Screen.Render().Split('\n');
            // Only the first line containing the anchor is used, so anchors must be unique on
            // screen.
            int i = Array.FindIndex(lines, l => l.Contains(anchor));
            Assert.True(i >= 0, $"'{anchor}' is not on the screen:\n{string.Join("\n", lines)}");
            // The walk starts at the anchor line itself and runs upward when after is false,
            // downward when it is true, stopping at either end of the screen.
            for (int j = i; j >= 0 && j < lines.Length; j += after ? 1 : -1)
            {
                // Requiring "[" skips plain text that merely contains the target, keeping only
                // numbered controls.
                if (lines[j].Contains(target) && lines[j].Contains("["))
                {
                    return Number(lines[j]);
                }
            }
            throw new Xunit.Sdk.XunitException($"no '{target}' near '{anchor}'");
        }

        /// <summary>Taps the tap area that holds the text (a work tile or a funnel box).</summary>
        static string TapArea(Phone phone, string text) => phone.Run("tap " + Near(phone, text, "tap area", false));

        /// <summary>
        /// Opens the work tab, whose dashboard reloads its counts each time it shows.
        /// </summary>
        static string Work(Phone phone) => phone.Run("tab 2");

        /// <summary>The screen once it shows the text: on a loaded machine a step's result can come a moment after the screen settled.</summary>
        static string Shows(Phone phone, string text)
        {
            // Waits up to 3000 ms for the text, and puts the whole screen into the failure
            // message.
            Assert.True(phone.Screen.WaitFor(text, 3000), $"'{text}' is not on the screen:\n{phone.Screen.Render()}");
            return phone.Screen.Render();
        }

        /// <summary>The photo is compressed off the UI thread, where the screen does not wait for it.</summary>
        static string Photo(Phone phone, string option)
        {
            phone.Tap("image button takepic.png");
            // The answer picks 拍照 or 从相册选择 from the photo prompt, or cancels it.
            phone.Answer(option);
            // The trailing newline matches only an enabled 提交, since a disabled one renders as
            // "button 提交 (disabled)".
            Assert.True(phone.Screen.WaitFor("button 提交\n"), phone.Screen.Render());
            return phone.Screen.Render();
        }

        /// <summary>Saving compresses the thumbnail off the UI thread before it uploads; the list shows after.</summary>
        static string Save(Phone phone)
        {
            phone.Tap("button 提交");
            // The list title appears only after compression and upload have finished.
            Assert.True(phone.Screen.WaitFor("== 广告海报 =="), phone.Screen.Render());
            return phone.Screen.Render();
        }

        /// <summary>
        /// Picks percentage labels in screen order, with at most one decimal: "label 50%" gives 50%
        /// and "label 33.3%" gives 33.3%.
        /// </summary>
        static List<string> Percentages(string screen) => Regex.Matches(screen, @"label (\d+(\.\d)?%)").Select(m => m.Groups[1].Value).ToList();

        static string PhotoFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "talvitia-photo-" + Guid.NewGuid() + ".png");
            // A 1500 by 1000 solid-colour PNG, large enough that both the thumbnail and the
            // uploaded image come out narrower. The caller deletes the file.
            using var bitmap = new SKBitmap(1500, 1000);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.SteelBlue);
            }
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// Decodes the Base64 image and returns its pixel width.
        /// </summary>
        static int Width(string base64) => SKBitmap.Decode(Convert.FromBase64String(base64)).Width;

        static JsonObject Poster(string name) =>
            JsonNode.Parse(Api("GET", "Product"))!.AsArray().OfType<JsonObject>().FirstOrDefault(p => p["productName"]?.ToString() == name);

        // ---- job 1: the work dashboard ----

        [Fact]
        public void DashboardShowsTheGrantedTilesTheFunnelAndOpensPages()
        {
            using var phone = new Phone();
            SignIn(phone);
            // The leads are followed before the tab opens, so the first dashboard load already
            // counts three.
            List<Guid> ids = Follow(1, 2, 3);
            Work(phone);
            string screen = Shows(phone, "label 广告海报");
            Assert.Contains("label 发送记录", screen);
            // 管理客户 and 编辑海报 are not tiles on this dashboard.
            Assert.DoesNotContain("label 管理客户", screen);
            Assert.DoesNotContain("label 编辑海报", screen);
            screen = Shows(phone, "label 关注:3家");
            // 我的关注 shows the same count of 3.
            Assert.Matches(@"label 我的关注\s+\[\d+\] label 3\s", screen);

            TapArea(phone, "label 广告海报");
            Shows(phone, "== 广告海报 ==");
            phone.Run("back");
            TapArea(phone, "label 发送记录");
            Shows(phone, "== 发送记录 ==");
            phone.Run("back");
            TapArea(phone, "label 我的关注");
            Shows(phone, "button 全部(3)");

            // The counts reload when the dashboard shows again; a funnel box opens the leads at its state.
            Reveal(ids[0]);
            // Going back reloads the dashboard, which now shows the revealed lead under 授权.
            phone.Run("back");
            screen = Shows(phone, "label 授权:1家");
            TapArea(phone, "label 授权:1家");
            Shows(phone, "== 我的关注 ==");
            // The funnel box opens the leads list filtered to the one revealed lead.
            Shows(phone, "list, 1 items");
        }

        [Fact]
        public void TilesFollowTheGrantedFunctions()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), null,
                new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip })!.AsObject();
            JsonArray funcs = seed["Func"]!.AsArray();
            // The matching nodes are collected into a list first, so the array is not changed
            // while Where is still enumerating it.
            foreach (JsonNode func in funcs.Where(f => f!["funcId"]!.ToString().StartsWith("MA0301")).ToList())
            {
                // Removing the functions whose id starts with MA0301 makes the 广告海报 tile
                // disappear, as the assertions below check.
                funcs.Remove(func);
            }
            string path = Path.Combine(Path.GetTempPath(), "talvitia-seed-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, seed.ToJsonString());
            try
            {
                using var phone = new Phone("--seed", path);
                SignIn(phone);
                Work(phone);
                string screen = Shows(phone, "label 我的关注");
                Assert.Contains("label 发送记录", screen);
                Assert.DoesNotContain("label 广告海报", screen);
            }
            finally
            {
                // The temporary seed is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        /// <summary>Each funnel stage counts the states from its own onward: 关注 0-5, 发送 2-5, 点击 3-5, 授权 4-5; ratios against 关注.</summary>
        [Theory]
        [InlineData("", "关注:0家 发送:0家 点击:0家 授权:0家", "100% 0% 0% 0%")]
        [InlineData("0145", "关注:4家 发送:2家 点击:2家 授权:2家", "100% 50% 50% 50%")]
        public void FunnelCountsAndRatiosFollowTheLeadStates(string states, string counts, string ratios)
        {
            using var phone = new Phone();
            SignIn(phone);
            // An empty state string follows nothing, and every count is 0.
            List<Guid> ids = states.Length == 0 ? new List<Guid>() : Follow(Enumerable.Range(1, states.Length).ToArray());
            for (int i = 0; i < states.Length; i++)
            {
                // Each character sets a lead's state. '1' adds it to a send plan, '4' reveals its
                // number, '5' reveals it and writes a phone contact record, and '0' leaves it
                // followed only.
                switch (states[i])
                {
                    case '1':
                        Api("POST", "SendPlan", $"{{\"planId\":\"{Guid.NewGuid()}\",\"messageText\":\"新品上市\",\"sendPlanChildren\":[{{\"cusId\":\"{ids[i]}\"}}]}}");
                        break;
                    case '4':
                        Reveal(ids[i]);
                        break;
                    case '5':
                        Reveal(ids[i]);
                        Api("POST", "ContactRecord", $"{{\"recordId\":\"{Guid.NewGuid()}\",\"cusId\":\"{ids[i]}\",\"contactType\":0}}");
                        break;
                }
                // The character minus '0' gives the digit. For example, '5' - '0' = 5 must equal
                // the stored cusState.
                Assert.Equal(states[i] - '0', CusState(phone, ids[i]));
            }
            Work(phone);
            // Waits for the first count before reading the screen. For "0145", 发送 counts only
            // states 4 and 5, giving 2 of 4, so the ratios are 100%, 50%, 50% and 50%.
            string screen = Shows(phone, "label " + counts.Split(' ')[0]);
            foreach (string count in counts.Split(' '))
            {
                Assert.Contains("label " + count, screen);
            }
            // Percentages come in screen order, and 关注 is shown as 100% even when its count is 0.
            Assert.Equal(ratios.Split(' '), Percentages(screen));
        }

        // ---- job 2: the leads list ----

        [Fact]
        public void LeadsListFiltersByStateSelectsAndHandsOverOrDeletesTheSelection()
        {
            using var phone = new Phone();
            SignIn(phone);
            List<Guid> ids = Follow(1, 2, 3);
            // Revealing the first lead moves it from 新关注 to 已显号码.
            Reveal(ids[0]);
            Work(phone);
            TapArea(phone, "label 我的关注");
            string screen = Shows(phone, "button 全部(3)");
            Assert.Contains("button 新关注(2)", screen);
            Assert.Contains("button 已显号码(1)", screen);
            Assert.Contains("list, 3 items", screen);
            phone.Tap("button 已显号码(1)");
            screen = Shows(phone, "list, 1 items");
            Assert.Contains("深圳市华创电子有限公司", screen);
            phone.Tap("button 全部(3)");
            Shows(phone, "list, 3 items");

            // Batch actions appear only once selection starts, which the tap on item 1 does.
            Assert.DoesNotContain("button 批量发短信", phone.Screen.Render());
            phone.Tap("item 1");
            screen = phone.Tap("button 全选");
            // 全选 marks all three rows selected.
            Assert.Equal(3, Regex.Matches(screen, @"item \d \(selected\)").Count);
            phone.Tap("button 批量发短信");
            screen = Shows(phone, "== 发广告短信 ==");
            // The selected ids are handed to the send page through Constants.CusIDList. Both sides
            // are sorted, so the test does not depend on their order.
            Assert.Equal(ids.OrderBy(id => id), Constants.CusIDList.OrderBy(id => id));

            phone.Run("back");
            phone.Tap("button 取消全选");
            // After 取消全选, only the third followed company's row is selected.
            phone.Run("tap " + Near(phone, "深圳市精工机械设备有限公司", "item", false));
            phone.Tap("button 批量删除");
            phone.Answer("accept");
            // Deletion asks twice. The second confirmation reads 请再次确认.
            Shows(phone, "请再次确认");
            phone.Answer("accept");
            Assert.Null(phone.Store.Get("Customer", ids[2].ToString()));
            screen = Shows(phone, "button 全部(2)");
            Assert.DoesNotContain("深圳市精工机械设备有限公司", screen);
            // Only the selected lead is deleted; the other stays in the store.
            Assert.NotNull(phone.Store.Get("Customer", ids[1].ToString()));
        }

        [Fact]
        public void LeadRowsDeleteCallSmsAndOpenTheSendPlans()
        {
            using var phone = new Phone();
            SignIn(phone);
            List<Guid> ids = Follow(1, 2, 3);
            Reveal(ids[0]);
            Work(phone);
            TapArea(phone, "label 我的关注");
            Shows(phone, "list, 3 items");

            // Delete a row (swipe) after the confirmation.
            phone.Run("tap " + Near(phone, "深圳市精工机械设备有限公司", "swipe", true));
            phone.Answer("accept");
            Assert.Null(phone.Store.Get("Customer", ids[2].ToString()));
            Shows(phone, "list, 2 items");

            // Call: a revealed lead offers its detail, another one reveals a number for 5 credits.
            phone.Run("tap " + Near(phone, "深圳市华创电子有限公司", "button 通话", false));
            // The first lead is already revealed, so 通话 offers to open its detail and charges
            // nothing.
            Shows(phone, "号码已获得，是否跳转到客户详情？");
            phone.Answer("accept");
            Shows(phone, "== 关注详情 ==");
            phone.Run("back");
            phone.Run("tap " + Near(phone, "深圳市讯达科技有限公司", "button 通话", false));
            Shows(phone, "获得电话将消耗5个云豆");
            // Two accepts: the first agrees to the 5-credit charge, and the second follows the
            // reveal through to the customer detail.
            phone.Answer("accept");
            phone.Answer("accept");
            Shows(phone, "== 客户详情 ==");
            Assert.Equal(4, CusState(phone, ids[1]));
            // 100 credits, minus 5 for the set-up reveal and 5 for this one, leaves 90.
            Assert.Equal(90, Balance(phone));
            phone.Run("back");

            // SMS to one lead hands it to the send-plan page.
            phone.Run("tap " + Near(phone, "深圳市讯达科技有限公司", "button 短信", false));
            phone.Answer("accept");
            Shows(phone, "== 发广告短信 ==");
            // Texting a single row hands over only that lead's id.
            Assert.Equal(new[] { ids[1] }, Constants.CusIDList);
            phone.Run("back");

            phone.Tap("toolbar 发送记录");

            Shows(phone, "== 发送记录 ==");
        }

        [Fact]
        public void LeadsListLoadsTwentyAtATime()
        {
            using var phone = new Phone();
            SignIn(phone);
            // 21 leads is one more than a page holds.
            Follow(Enumerable.Range(1, 21).ToArray());
            Work(phone);
            TapArea(phone, "label 我的关注");
            string screen = Shows(phone, "button 全部(21)");
            Assert.Contains("list, 20 items", screen);
            // Asking the list for more loads the 21st lead.
            phone.Run("more " + phone.Find("list, 20 items"));
            screen = Shows(phone, "list, 21 items");
        }

        [Fact]
        public void LeadsListAndPosterEditSurviveServerErrors()
        {
            using var phone = new Phone();
            SignIn(phone);
            Follow(1, 2, 3);
            Work(phone);
            // The state counts fail, then a page of leads: the pull stays usable and loads later.
            phone.Break("GetStateCount");
            // A failed state count raises an error alert but must not crash the app. CloseErrors
            // dismisses the error alerts.
            Assert.DoesNotContain("app error", TapArea(phone, "label 我的关注"));
            phone.CloseErrors();
            phone.Break("GetCustomersByPage");
            phone.Run("refresh " + phone.Find("refresh"));
            // After a failed page load, neither the refresh control nor the list may be left
            // disabled.
            Assert.DoesNotMatch(@"(refresh|items).*\(disabled\)", phone.CloseErrors());
            phone.Break(null);
            Assert.Contains("list, 3 items", phone.Run("refresh " + phone.Find("refresh")));

            // A poster that doesn't load for editing shows the error.
            phone.Run("back");
            TapArea(phone, "label 广告海报");
            Shows(phone, "label 海报001");
            // The break is given a method and path prefix, so loading a poster for editing fails.
            phone.Break("GET /api/Product/");
            Assert.DoesNotContain("app error", phone.Run("tap " + Near(phone, "label 海报001", "button 编辑", true)));
        }

        /// <summary>Batch SMS needs one credit per selected lead; 19 numbers revealed leave 5 credits.</summary>
        [Theory]
        [InlineData(5, "== 发广告短信 ==")]
        [InlineData(6, "账户余额不足6个云豆，无法使用此服务，是否立即充值？")]
        public void BatchSmsNeedsACreditPerLead(int selected, string shown)
        {
            using var phone = new Phone();
            SignIn(phone);
            List<Guid> ids = Follow(Enumerable.Range(1, 20).ToArray());
            // Leaves the first lead unrevealed. The 19 reveals take 95 of the 100 credits.
            foreach (Guid id in ids.Skip(1))
            {
                Reveal(id);
            }
            Assert.Equal(5, Balance(phone));
            Work(phone);
            TapArea(phone, "label 我的关注");
            // Tapping items 1 to selected starts selection and marks each one. Five selected fit
            // in 5 credits, while six raise the 6-credit shortfall alert.
            for (int i = 1; i <= selected; i++)
            {
                phone.Tap($"item {i}");
            }
            phone.Tap("button 批量发短信");
            Shows(phone, shown);
        }

        // ---- job 3: a lead's detail ----

        [Fact]
        public void LeadDetailShowsContactsRevealsCallsTextsAndDeletes()
        {
            using var phone = new Phone();
            SignIn(phone);
            Guid id = Follow(1)[0];
            Work(phone);
            TapArea(phone, "label 我的关注");
            // The "(tap)" label is the row's company name, and tapping it opens the lead's detail.
            phone.Tap("label 深圳市华创电子有限公司 (tap)");
            Shows(phone, "== 关注详情 ==");
            // Until revealed, contact names are masked.
            string screen = Shows(phone, "label 林**");
            Assert.Contains("label 深圳市华创电子有限公司", screen);
            // The first company has two contacts.
            Shows(phone, "list, 2 items");
            phone.Tap("button 投诉");
            Shows(phone, "投诉此条企业信息");
            phone.Run("back");

            // An unrevealed contact: reveal for 5 credits; back on the detail the number shows.
            phone.Run("tap " + Near(phone, "label 陈**", "button 打电话", true));
            phone.Answer("accept");
            phone.Answer("accept");
            Shows(phone, "== 客户详情 ==");
            // One reveal costs 5 of the 100 credits.
            Assert.Equal(95, Balance(phone));
            phone.Run("back");
            // Back on the detail page, the revealed contact's full name is shown.
            screen = Shows(phone, "label 陈志强");

            // A revealed contact is dialled and a contact record is written.
            phone.Run("tap " + Near(phone, "label 陈志强", "button 打电话", true));
            // Dialling a revealed contact moves the lead to state 5 and records a 电话沟通 contact.
            screen = Shows(phone, "device: dial 13700000001");
            Assert.Equal(5, CusState(phone, id));
            Assert.Contains("电话沟通", Api("GET", $"ContactRecord/GetContactRecordsByWhere?key={id}&pageIndex=1&pageSize=100"));

            phone.Run("tap " + Near(phone, "label 林**", "button 发短信", true));
            phone.Answer("accept");
            Shows(phone, "== 发广告短信 ==");
            // Texting from the detail hands over only this lead's id.
            Assert.Equal(new[] { id }, Constants.CusIDList);
            phone.Run("back");

            phone.Tap("button 删除");
            phone.Answer("accept");
            // Deleting from the detail asks once, then confirms with 已取消！ before returning to the
            // list.
            Shows(phone, "已取消！");
            phone.Answer("accept");
            Shows(phone, "== 我的关注 ==");
            Assert.Null(phone.Store.Get("Customer", id.ToString()));
        }

        // ---- job 4: ad posters ----

        [Fact]
        public void PostersAreCreatedWithAPhotoEditedViewedAndDeleted()
        {
            string photo = PhotoFile();
            // Every photo request in this test gets the generated file, whether 拍照 or 从相册选择 is
            // chosen.
            StandInMedia.ChooseFile = () => Task.FromResult(photo);
            try
            {
                using var phone = new Phone();
                SignIn(phone);
                Work(phone);
                TapArea(phone, "label 广告海报");
                string screen = Shows(phone, "label 海报001");

                phone.Tap("toolbar 新建");

                // A new poster's name entry is pre-filled as 海报002.
                screen = Shows(phone, "entry 海报002");
                Photo(phone, "从相册选择");
                Save(phone);
                Shows(phone, "label 海报002");
                JsonObject poster = Poster("海报002");
                // The stored thumbnail is 200 pixels wide, from the 1500-pixel photo.
                Assert.Equal(200, Width(poster["mainImage"]!.ToString()));
                // The full image is fetched by its stored file name and comes back as Base64 text
                // 1080 pixels wide.
                string file = Api("GET", "MinIO?fileName=" + Uri.EscapeDataString(poster["mainImageFileName"]!.ToString()));
                Assert.Equal(1080, Width(JsonNode.Parse(file)!.ToString()));

                phone.Run("tap " + Near(phone, "label 海报002", "button 编辑", true));
                phone.Type("entry 海报002", "春季海报");
                Photo(phone, "拍照");
                Save(phone);
                Shows(phone, "label 春季海报");
                // The renamed poster keeps its productId, so editing updated the existing poster
                // rather than adding one.
                Assert.Equal(poster["productId"]!.ToString(), Poster("春季海报")!["productId"]!.ToString());

                // Tapping the poster's tile opens its detail, which has its own 删除 button.
                TapArea(phone, "label 春季海报");

                Shows(phone, "== 海报详情 ==");
                Shows(phone, "label 春季海报");
                phone.Tap("button 删除");
                phone.Answer("accept");
                screen = Shows(phone, "== 广告海报 ==");
                Assert.DoesNotContain("春季海报", screen);

                Shows(phone, "label 海报001");
                // The seeded poster is deleted from its row button, which leaves an empty list.
                phone.Run("tap " + Near(phone, "label 海报001", "button 删除", true));
                phone.Answer("accept");
                screen = Shows(phone, "list, 0 items");
                Assert.Null(Poster("海报001"));
            }
            finally
            {
                // Resetting the hook in finally keeps other tests from receiving this photo, and
                // the file is deleted even when an assertion fails.
                StandInMedia.ChooseFile = null;
                File.Delete(photo);
            }
        }

        [Fact]
        public void PosterSaveWaitsForAPhotoAndReportsARefusal()
        {
            string photo = PhotoFile();
            StandInMedia.ChooseFile = () => Task.FromResult(photo);
            try
            {
                using var phone = new Phone();
                SignIn(phone);
                Work(phone);
                TapArea(phone, "label 广告海报");
                phone.Tap("toolbar 新建");
                phone.Tap("image button takepic.png");
                phone.Answer("cancel");
                // Cancelling the photo prompt leaves 提交 disabled, because saving requires a photo.
                Shows(phone, "button 提交 (disabled)");
                // The name is cleared, so the server refuses the save.
                phone.Type("entry 海报002", "");
                Photo(phone, "从相册选择");
                phone.Tap("button 提交");
                Assert.True(phone.Screen.WaitFor("保存出错！"), phone.Screen.Render());
                // The refused save stores no poster with an empty name.
                Assert.Null(Poster(""));
            }
            finally
            {
                StandInMedia.ChooseFile = null;
                File.Delete(photo);
            }
        }
    }
}
