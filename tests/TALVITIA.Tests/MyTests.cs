// The My area (MA05): menu, profile and company, balance and packages, payment, orders, bills,
// feedback and about, driven on the stand-in device against the in-process server.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Media;
using SkiaSharp;
using Xunit;

namespace TALVITIA.Tests
{
    /// <summary>
    /// Each test opens a fresh Phone, signed in as the seed's ordinary user on the 我的 tab.
    /// </summary>
    public class MyTests
    {
        /// <summary>
        /// Store keys of that user and of its company, read back after saves.
        /// </summary>
        const string UserId = "20000000-0000-0000-0000-000000000002";
        const string CompanyId = "30000000-0000-0000-0000-000000000002";

        /// <summary>The seed user signed in, on the 我的 tab.</summary>
        static Phone OnMyTab()
        {
            var phone = new Phone();
            // With no arguments SignIn uses Phone.User and its password.
            phone.SignIn();
            phone.CloseSplash();
            phone.Run("tab 4");
            return phone;
        }

        [Fact]
        public void MenuOpensAPagePerGrantedFunction()
        {
            using var phone = OnMyTab();
            string menu = phone.Screen.Render();
            Assert.Contains("label 王经理", menu);
            int first = phone.Find("button 个人信息");
            string[] buttons = { "个人信息", "我的账户", "意见反馈", "关于我们", "注销账号", "退出登录" };
            for (int i = 0; i < buttons.Length; i++)
            {
                // Consecutive control numbers from 个人信息 prove the six buttons appear in this order
                // with nothing between them.
                Assert.Equal(first + i, phone.Find("button " + buttons[i]));
            }
            // This user's menu has no 我的账单 entry.
            Assert.DoesNotContain("我的账单", menu);
            foreach (string page in new[] { "个人信息", "我的账户", "意见反馈", "关于我们", "注销账号" })
            {
                // Each page's first line is its title, and back must return to the menu.
                Assert.StartsWith($"== {page} ==", phone.Tap("button " + page));
                Assert.StartsWith("== 我的 ==", phone.Run("back"));
            }
        }

        [Fact]
        public void ProfileEditSavesToTheServerAndTheMenuShowsTheNewName()
        {
            using var phone = OnMyTab();
            phone.Tap("button 个人信息");
            phone.Tap("toolbar 修改");
            // The entry is found by its current text, the saved name.
            phone.Type("entry 王经理", "王总");
            // Picking a province refills the city picker: 浙江省 offers 全部, 杭州市 and 宁波市, and picking
            // 杭州市 then offers its two districts.
            Assert.Contains("请选择城市*: (none) [全部 | 杭州市 | 宁波市]", phone.Pick("picker 请选择省份", "浙江省"));
            Assert.Contains("请选择区县: (none) [西湖区 | 滨江区]", phone.Pick("picker 请选择城市", "杭州市"));
            phone.Pick("picker 请选择区县", "西湖区");
            phone.Type("entry 八卦一路22号", "文三路1号");
            // Fails the company PUT so the first submit gets an error. CloseErrors clears the
            // shared handler's alerts, leaving the page's 保存失败 alert.
            phone.Break("PUT /api/Company/");
            phone.Tap("button 提交");
            Assert.Contains("-- alert: 保存失败！", phone.CloseErrors());
            phone.Answer("accept");
            // Ends the break so that the second submit reaches the server.
            phone.Break(null);
            Assert.Contains("-- alert: 保存成功！", phone.Tap("button 提交"));
            phone.Answer("accept");

            var user = phone.Store.Get("User", UserId);
            var company = phone.Store.Get("Company", CompanyId);
            Assert.Equal("王总", (string)user["userName"]);
            // Compares all four saved address fields in one tuple.
            Assert.Equal(("浙江省", "杭州市", "西湖区", "文三路1号"),
                ((string)company["province"], (string)company["city"], (string)company["district"], (string)company["companyAddress"]));
            // Back on the menu the header shows the new name.
            Assert.Contains("label 王总", phone.Run("back"));
        }

