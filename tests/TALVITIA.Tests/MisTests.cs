// The back office (MA06), signed in as the seed's staff user: the menu, users, activity logs and
// failed registrations with notification SMS, the data board and feedback replies.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xunit;

namespace TALVITIA.Tests
{
    /// <summary>
    /// Each test builds its own Phone through Staff and disposes it with using, so it gets its own
    /// in-process server and Store. Tests that share the process-wide TALVITIA_PHOTO variable rely
    /// on the assembly-wide DisableTestParallelization.
    /// </summary>
    public class MisTests
    {
        /// <summary>
        /// The seed's ordinary user. Its row is the first one in the user list, so Swipe, which
        /// acts on the first matching label, always hits this user.
        /// </summary>
        const string Wang = "13800000002";
        /// <summary>
        /// Store id of that user, used to read its balance and to check that its row is gone after
        /// the delete.
        /// </summary>
        static readonly Guid WangId = Guid.Parse("20000000-0000-0000-0000-000000000002");

        /// <summary>Signs in the staff user and opens the 运营后台 tab.</summary>
        static Phone Staff()
        {
            var phone = new Phone();
            phone.SignIn(Phone.Staff, Phone.StaffPassword);
            phone.CloseSplash();
            // Tab 5 is the back office. Asserting its title here fails the test early if the staff
            // user does not reach it.
            Assert.Contains("== 运营后台 ==", phone.Run("tab 5"));
            return phone;
        }

        /// <summary>Taps the swipe item whose label follows it, in the first row that has one.</summary>
        static string Swipe(Phone phone, string label) => phone.Run("tap " + (phone.Find("label " + label) - 1));

        /// <summary>Taps (selects) the list row that shows the text.</summary>
        static string SelectRow(Phone phone, string text)
        {
            // Each control renders as one line, so a row is found by position in the rendered
            // text.
            string[] lines = phone.Screen.Render().Split('\n');
            // If the text is missing, at is -1 and Take(-1) is empty, so Last throws instead of
            // tapping a wrong row.
            int at = Array.FindIndex(lines, l => l.Contains(text));
            // A row renders as an "[n] item" line above its labels, so the nearest such line
            // before the text is the row that holds it.
            string row = lines.Take(at).Last(l => l.Contains("] item "));
            // Takes the number between the brackets: "[12] item" gives "tap 12".
            return phone.Run("tap " + row.Substring(row.IndexOf('[') + 1, row.IndexOf(']') - row.IndexOf('[') - 1));
        }

        /// <summary>Writes the notification in the open SendSmsPage popup, confirms it and closes the success alert.</summary>
        static void SendSms(Phone phone, string text)
        {
            phone.Type("editor (请输入短信内容)", text);
            // Tapping 发送 only asks for confirmation; nothing is sent until the alert is accepted.
            Assert.Contains("-- alert: 是否给以下用户发送通知短信？", phone.Tap("button 发送"));
            Assert.Contains("发送成功！", phone.Answer("accept"));
            // Accepting the success alert also closes the SendSmsPage popup, checked by its marker
            // being gone.
            Assert.DoesNotContain("-- popup --", phone.Answer("accept"));
        }

        /// <summary>
        /// Only SMS of kind 通知 with the exact number and text count, so other kinds of SMS in the
        /// outbox never satisfy it.
        /// </summary>
        static bool Sent(Phone phone, string mobile, string text) =>
            phone.Store.Outbox.Any(s => s.Mobile == mobile && s.Text == text && s.Kind == "通知");

