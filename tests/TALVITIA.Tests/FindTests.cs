/*
 * Drives the company-finding tab: browsing and searching the company list, following, the
 * search-preference popup, and a company's detail with its paid number reveal, SMS ad and
 * complaint. OnList signs in and closes the launch splash so each test starts on the list. Search
 * and OpenDetail type into the search box and open the first result. CheckLabel and CheckedCities
 * toggle and count the popup's check boxes by where they sit next to labels. Credits are read
 * straight from phone.Store, so balance checks compare what the server side keeps, not what a
 * screen shows.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TALVITIA.Tests
{
    /// <summary>[find]: the company list, following, search preferences, company detail.</summary>
    public class FindTests
    {
        /// <summary>
        /// The id whose balance the credit tests read. They expect it to be the default user's
        /// account, starting at 100.
        /// </summary>
        static readonly Guid UserId = Guid.Parse("20000000-0000-0000-0000-000000000002");

        /// <summary>Signed in on the company list, the launch splash closed.</summary>
        static Phone OnList(string mobile = Phone.User, string password = Phone.UserPassword)
        {
            var phone = new Phone();
            // Sign-in has to end on the launch splash; the assert fails early if it did not.
            Assert.Contains("button 关闭", phone.SignIn(mobile, password));
            phone.Tap("button 关闭");
            return phone;
        }

        static string Search(Phone phone, string key) => phone.Type("search", key);

        static string OpenDetail(Phone phone, string key)
        {
            Search(phone, key);
            // The search is done first, so the first tap area on the list belongs to the matching
            // company.
            return phone.Tap("tap area");
        }

        /// <summary>Checks or unchecks the check box in front of the label.</summary>
        static string CheckLabel(Phone phone, string label) => phone.Run("check " + (phone.Find("label " + label) - 1));

        /// <summary>
        /// Regex.Escape makes text such as "[x]" match literally. Matches do not overlap.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        /// <summary>The checked cities in the preferences popup.</summary>
        static int CheckedCities(string screen)
        {
            // Only the slice between the city question and the type question is counted, so type
            // check boxes are left out. If either heading is missing, IndexOf gives -1 and
            // Substring throws, so this needs the popup open.
            int from = screen.IndexOf("您想在哪些城市找客户"), to = screen.IndexOf("您想找什么类型的公司");
            return Count(screen.Substring(from, to - from), "check box [x]");
        }

        [Fact]
        public void BrowseLoadsMoreRefreshesAndSearchesByKey()
        {
            using var phone = OnList();
            Assert.Contains("list, 20 items", phone.Screen.Render());
            // "more" adds the last 2 companies. A second "more" gets the phone's message that the
            // list loads no more.
            Assert.Contains("list, 22 items", phone.Run("more " + phone.Find("list,")));
            Assert.Contains("that list loads no more", phone.Run("more " + phone.Find("list,")));
            Assert.Contains("list, 20 items", phone.Run("refresh " + phone.Find("refresh")));

            string screen = Search(phone, "华创");
            Assert.Contains("list, 1 items", screen);
            Assert.Contains("深圳市华创电子有限公司", screen);
            // Each search key is kept as a history button, even when it finds nothing.
            Assert.Contains("button 华创", screen);
            screen = Search(phone, "没有这家公司");
            Assert.Contains("无查询结果", screen);
            Assert.Contains("button 没有这家公司", screen);
            // Tapping a history button puts its key back into the box and searches again.
            screen = phone.Tap("button 华创");
            Assert.Contains("search 华创", screen);
            Assert.Contains("深圳市华创电子有限公司", screen);
            Assert.DoesNotContain("无查询结果", screen);
            // Clearing the box reloads the companies once.
            Assert.Contains("list, 2 items", Search(phone, "科技"));
            screen = Search(phone, "");
            Assert.Contains("list, 20 items", screen);
            // The full list after the cleared search holds the earlier match only once.
            Assert.Equal(1, Count(screen, "深圳市华创电子有限公司"));
        }

        [Fact]
        public void ServerErrorsLeaveTheListTheDetailAndThePreferencesUsable()
        {
            using var phone = OnList();
            // A failed reload ends the wait, and the next pull loads.
            phone.Break("GetResourcesByWhere");
            phone.Run("refresh " + phone.Find("refresh"));
            // No activity indicator is left after the errors are closed, so the failed reload
            // ended its wait.
            Assert.DoesNotContain("activity indicator", phone.CloseErrors());
            phone.Break(null);
            Assert.Contains("list, 20 items", phone.Run("refresh " + phone.Find("refresh")));

            // The balance can't be read: a card's call and SMS show the error.
            phone.Break("GET /api/Account");
            string screen = phone.Tap("button 打电话");
            Assert.Contains("-- alert: 海帆通:", screen);
            // The failed balance read shows as an alert in the app, not as an app error.
            Assert.DoesNotContain("app error", screen);
            phone.CloseErrors();
            Assert.Contains("-- alert: 海帆通:", phone.Tap("button 发短信"));
            phone.CloseErrors();
            phone.Break(null);

            // The saved types don't load, then the preferences don't save: the popup stays.
            phone.Break("GET /api/UserTag");
            Assert.DoesNotContain("app error", phone.Tap("button 筛选"));
            // The preferences popup still opens when the saved types fail to load.
            Assert.Contains("-- popup --", phone.CloseErrors());
            phone.Break(null);
            // The popup is reopened with the type request working, so the failure below comes from
            // the save alone.
            phone.Tap("button 取消");
            phone.Tap("button 筛选");
            phone.Break("POST /api/UserCity");
            phone.Tap("button 确认");
            screen = phone.CloseErrors();
            Assert.Contains("-- popup --", screen);
            // A failed save keeps the popup open with an error label, so the choices can be
            // submitted again.
            Assert.Contains("label 保存出错！", screen);
        }

        [Fact]
        public void SplashShowsOnEachStartUntilClosed()
        {
            using var phone = new Phone();
            Assert.Contains("button 关闭", phone.SignIn());
            // Restart keeps the user signed in. The splash comes back until it has been closed
            // once.
            phone.Restart();
            Assert.Contains("button 关闭", phone.Screen.Render());
            phone.Tap("button 关闭");
            phone.Restart();
            string screen = phone.Screen.Render();
            Assert.Contains("list, 20 items", screen);
            Assert.DoesNotContain("button 关闭", screen);
        }

        [Fact]
        public void FiveFollowsFromTheListOfferAnAdToThem()
        {
            using var phone = OnList();
            string screen = "";
            for (int i = 0; i < 4; i++)
            {
                // Each tap turns a row's +关注 into 已关注, so the next tap follows the next company.
                // Four follows bring no alert.
                screen = phone.Tap("button +关注");
            }
            Assert.DoesNotContain("-- alert", screen);
            // The fifth follow offers to send them an ad; accepting opens the send plan for all
            // five companies.
            Assert.Contains("已经关注了5个潜在客户，是否给他们发广告？", phone.Tap("button +关注"));
            screen = phone.Answer("accept");
            Assert.Contains("== 发广告短信 ==", screen);
            Assert.Contains("将发给下列5家企业", screen);
        }

        [Fact]
        public void UnfollowFromTheListAfterConfirmation()
        {
            using var phone = OnList();
            Assert.Contains("button 已关注", phone.Tap("button +关注"));
            Assert.Contains("是否取消关注？", phone.Tap("button 已关注"));
            Assert.DoesNotContain("button 已关注", phone.Answer("accept"));
            // The unfollow holds after a refresh, so it reached the server.
            Assert.DoesNotContain("button 已关注", phone.Run("refresh " + phone.Find("refresh")));
        }

        [Fact]
        public void SelectAllFollowsEveryShownCompanyAfterConfirmation()
        {
            using var phone = OnList();
            Assert.Contains("是否将当前展示的20家企业全部加关注？", phone.Tap("button 全选"));
            string screen = phone.Answer("accept");
            // All 20 shown rows end up followed, and no row still offers +关注.
            Assert.Equal(20, Count(screen, "button 已关注"));
            Assert.DoesNotContain("button +关注", screen);
        }

        [Fact]
        public void FollowAndUnfollowFromTheDetail()
        {
            using var phone = OnList();
            OpenDetail(phone, "华创");
            Assert.Contains("button 已关注", phone.Tap("button +关注"));
            // After a restart, the detail must show the saved follow state, not one held on the
            // screen.
            phone.Restart();
            Assert.Contains("button 已关注", OpenDetail(phone, "华创"));
            Assert.Contains("是否取消关注？", phone.Tap("button 已关注"));
            Assert.Contains("button +关注", phone.Answer("accept"));
            phone.Restart();
            Assert.Contains("button +关注", OpenDetail(phone, "华创"));
        }

        [Fact]
        public void PreferencesSaveAndTheListReloadsByThem()
        {
            using var phone = OnList();
            phone.Tap("button 筛选");
            phone.Pick("picker 请选择省份", "浙江省");
            // 全部 takes every city of the province with it, both ways.
            int first = CheckedCities(CheckLabel(phone, "全部")), second = CheckedCities(CheckLabel(phone, "全部"));
            // CheckLabel toggles, and the starting state of 全部 is not fixed, so either order is
            // accepted. The province's 3 cities must all flip together.
            Assert.Equal(new[] { 0, 3 }, new[] { first, second }.OrderBy(n => n));
            // If the second toggle cleared every city, one more toggle checks them all again
            // before saving.
            if (second == 0)
            {
                CheckLabel(phone, "全部");
            }
            CheckLabel(phone, "食品饮料");
            string screen = phone.Tap("button 确认");
            Assert.DoesNotContain("-- popup --", screen);
            Assert.Contains("list, 1 items", screen);
            Assert.Contains("宁波海天食品有限公司", screen);
            phone.Restart();
            // The saved preferences still filter the list after a restart.
            Assert.Contains("宁波海天食品有限公司", phone.Screen.Render());
        }

        [Theory]
        [InlineData("请选择城市", "全部")]
        [InlineData("请选择公司类型", "电子电器", "机械设备", "商贸物流")]
        public void SavingPreferencesNeedsACityAndAType(string message, params string[] uncheck)
        {
            using var phone = OnList();
            phone.Tap("button 筛选");
            // The first case unchecks 全部, leaving no city. The second unchecks three types, which
            // the test expects to be all that were checked.
            foreach (var label in uncheck)
            {
                CheckLabel(phone, label);
            }
            string screen = phone.Tap("button 确认");
            Assert.Contains("label " + message, screen);
            Assert.Contains("-- popup --", screen);
            phone.Tap("button 取消");
            // A refused save leaves the list unfiltered: the refresh still loads 20 companies.
            Assert.Contains("list, 20 items", phone.Run("refresh " + phone.Find("refresh")));
        }

        [Fact]
        public void DetailShowsMaskedContactsAndRevealsANumberFor5Credits()
        {
            using var phone = OnList();
            string screen = OpenDetail(phone, "华创");
            foreach (var text in new[] { "== 企业详情 ==", "深圳市华创电子有限公司", "线路板", "电子元件", "负责人1人", "采购1人", "陈**", "137****0001", "广东省", "深圳市" })
            {
                Assert.Contains(text, screen);
            }
            Assert.DoesNotContain("13700000001", screen);
            Assert.Contains("获得电话将消耗5个云豆", phone.Tap("button 打电话"));
            Assert.Contains("已获得电话", phone.Answer("accept"));
            // Closing the reveal alert with cancel moves to the customer detail, which shows the
            // number in full.
            screen = phone.Answer("cancel");
            Assert.Contains("== 客户详情 ==", screen);
            Assert.Contains("13700000001", screen);
            // The reveal costs 5 credits: 100 − 5 = 95.
            Assert.Equal(95, phone.Store.Balance(UserId));
        }

        [Fact]
        public void DecliningTheRevealTakesNoCredits()
        {
            using var phone = OnList();
            OpenDetail(phone, "华创");
            phone.Tap("button 打电话");
            string screen = phone.Answer("cancel");
            Assert.Contains("== 企业详情 ==", screen);
            Assert.Contains("137****0001", screen);
            // A declined reveal leaves the number masked and the balance untouched.
            Assert.Equal(100, phone.Store.Balance(UserId));
        }

        [Theory]
        [InlineData("button 打电话", "账户余额不足5个云豆")]
        [InlineData("button 发短信", "账户余额不足1个云豆")]
        public void TooFewCreditsOfferTheRechargePage(string button, string message)
        {
            // The staff account holds too few credits for either action.
            using var phone = OnList(Phone.Staff, Phone.StaffPassword);
            OpenDetail(phone, "华创");
            Assert.Contains(message, phone.Tap(button));
            // Accepting the shortfall alert opens the account page.
            Assert.Contains("== 我的账户 ==", phone.Answer("accept"));
        }

        [Fact]
        public void SmsAdFromTheDetailLeadsToTheSendPlanWithThatCompany()
        {
            using var phone = OnList();
            OpenDetail(phone, "华创");
            Assert.Contains("每条短信将消耗1个云豆", phone.Tap("button 发短信"));
            string screen = phone.Answer("accept");
            Assert.Contains("== 发广告短信 ==", screen);
            Assert.Contains("将发给下列1家企业", screen);
            Assert.Contains("深圳市华创电子有限公司", screen);
        }

        [Fact]
        public void ComplaintNeedsAReasonAndTwoConfirmationsThenHidesTheListing()
        {
            using var phone = OnList();
            OpenDetail(phone, "华创");
            phone.Tap("button 投诉");
            // An empty reason is refused with an alert, closed with cancel.
            Assert.Contains("请输入投诉原因！", phone.Tap("button 确认"));
            phone.Answer("cancel");
            phone.Type("editor", "号码是空号");
            Assert.Contains("确认投诉并删除此关注？", phone.Tap("button 确认"));
            Assert.Contains("此操作不可恢复", phone.Answer("accept"));
            // Accepting both confirmations closes the popup and returns to the company list.
            string screen = phone.Answer("accept");
            Assert.Contains("== 找客户 ==", screen);
            Assert.DoesNotContain("-- popup --", screen);
            // The listing is hidden from the user, so a refresh under the same search key finds
            // nothing.
            Assert.Contains("无查询结果", phone.Run("refresh " + phone.Find("refresh")));
        }
    }
}