        [Fact]
        public void ProfileIsLockedUntilEditAndSavesOnlyWithAName()
        {
            using var phone = OnMyTab();
            string locked = phone.Tap("button 个人信息");
            // Before 修改 the entries are locked, and the host refuses to type into them.
            Assert.Contains("nothing to type into there", phone.Type("entry 王经理", "王总"));
            Assert.Contains("picker 请选择省份*: 广东省 [广东省 | 浙江省 | 上海市] (disabled)", locked);
            Assert.DoesNotContain("button 提交", locked);

            phone.Tap("toolbar 修改");
            // An empty name disables 提交.
            Assert.Contains("button 提交 (disabled)", phone.Type("entry 王经理", ""));
            // With its text cleared, the entry is found by its placeholder instead.
            Assert.DoesNotContain("button 提交 (disabled)", phone.Type("entry (请输入您的用户名*)", "王总"));
            string again = phone.Tap("button 取消");
            // 取消 locks the form again and hides 提交. The store still holds the old name.
            Assert.Contains("(disabled)", again);
            Assert.DoesNotContain("button 提交", again);
            Assert.Equal("王经理", (string)phone.Store.Get("User", UserId)["userName"]);
        }

        /// <summary>From the account page through 立即购买 and 立即支付 to the stand-in's pay page and back to the wait; returns the order id.</summary>
        static string Pay(Phone phone, string package, string amount)
        {
            int card = phone.Find("label " + package);
            // The control four numbers after the package label is taken as that card's 立即购买
            // button.
            string payment = phone.Run("tap " + (card + 4));
            Assert.StartsWith("== 支付 ==", payment);
            Assert.Contains("label " + amount, payment);
            string wechat = phone.Tap("button 立即支付");
            Assert.StartsWith("== 微信支付 ==", wechat);
            // The pay page URL on the loopback server ends with the order id, which group 1
            // captures.
            Match url = Regex.Match(wechat, @"web http://127\.0\.0\.1:\d+/pay/(\S+)");
            Assert.True(url.Success, wechat);
            // Waits up to 15 seconds for the app to show its payment wait.
            Assert.True(phone.Screen.WaitFor("等待支付结果", 15000), phone.Screen.Render());
            return url.Groups[1].Value;
        }

        [Fact]
        public void BuyingAPackageLeavesAnUnpaidOrderThatCanBeDeleted()
        {
            using var phone = OnMyTab();
            string account = phone.Tap("button 我的账户");
            // The trailing newline makes this match a balance of exactly 100, not 1000.
            Assert.Contains("label 100\n", account);
            Assert.Contains("label 500云豆", account);
            string orderId = Pay(phone, "500云豆", "￥45");
            // Nobody paid, so the order stays 待支付.
            Assert.Equal("待支付", (string)phone.Store.Get("ServiceOrder", orderId)["payState"]);
            // Without a payment the wait still ends on the account page, and the balance stays
            // 100.
            Assert.True(phone.Screen.WaitFor("我的云豆", 15000), phone.Screen.Render());
            Assert.Contains("label 100\n", phone.Screen.Render());

            string orders = phone.Tap("button 订单查询");
            Assert.Contains("label 500云豆", orders);
            Assert.Contains("label 待支付", orders);
            // An unpaid order offers a swipe delete. Accepting it empties the list and removes the
            // order from the store.
            phone.Tap("swipe");
            Assert.Contains("label 无查询结果", phone.Answer("accept"));
            Assert.Null(phone.Store.Get("ServiceOrder", orderId));
        }

        [Fact]
        public void APaidOrderEndsTheWaitAndCountsInTheMonthsBill()
        {
            using var phone = OnMyTab();
            phone.Tap("button 我的账户");
            string orderId = Pay(phone, "100云豆", "￥10");
            // Marks the order paid directly in the store, the way a completed payment would.
            Assert.True(phone.Store.MarkOrderPaid(orderId));
            // A shorter wait than for the unpaid case: a paid order must end the wait quickly.
            Assert.True(phone.Screen.WaitFor("我的云豆", 4000), "the wait went on after the order was paid:\n" + phone.Screen.Render());
            // The purchase adds 100 to the balance of 100, giving 200.
            Assert.Contains("label 200\n", phone.Screen.Render());

            string orders = phone.Tap("button 订单查询");
            Assert.Contains("label 支付成功", orders);
            // A paid order has no swipe, so it cannot be deleted.
            Assert.DoesNotContain("swipe", orders);
            phone.Run("back");
            string bills = phone.Tap("button 账单查询");
            Assert.Contains("label 本月收入100云豆，支出0云豆", bills);
            Assert.Contains("购买100云豆，订单" + orderId, bills);
        }