        /// <summary>A registration the server refuses (its number was never verified), as a client would post it.</summary>
        static void RefusedRegistration(string mobile)
        {
            // Posts straight to the server rather than through the app, as an outside client
            // would.
            using var http = new HttpClient();
            // The Basic credential is the base64 of a JSON with the device's OS and app version,
            // not a user name and password.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"mobileOS\":\"OPPO\",\"appVersion\":\"V3.0.0\"}")));
            var body = new StringContent($"{{\"mobile\":\"{mobile}\",\"password\":\"123456\",\"userName\":\"小张\"}}", Encoding.UTF8, "application/json");
            // Login answers the literal text "false" for this unverified number. .Result blocks
            // until the reply arrives.
            Assert.Equal("false", http.PostAsync(string.Format(Constants.ApiUrl, "Login"), body).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void MenuHasAButtonPerGrantedBackOfficeFunction()
        {
            using var phone = Staff();
            string menu = phone.Screen.Render();
            // Keeps the text after "button " on each button line. Assert.Equal on arrays checks
            // both the count and the order of the seven.
            string[] buttons = menu.Split('\n').Where(l => l.Contains("] button ")).Select(l => l.Substring(l.IndexOf("button ") + 7).Trim()).ToArray();
            Assert.Equal(new[] { "用户管理", "注册失败", "操作日志", "数据看板", "短信审核", "发送记录", "意见回复" }, buttons);
            Assert.Contains("== 用户管理 ==", phone.Tap("button 用户管理"));
        }

        [Fact]
        public void StaffGivesCreditsNotifiesAndDeletesAUser()
        {
            using var phone = Staff();
            Assert.Contains("label 余额：100", phone.Tap("button 用户管理"));
            Assert.Contains("-- prompt: 赠送云豆", Swipe(phone, "送云豆"));
            // Giving 50 to a balance of 100 shows 150 in the row and stores 150.
            Assert.Contains("label 余额：150", phone.Answer("50"));
            Assert.Equal(150, phone.Store.Balance(WangId));

            SelectRow(phone, "label " + Wang);
            SelectRow(phone, "label " + Phone.Staff);
            // The recipient line lists the selected numbers in list order, the user row first,
            // then staff.
            Assert.Contains("label to：13800000002,13900000001", phone.Tap("toolbar 批量通知"));
            SendSms(phone, "新版本已上线");
            Assert.True(Sent(phone, Wang, "新版本已上线") && Sent(phone, Phone.Staff, "新版本已上线"));

            // The delete swipe again hits the first row, the seed user.
            Assert.Contains("是否删除当前用户？", Swipe(phone, "删除"));
            string screen = phone.Answer("accept");
            Assert.Contains("list, 1 items", screen);
            Assert.DoesNotContain(Wang, screen);
            Assert.Null(phone.Store.Get("User", WangId.ToString()));
        }

        /// <summary>
        /// Only 1 to 500 is accepted: 1 gives 100+1=101 and 500 gives 600, while 0 and 501 leave
        /// 100 without any alert.
        /// </summary>
        [Theory]
        [InlineData("1", 101)]
        [InlineData("500", 600)]
        [InlineData("0", 100)]
        [InlineData("501", 100)]
        public void CreditsAreGivenOnlyFromOneToFiveHundred(string input, int balance)
        {
            using var phone = Staff();
            phone.Tap("button 用户管理");
            Swipe(phone, "送云豆");
            string screen = phone.Answer(input);
            Assert.Contains($"label 余额：{balance}", screen);
            Assert.DoesNotContain("-- alert", screen);
            Assert.Equal(balance, phone.Store.Balance(WangId));
        }

        [Fact]
        public void UserFiltersJoinIntoOneKey()
        {
            using var phone = Staff();
            Assert.Contains("list, 2 items", phone.Tap("button 用户管理"));

            // The picker is found by the end of its item list, so the test does not depend on its
            // current label.
            string screen = phone.Pick("| HUAWEI]", "HUAWEI");
            Assert.Contains("list, 1 items", screen);
            Assert.Contains(Wang, screen);
            // 全部 drops the device filter and the list returns to both users.
            Assert.Contains("list, 2 items", phone.Pick("| HUAWEI]", "全部"));

            screen = phone.Tap("button 仅有钱");
            Assert.Contains("list, 1 items", screen);
            Assert.Contains(Wang, screen);
            Assert.Contains("list, 2 items", phone.Tap("button 查所有"));

            Assert.Contains("-- prompt: 请输入用户名或手机号：", phone.Tap("button 查询"));
            // The query text matches the staff user's name, so only that row is left.
            screen = phone.Answer("运营");
            Assert.Contains("list, 1 items", screen);
            Assert.Contains(Phone.Staff, screen);
        }

        [Fact]
        public void LogsAndFailedRegistrationsAreNotifiedBySms()
        {
            using var phone = Staff();
            RefusedRegistration("13700009999");
            // Opening 意见反馈 on tab 4 writes the 进入意见反馈 log entry checked below.
            phone.Run("tab 4");
            phone.Tap("button 意见反馈");
            phone.Run("back");
            phone.Run("tab 5");

            string screen = phone.Tap("button 操作日志");
            Assert.Contains("label 进入意见反馈", screen);
            Assert.Contains("label 注册失败：", screen);
            SelectRow(phone, "label 进入意见反馈");
            SelectRow(phone, "label 13700009999");
            // Recipients come from the two selected log rows in list order: the staff user who
            // opened feedback, then the refused number.
            Assert.Contains("label to：13900000001,13700009999", phone.Tap("toolbar 批量通知"));
            SendSms(phone, "欢迎回来");
            Assert.True(Sent(phone, Phone.Staff, "欢迎回来") && Sent(phone, "13700009999", "欢迎回来"));

            phone.Run("back");
            // The failed registration list holds one row and shows the server's reason for the
            // refusal.
            screen = phone.Tap("button 注册失败");
            Assert.Contains("list, 1 items", screen);
            Assert.Contains("label 注册失败：手机号未通过短信验证", screen);
            Assert.Contains("label to：13700009999", Swipe(phone, "发短信"));
            SendSms(phone, "请重新注册");
            Assert.True(Sent(phone, "13700009999", "请重新注册"));
        }

        [Fact]
        public void DataBoardShowsTheStoreCounts()
        {
            using var phone = Staff();
            RefusedRegistration("13700009999");
            string screen = phone.Tap("button 数据看板");
            Assert.Contains("== 数据看板 ==", screen);
            // Counts only the one registration refused just above.
            Assert.Contains("注册失败 1 次", screen);
            Assert.Contains("意见反馈：0 条，待回复 0 条", screen);
        }

        [Fact]
        public void ReplyMovesAFeedbackToAnswered()
        {
            // Writes a small PNG to a unique temp file and names it in TALVITIA_PHOTO. The finally
            // block clears both even if an assertion fails.
            string photo = Path.Combine(Path.GetTempPath(), "mis-" + Guid.NewGuid() + ".png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
            Environment.SetEnvironmentVariable("TALVITIA_PHOTO", photo);
            try
            {
                using var phone = Staff();
                phone.Run("tab 4");
                phone.Tap("button 意见反馈");
                phone.Tap("toolbar 反馈");
                phone.Tap("image button takepic.png");
                phone.Answer("从相册选择");
                phone.Type("editor (请输入您要反馈的问题)", "列表加载太慢");
                phone.Tap("button 提交");
                phone.Run("back");
                phone.Run("tab 5");

                // The feedback the staff user sent a moment ago appears in the reply list.
                Assert.Contains("列表加载太慢", phone.Tap("button 意见回复"));
                string screen = phone.Tap("tap area");
                Assert.Contains("== 回复详情 ==", screen);
                // The attached photo shows in the reply detail as a stream image.
                Assert.Contains("image (StreamImageSource)", screen);
                Assert.Contains("-- prompt: 回复：", phone.Tap("button 回复"));
                screen = phone.Answer("已优化，谢谢反馈");
                // After the reply the detail shows the complete.png mark and the reply text.
                Assert.Contains("image complete.png", screen);
                Assert.Contains("label 已优化，谢谢反馈", screen);

                screen = phone.Run("back");
                // An answered feedback leaves the list of those still waiting for a reply, so it
                // is now empty.
                Assert.Contains("list, 0 items", screen);
                screen = phone.Run("tab 2");
                // Tab 2 marks the feedback as 已处理.
                Assert.Contains("已处理 *", screen);
                Assert.Contains("列表加载太慢", screen);

                // The staff user gave this feedback: its detail shows the reply.
                phone.Run("back");
                phone.Run("tab 4");
                phone.Tap("button 意见反馈");
                Assert.Contains("label 已优化，谢谢反馈", phone.Tap("tap area"));
            }
            finally
            {
                // Cleared so that later tests in the same process do not pick up this photo.
                Environment.SetEnvironmentVariable("TALVITIA_PHOTO", null);
                File.Delete(photo);
            }
        }
    }
}
