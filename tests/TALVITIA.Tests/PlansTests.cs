/*
 * Drives a scripted Phone through SMS send plans and checks both the rendered screen text and the
 * server Store. The helpers combine into routes. PhoneWith builds a phone from an edited copy of
 * seed.json. SignIn and SwitchTo move between the ordinary user and staff. SendFromFirstCompany
 * creates a plan, and OpenAudit and OpenPlans reach the staff audit and the owner's 发送记录 list. A
 * test that crosses roles creates the plan as the user, switches to staff to approve or reject it,
 * then switches back to inspect states, counts and charges. Screens are compared as text, so
 * labels, counts and alert wording must match exactly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace TALVITIA.Tests
{
    /// <summary>SMS send plans: create, track, detail and send logs; their audit and all send logs in the back office.</summary>
    public class PlansTests
    {
        /// <summary>
        /// The message typed into the editor. Several tests look for it again as a label after
        /// 查看广告, so it must stay free of regex and line-break characters.
        /// </summary>
        const string Text = "新品上市，欢迎来电咨询";
        /// <summary>
        /// Picks the ordinary user's row in the seed's Account array. Tests use it both to fund
        /// that account and to read its balance back from phone.Store.
        /// </summary>
        static readonly Guid UserId = new Guid("20000000-0000-0000-0000-000000000002");

        /// <summary>The server's seed with the ordinary user's credits set, and more rows in the sets given.</summary>
        static Phone PhoneWith(decimal credits, Action<JsonObject> change = null)
        {
            // JsonNode.Parse rejects comments by default, so Skip is needed for a seed file that
            // carries them.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), null,
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            // Single throws when no account row or more than one row matches, so the seed must
            // hold exactly one account for UserId.
            var account = seed["Account"].AsArray().Single(a => (string)a["userId"] == UserId.ToString());
            // Both balance fields get the same value. For example, PhoneWith(1) leaves one credit,
            // which is fewer than the two recipients of the first company, and that is what the
            // low-balance tests rely on.
            account["masterAccount"] = credits;
            account["totalAccount"] = credits;
            // Runs after the credits are set, so a change can replace whole arrays such as SendLog
            // or SendPlan. A null change leaves the rest of the seed as it was.
            change?.Invoke(seed);
            // A fresh Guid in the file name keeps concurrent runs from overwriting each other's
            // seed.
            string path = Path.Combine(Path.GetTempPath(), "talvitia-seed-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, seed.ToJsonString());
            try
            {
                return new Phone("--seed", path);
            }
            finally
            {
                // The temporary seed is removed whether or not the constructor throws; its path is
                // only passed to the Phone constructor.
                File.Delete(path);
            }
        }

        /// <summary>The first sign-in of the run, then closing the opening ad.</summary>
        static void SignIn(Phone phone, string mobile = Phone.User, string password = Phone.UserPassword)
        {
            phone.SignIn(mobile, password);
            // Only the first sign-in of a run is followed by the splash. SwitchTo therefore does
            // not close it.
            phone.CloseSplash();
        }

        /// <summary>Signs out from the tabs and signs in again as another user.</summary>
        static void SwitchTo(Phone phone, string mobile, string password)
        {
            // Each back pops one page. The loop stops as soon as the tab bar is rendered with 找客户
            // as tab 1, from where tab 4 holds the sign-out button.
            while (!phone.Screen.Render().Contains("tabs: [1] 找客户"))
            {
                phone.Run("back");
            }
            phone.Run("tab 4");
            phone.Tap("button 退出登录");
            // Accepts the sign-out confirmation alert; without it the welcome page's 登录 button
            // would not be on screen.
            phone.Answer("accept");
            phone.Tap("button 登录");
            phone.Type("entry (请输入手机号)", mobile);
            // The agreement box has to be ticked before 下一步 moves on to the password entry.
            phone.Check("check box");
            phone.Tap("button 下一步");
            phone.Type("entry (请输入密码)", password);
            phone.Tap("button 登录");
        }

        /// <summary>From the 找客户 list, the first company's 发短信 (深圳市华创电子有限公司, two contacts) up to 提交; returns the screen after it.</summary>
        static string SendFromFirstCompany(Phone phone, string text = Text)
        {
            phone.Tap("button 发短信");
            // Accepts the prompt raised by 发短信, which opens the send page with the first company's
            // two contacts as recipients.
            phone.Answer("accept");
            phone.Type("editor", text);
            // The returned screen is what follows 提交: either the success alert, or a list message
            // when there is no recipient.
            return phone.Tap("button 提交");
        }

        /// <summary>Staff: 运营后台 → 短信审核 → the first waiting plan.</summary>
        static string OpenAudit(Phone phone)
        {
            phone.Run("tab 5");
            phone.Tap("button 短信审核");
            // The first tap area on the audit list is the oldest waiting plan in these tests,
            // since each test creates at most one.
            return phone.Tap("tap area");
        }

        /// <summary>The work tab's 发送记录 list.</summary>
        static string OpenPlans(Phone phone)
        {
            phone.Run("tab 2");
            // The 发送记录 tile is found by its image, and Hold taps the control numbered just before
            // it.
            return Hold(phone, "image sendrecord.png");
        }

        /// <summary>Taps the tap area or swipe item that holds the label.</summary>
        static string Hold(Phone phone, string label) => phone.Run("tap " + (phone.Find(label) - 1));

        /// <summary>The value shown after a caption label, e.g. After(screen, "待发").</summary>
        static string After(string screen, string caption) =>
            Regex.Match(screen, $@"label {caption}\n\s*\[\d+\] label (.*)\n").Groups[1].Value;

        /// <summary>
        /// Counts outbox messages of kind 广告. Each recipient of an approved plan that was actually
        /// sent adds one, so the count equals the credits charged.
        /// </summary>
        static int Ads(Phone phone) => phone.Store.Outbox.Count(s => s.Kind == "广告");

        [Fact]
        public void CreatesAPlanForTheCompaniesFollowedOnTheHomeList()
        {
            using var phone = new Phone();
            SignIn(phone);
            // Following five companies raises the send prompt. Accepting it lists all five
            // companies with two contacts each, which is why the screen reads 10 people.
            for (int i = 0; i < 5; i++)
            {
                phone.Tap("button +关注");
            }
            string screen = phone.Answer("accept");
            Assert.Contains("将发给下列5家企业的10人", screen);
            Assert.Contains("picker 请选择广告: 海报001", screen);
            // Hold on the first 移除 label removes one company row, leaving four after the
            // confirmation.
            Hold(phone, "label 移除");
            screen = phone.Answer("accept");
            Assert.Contains("list, 4 items", screen);
            Assert.DoesNotContain("深圳市华创电子有限公司", screen);
            phone.Tap("button 一键生成短信内容");
            screen = phone.Tap("button 提交");
            Assert.Contains("-- alert: 发送任务创建成功", screen);
            // Cancelling the success alert stays on the 找客户 page instead of opening the plan list.
            screen = phone.Answer("cancel");
            Assert.Contains("== 找客户 ==", screen);

            screen = OpenPlans(phone);
            Assert.Contains("label 待审核", screen);
            // 共 counts the four companies left after the removal, not the eight contacts.
            Assert.Equal("4", After(screen, "共"));
            Assert.Contains("label 深圳市鸿运贸易有限公司诚邀合作伙伴！", screen);
        }

        /// <summary>
        /// A staff account has no poster, so the app offers to create one. Accepting opens the
        /// poster editor, and cancelling returns to 找客户.
        /// </summary>
        [Theory]
        [InlineData("accept", "== 编辑海报 ==")]
        [InlineData("cancel", "== 找客户 ==")]
        public void WithoutAPosterTheAppOffersToCreateOne(string answer, string page)
        {
            using var phone = new Phone();
            SignIn(phone, Phone.Staff, Phone.StaffPassword);
            for (int i = 0; i < 5; i++)
            {
                phone.Tap("button +关注");
            }
            string screen = phone.Answer("accept");
            Assert.Contains("-- alert: 没有可用于发送的广告，是否添加？", screen);
            Assert.Contains(page, phone.Answer(answer));
        }

        [Fact]
        public void ABalanceBelowTheRecipientsOffersARecharge()
        {
            using var phone = PhoneWith(1);
            SignIn(phone);
            SendFromFirstCompany(phone);
            // Cancelling the success alert brings up the balance check: one credit cannot cover
            // two recipients.
            string screen = phone.Answer("cancel");
            Assert.Contains("-- alert: 账户余额不足，是否立即充值？", screen);
            // Accepting the recharge offer opens the account page.
            Assert.Contains("== 我的账户 ==", phone.Answer("accept"));
        }

        [Fact]
        public void SubmittingWithNoRecipientSaysSo()
        {
            using var phone = new Phone();
            SignIn(phone);
            phone.Tap("button 发短信");
            phone.Answer("accept");
            phone.Type("editor", Text);
            // Removing the one company row empties the recipient list.
            Hold(phone, "label 移除");
            Assert.Contains("list, 0 items", phone.Answer("accept"));
            string screen = phone.Tap("button 提交");
            // An empty recipient list is refused with an inline label rather than an alert.
            Assert.Contains("label 至少要有一个接收人！", screen);
            Assert.DoesNotContain("-- alert:", screen);
        }

        [Fact]
        public void TheTextStopsAt104Characters()
        {
            using var phone = new Phone();
            SignIn(phone);
            // Types 150 characters. The plan keeps only the first 104.
            string screen = SendFromFirstCompany(phone, new string('好', 150));
            Assert.Contains("-- alert: 发送任务创建成功", screen);
            phone.Answer("cancel");
            screen = OpenPlans(phone);
            // The trailing newline makes the label end right after 104 characters, so a longer
            // stored text would fail the match.
            Assert.Contains("label " + new string('好', 104) + "\n", screen);
        }

        [Fact]
        public void TheOwnerTracksAnApprovedPlanToEachRecipientsSendLog()
        {
            using var phone = new Phone();
            SignIn(phone);
            SendFromFirstCompany(phone);
            phone.Answer("cancel");
            SwitchTo(phone, Phone.Staff, Phone.StaffPassword);
            OpenAudit(phone);
            // Approving makes the plan send at once; the next screens show it complete.
            phone.Tap("button 审核通过");
            phone.Answer("accept");
            SwitchTo(phone, Phone.User, Phone.UserPassword);

            string screen = OpenPlans(phone);
            Assert.Contains("image complete.png", screen);
            Assert.Contains("label 发送完成", screen);
            // 送达 equals the first company's two contacts.
            Assert.Equal("2", After(screen, "送达"));
            // A completed plan row has no swipe actions such as 作废 or 删除.
            Assert.DoesNotContain("swipe", screen);
            screen = phone.Tap("tap area");
            Assert.Contains("== 发送计划详情 ==", screen);
            Assert.Equal("0", After(screen, "待发"));
            // Searching from 查看广告 onward skips any earlier occurrence of the text. IndexOf
            // returning -1 would make Substring throw.
            Assert.Contains("label " + Text + "\n", screen.Substring(screen.IndexOf("button 查看广告")));
            Assert.Contains("label 深圳市华创电子有限公司", screen);
            Assert.DoesNotContain("button 删除", screen);
            // Tapping a recipient row opens its per-number send log, with one item per contact.
            screen = phone.Tap("tap area");
            Assert.Contains("== 发送明细 ==", screen);
            Assert.Contains("list, 2 items", screen);
            Assert.Contains("label 137****0001", screen);
            Assert.Contains("label 已送达", screen);
            phone.Run("back");
            Assert.Contains("== 海报详情 ==", phone.Tap("button 查看广告"));
        }

        /// <summary>
        /// Accepting approves the plan, sends two ads and charges two credits. Answering with a
        /// reason rejects it, and nothing is sent or charged.
        /// </summary>
        [Theory]
        [InlineData("accept", "发送完成", 2)]
        [InlineData("内容不合规", "审核未通过", 0)]
        public void StaffApproveOrRejectAWaitingPlan(string answer, string state, int ads)
        {
            using var phone = new Phone();
            SignIn(phone);
            SendFromFirstCompany(phone);
            phone.Answer("cancel");
            SwitchTo(phone, Phone.Staff, Phone.StaffPassword);

            string screen = OpenAudit(phone);
            Assert.Contains("label 用户王经理", screen);
            Assert.Equal("2", After(screen, "待发"));
            screen = phone.Tap(answer == "accept" ? "button 审核通过" : "button 不通过");
            // The approve prompt comes pre-filled with the plan's text, while the reject prompt
            // starts empty.
            Assert.Contains(answer == "accept" ? "-- prompt: 请确认短信内容： () " + Text : "-- prompt: 请输入审批不通过原因： ()  ", screen);
            // The answer is either accept or the rejection reason typed into the prompt.
            screen = phone.Answer(answer);
            Assert.Contains("label " + state, screen);
            // After approval the detail repeats the message text; after rejection it shows the
            // reason in its place.
            Assert.Contains("label " + (answer == "accept" ? Text : answer) + "\n", screen.Substring(screen.IndexOf("button 查看广告")));
            Assert.DoesNotContain("button 审核通过", screen);
            Assert.Equal(ads, Ads(phone));
            // The default seed gives the user 100 credits, less one per ad sent: 98 after
            // approval, 100 after rejection.
            Assert.Equal(100 - ads, phone.Store.Balance(UserId));

            phone.Run("back");
            screen = phone.Run("tab 2");
            Assert.Contains("label " + state, screen);
            // The staff account's own 找客户 list shows no rows.
            Assert.Contains("list, 0 items", phone.Run("tab 1"));
        }

        [Fact]
        public void AllSendLogsPageByTwenty()
        {
            // Replaces the seeded send logs with 25 rows whose creation times rise with i, so 客户25
            // is the newest. The mobile is masked and padded: for i = 7 it reads 137****0007.
            using var phone = PhoneWith(100, seed => seed["SendLog"] = new JsonArray(Enumerable.Range(1, 25).Select(i => (JsonNode)new JsonObject
            {
                ["sendLogId"] = Guid.NewGuid().ToString(), ["planChildId"] = Guid.NewGuid().ToString(), ["personDisplay"] = "客户" + i,
                ["mobile"] = "137****" + i.ToString("D4"), ["createTime"] = new DateTimeOffset(2024, 5, 1, 9, 0, 0, TimeSpan.FromHours(8)).AddMinutes(i).ToString("o"),
                ["sendState"] = 3, ["cusStateText"] = "已送达",
            }).ToArray()));
            SignIn(phone, Phone.Staff, Phone.StaffPassword);
            phone.Run("tab 5");
            string screen = phone.Tap("button 发送记录");
            // The first page holds the 20 newest rows, 客户25 down to 客户6.
            Assert.Contains("list, 20 items", screen);
            Assert.Contains("label 客户25", screen);
            // The trailing newline ends the label, so 客户5 is matched as a whole label.
            Assert.DoesNotContain("label 客户5\n", screen);
            // Asking the list for more loads the remaining five rows, down to 客户1.
            screen = phone.Run("more " + phone.Find("list, 20 items"));
            Assert.Contains("list, 25 items", screen);
            Assert.Contains("label 客户1\n", screen);
        }

        [Fact]
        public void APendingPlanIsVoidedThenDeleted()
        {
            using var phone = new Phone();
            SignIn(phone);
            SendFromFirstCompany(phone);
            phone.Answer("cancel");

            string screen = OpenPlans(phone);
            // A plan still waiting for audit can be voided or deleted, but not paused or
            // continued.
            Assert.Contains("label 作废", screen);
            Assert.Contains("label 删除", screen);
            Assert.DoesNotContain("label 暂停", screen);
            Assert.DoesNotContain("label 继续", screen);
            Assert.Contains("-- alert: 是否停用当前计划？", Hold(phone, "label 作废"));
            screen = phone.Answer("accept");
            // Voiding replaces 作废 with the 已作废 state and keeps 删除.
            Assert.Contains("label 已作废", screen);
            Assert.DoesNotContain("label 作废", screen);
            Assert.Contains("label 删除", screen);

            screen = phone.Tap("tap area");
            Assert.Contains("button 删除", screen);
            Assert.DoesNotContain("button 作废", screen);
            phone.Tap("button 删除");
            Assert.Contains("-- alert: 删除成功！", phone.Answer("accept"));
            // Cancelling the 删除成功！ alert returns to an empty plan list.
            screen = phone.Answer("cancel");
            Assert.Contains("list, 0 items", screen);
            Assert.Contains("label 无查询结果", screen);
        }

        [Fact]
        public void AnApprovedPlanWaitingForItsSendDateIsPausedAndContinued()
        {
            // Seeds one approved plan, in state 待发送, whose send date is a week ahead, so it waits
            // and can be paused.
            using var phone = PhoneWith(100, seed => seed["SendPlan"] = new JsonArray(new JsonObject
            {
                ["planId"] = Guid.NewGuid().ToString(), ["userId"] = UserId.ToString(), ["companyId"] = "30000000-0000-0000-0000-000000000002",
                ["messageText"] = Text, ["createDate"] = DateTimeOffset.Now.ToString("o"), ["sendDate"] = DateTimeOffset.Now.AddDays(7).ToString("o"),
                ["sendState"] = 1, ["sendStateText"] = "待发送", ["planCount"] = 1, ["completeCount"] = 0,
            }));
            SignIn(phone);
            string screen = OpenPlans(phone);
            Assert.Contains("label 暂停", screen);
            Assert.Contains("label 作废", screen);
            Assert.DoesNotContain("label 继续", screen);
            // A plan that has been approved offers 暂停 and 作废 but no longer offers 删除.
            Assert.DoesNotContain("label 删除", screen);
            Assert.Contains("-- alert: 是否暂停当前计划？", Hold(phone, "label 暂停"));
            screen = phone.Answer("accept");
            Assert.Contains("label 已暂停", screen);
            Assert.Contains("label 继续", screen);
            // While the plan is paused, 继续 takes the place of both 暂停 and 作废.
            Assert.DoesNotContain("label 作废", screen);
            Assert.Contains("-- alert: 是否继续运行当前计划？", Hold(phone, "label 继续"));
            screen = phone.Answer("accept");
            Assert.Contains("label 待发送", screen);
            Assert.Contains("label 暂停", screen);
            // Continuing returns the plan to 待发送 without sending anything before its send date.
            Assert.Equal(0, Ads(phone));
        }

        [Fact]
        public void APlanPausedForCreditsContinuesAndChargesEachRecipientOnce()
        {
            using var phone = PhoneWith(1);
            SignIn(phone);
            SendFromFirstCompany(phone);
            phone.Answer("cancel");
            // The first cancel dismisses the success alert, and the second declines the recharge
            // offer, leaving the plan waiting with one credit.
            phone.Answer("cancel");
            SwitchTo(phone, Phone.Staff, Phone.StaffPassword);
            OpenAudit(phone);
            phone.Tap("button 审核通过");
            // Approval sends one ad, spends the only credit, then pauses the plan with 余额不足，已暂停.
            string screen = phone.Answer("accept");
            Assert.Contains("label 余额不足，已暂停", screen);
            Assert.Equal(1, Ads(phone));
            Assert.Equal(0, phone.Store.Balance(UserId));
            phone.Run("back");
            phone.Run("back");
            phone.Tap("button 用户管理");
            // From 用户管理, Hold on 送云豆 gives credits to the first listed user. The answered prompt
            // gives 5.
            Hold(phone, "label 送云豆");
            // The ordinary user now has 5 credits.
            phone.Answer("5");
            SwitchTo(phone, Phone.User, Phone.UserPassword);

            screen = OpenPlans(phone);
            Assert.Contains("label 继续", screen);
            Assert.DoesNotContain("label 暂停", screen);
            Assert.DoesNotContain("label 删除", screen);
            // Continuing sends only the contact not yet reached.
            Hold(phone, "label 继续");
            screen = phone.Answer("accept");
            Assert.Contains("label 发送完成", screen);
            // Each contact appears exactly once in the outbox: the first send was not repeated.
            Assert.Equal(new[] { "13700000001", "13700000002" }, phone.Store.Outbox.Where(s => s.Kind == "广告").Select(s => s.Mobile).OrderBy(m => m));
            // 5 credits given, minus 1 for the second ad, leaves 4.
            Assert.Equal(4, phone.Store.Balance(UserId));
        }
    }
}