        [Fact]
        public void BillsShowTheChosenMonthWithItsTotal()
        {
            using var phone = OnMyTab();
            phone.Tap("button 我的账户");
            string now = phone.Tap("button 账单查询");
            // The bill picker starts on the current month, formatted 年 then 月. That month has no
            // entries, so both totals are 0.
            Assert.Contains($"选择账期: {DateTime.Now:yyyy年MM月}", now);
            Assert.Contains("label 本月收入0云豆，支出0云豆", now);
            Assert.Contains("label 无查询结果", now);
            // The earlier month picked here holds one seeded purchase of 100, which its total and
            // single row reflect.
            string february = phone.Pick("picker 选择账期", "2024年02月");
            Assert.Contains("label 本月收入100云豆，支出0云豆", february);
            Assert.Contains("list, 1 items", february);
            Assert.Contains("label 购买100云豆", february);
        }

        [Fact]
        public void FeedbackWithAPhotoCanBeFollowedUpAndDeleted()
        {
            string photo = Path.Combine(Path.GetTempPath(), "talvitia-photo-" + Guid.NewGuid() + ".png");
            // Draws a 40×30 PNG with SkiaSharp into a unique temp file.
            using (var bitmap = new SKBitmap(40, 30))
            {
                bitmap.Erase(SKColors.OrangeRed);
                using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(photo, data.ToArray());
            }
            // StandInMedia.ChooseFile hands this file to the app's album choice. The finally block
            // resets the hook and deletes the file.
            StandInMedia.ChooseFile = () => Task.FromResult(photo);
            try
            {
                using var phone = OnMyTab();
                phone.Tap("button 意见反馈");
                phone.Tap("toolbar 反馈");
                // Tapping the image button offers 从相册选择 as a choice.
                Assert.Contains("[从相册选择]", phone.Tap("image button"));
                Assert.Contains("image (StreamImageSource)", phone.Answer("从相册选择"));
                phone.Type("editor", "搜索太慢了");
                string list = phone.Tap("button 提交");
                Assert.StartsWith("== 意见反馈 ==", list);
                Assert.Contains("list, 1 items", list);

                string detail = phone.Tap("tap area");
                Assert.Contains("搜索太慢了", detail);
                Assert.Contains("image (StreamImageSource)", detail);
                Assert.Contains("-- prompt: 补充：", phone.Tap("button 补充"));
                // A 补充 reply is appended after the first text, each shown under a 我: line.
                Assert.Contains("我:\n搜索太慢了\n我:\n还有筛选", phone.Answer("还有筛选"));
                phone.Tap("toolbar 删除");
                Assert.Contains("label 无查询结果", phone.Answer("accept"));
            }
            finally
            {
                StandInMedia.ChooseFile = null;
                File.Delete(photo);
            }
        }

        [Fact]
        public void FeedbackListDeletesAndOffersCallAndMail()
        {
            using var phone = OnMyTab();
            phone.Tap("button 意见反馈");
            // The 电话 toolbar item asks the device to dial, and 邮件 raises an alert naming the mail
            // target.
            Assert.Contains("device: dial 13900000000", phone.Tap("toolbar 电话"));
            Assert.Contains("-- alert: 邮件发送至", phone.Tap("toolbar 邮件"));
            phone.Answer("accept");
            phone.Tap("toolbar 反馈");
            phone.Type("editor", "想要导出功能");
            // A feedback the server refuses stays on the form for another try.
            phone.Break("POST /api/Feedback");
            phone.Tap("button 提交");
            Assert.Contains("-- alert: 保存失败！", phone.CloseErrors());
            // After the failure the form keeps the typed text for another try.
            Assert.Contains("editor 想要导出功能", phone.Answer("accept"));
            phone.Break(null);
            Assert.Contains("想要导出功能", phone.Tap("button 提交"));
            // Deleting the saved feedback from its swipe leaves the list empty.
            phone.Tap("swipe");
            Assert.Contains("label 无查询结果", phone.Answer("accept"));
        }

        [Fact]
        public void AboutShowsTheVersionAndTheServersAppInfo()
        {
            using var phone = OnMyTab();
            string about = phone.Tap("button 关于我们");
            // The page shows the app's own version label, V3.0.0, followed by the app description
            // and company name returned by the server.
            Assert.Contains("label V3.0.0", about);
            Assert.Contains("label TALVITIA 帮助中小企业寻找客户", about);
            Assert.Contains("label 海帆通科技有限公司", about);
        }
    }
}
