/*
 * Covers app start and account flows: the forced-update alert, the consent popup, resuming a
 * session from a saved token, sign-in by password and by SMS code, registration, sign-out and
 * account deletion. Most steps drive the Phone by screen text. ForgetSession and CallWith reach
 * the in-process server directly over HTTP with a Basic header. That header carries either a JSON
 * command or the token, and is used to end a session behind the app's back or to test whether an
 * old token still works. Phone.Break makes a named server call reply as given, and Break(null) is
 * called to restore normal replies.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using TALVITIA.Core;
using Xunit;

namespace TALVITIA.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A number absent from the seed, which drives the not-registered and registration paths.
        /// </summary>
        const string NewMobile = "13700000009";

        /// <summary>Welcome page → 登录 → phone number, agreed, 下一步.</summary>
        static string EnterMobile(Phone phone, string mobile)
        {
            phone.Tap("button 登录");
            phone.Type("entry (请输入手机号)", mobile);
            phone.Check("check box");
            // Returns the screen after 下一步, so a caller can check the number's validation message.
            return phone.Tap("button 下一步");
        }

        /// <summary>Signs in and closes the opening-screen popup.</summary>
        static void SignIn(Phone phone)
        {
            // The parameterless overload signs in the default user.
            phone.SignIn();
            phone.CloseSplash();
        }

        /// <summary>The server drops the session, as if it had signed out elsewhere or restarted.</summary>
        static void ForgetSession(string token)
        {
            using var http = new HttpClient();
            // The command text is the JSON sent as the Basic credential. The token is pasted in
            // without escaping, so it must contain no quotes.
            string info = "{\"command\":\"LogOut\",\"token\":\"" + token + "\"}";
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(info)));
            // EnsureSuccessStatusCode throws on a non-2xx reply, so a failed logout stops the test
            // here instead of at a later assertion.
            http.GetAsync(string.Format(Constants.ApiUrl, "Login")).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        /// <summary>The server's reply to a code it could not send.</summary>
        static string NotSent(string mobile) => "{\"mobile\":\"" + mobile + "\",\"commandResult\":-1,\"commandResultMessage\":\"短信发送失败\"}";

        [Fact]
        public void NewerForcedVersionOpensTheStore()
        {
            // Starts the app with a forced version higher than its own, which raises the upgrade
            // alert before anything else.
            using var phone = new Phone("--forced-version", "V3.1.0");
            Assert.Contains("alert: 有新版本需要升级", phone.Screen.Render());
            string screen = phone.Answer("accept");
            Assert.Contains("device: open https://a.app.qq.com/", screen);
            // Opening the store leaves the app running, and the consent popup follows.
            Assert.Contains("button 同意", screen);
        }

        [Fact]
        public void ConsentIsAskedUntilAgreedAndDeclineClosesTheApp()
        {
            using var phone = new Phone();
            // Without a forced version no upgrade alert is raised.
            Assert.DoesNotContain("有新版本需要升级", phone.Screen.Render());
            Assert.Contains("web https://www.docs-host.example/sa.html", phone.Tap("button 《服务协议》"));
            phone.Run("back");
            Assert.Contains("web https://www.docs-host.example/pp.html", phone.Tap("button 《隐私政策》"));
            phone.Run("back");
            // Declining consent closes the app.
            Assert.Contains("the app has closed", phone.Tap("button 暂不使用"));

            // Since consent was never given, the popup is shown again after a restart.
            phone.Restart();
            string screen = phone.Tap("button 同意");
            Assert.Contains("button 免费注册", screen);
            // Agreeing removes the popup and shows the welcome page.
            Assert.DoesNotContain("popup", screen);

            phone.Restart();
            screen = phone.Screen.Render();
            Assert.Contains("button 免费注册", screen);
            // Consent is remembered across restarts.
            Assert.DoesNotContain("同意", screen);
        }

        [Fact]
        public void NextStartSignsInFromTheSavedTokenUnlessTheServerForgotIt()
        {
            using var phone = new Phone();
            // No CloseSplash is needed here, because the test only checks the tab bar after
            // restarts.
            phone.SignIn();

            phone.Restart();
            // The saved token signs in without any input.
            Assert.Contains("tabs: [1] 找客户", phone.Screen.Render());

            // Once the server forgets the token, the restart falls back to the welcome page.
            ForgetSession(Constants.CurrentLoginInfo.Token);
            phone.Restart();
            string screen = phone.Screen.Render();
            Assert.Contains("button 登录", screen);
            Assert.DoesNotContain("tabs:", screen);
        }

        [Theory]
        [InlineData(Phone.User, Phone.UserPassword, "tabs: [1] 找客户 *  [2] 工作台  [3] 管理客户  [4] 我的\n")]
        [InlineData(Phone.Staff, Phone.StaffPassword, "tabs: [1] 找客户 *  [2] 工作台  [3] 管理客户  [4] 我的  [5] 运营后台\n")]
        public void SignInWithPasswordShowsTheGrantedTabs(string mobile, string password, string tabs)
        {
            using var phone = new Phone();
            // Titles come from the server (管理客户, not the shell's 客户); only staff is granted 运营后台,
            // told apart by the session header's token alone (RoleFuncAuth).
            string screen = phone.SignIn(mobile, password);
            // The trailing newline means no further tab may follow the listed ones.
            Assert.Contains(tabs, screen);
            Assert.DoesNotContain("app error", screen);
        }

        [Fact]
        public void SignInWithSmsCodeSetsThePasswordAndShowsTheTabs()
        {
            using var phone = new Phone();
            phone.Tap("button 同意");
            EnterMobile(phone, Phone.User);
            // A code that isn't sent can be asked for again at once.
            phone.Break("SendVerifCode", 200, NotSent(Phone.User));
            Assert.Contains("label 短信发送失败", phone.Tap("button 验证码登录"));
            phone.Break(null);
            // After the failed send, a resend works at once and starts the 60-second countdown.
            Assert.Contains("60秒后重新发送", phone.Tap("button 重新发送验证码"));
            phone.Type("entry (请输入验证码)", "0000");
            // A wrong code keeps the user on the code step with an error message.
            Assert.Contains("验证码不正确，请重新录入！", phone.Tap("button 下一步"));
            // LastCode reads the code the server issued for this number.
            phone.Type("entry", phone.Store.LastCode(Phone.User));
            phone.Tap("button 下一步");
            phone.Type("entry (请设置密码6-20字符)", "654321");
            Assert.Contains("tabs: [1] 找客户", phone.Tap("button 确认并登录"));

            // The password set during code sign-in is the one stored for the user.
            Assert.Equal("654321", phone.Store.Get("User", Constants.CurrentLoginInfo.UserID.ToString())?["password"]?.ToString());
        }

        [Fact]
        public void SignInErrorsGiveTheAppsMessages()
        {
            using var phone = new Phone();
            phone.Tap("button 同意");
            // A ten-digit number fails validation before any server call.
            Assert.Contains("请输入正确的手机号！", EnterMobile(phone, "1380000000"));

            phone.Type("entry", Phone.User);
            phone.Tap("button 下一步");
            phone.Type("entry (请输入密码)", "1234567");
            // A registered number with the wrong password is refused.
            Assert.Contains("手机号或密码错误", phone.Tap("button 登录"));

            phone.Run("back");
            phone.Type("entry", NewMobile);
            // An unknown number is offered registration.
            Assert.Contains("alert: 输入的手机号不存在，是否立即注册", phone.Tap("button 下一步"));
            string screen = phone.Answer("accept");
            Assert.Contains("免费注册（1/5）", screen);
            // Accepting opens registration step 1 of 5 with the number already filled in.
            Assert.Contains("entry " + NewMobile, screen);
        }

        [Fact]
        public void RegisterInFiveStepsCreditsAndSignsIn()
        {
            using var phone = new Phone();
            phone.Tap("button 同意");
            phone.Tap("button 免费注册");
            phone.Type("entry (请输入手机号)", NewMobile);
            phone.Check("check box");
            // The first 下一步 tries to send the code; the broken reply makes it fail.
            phone.Break("SendVerifCode", 200, NotSent(NewMobile));
            Assert.Contains("label 短信发送失败", phone.Tap("button 下一步"));
            phone.Break(null);
            Assert.Contains("60秒后重新发送", phone.Tap("button 重新发送验证码"));
            phone.Type("entry (请输入验证码)", phone.Store.LastCode(NewMobile));
            phone.Tap("button 下一步");
            // The entry names are prefixes, and the placeholders continue past what is written
            // here.
            phone.Type("entry (请输入用户名", "测试用户");
            phone.Type("entry (请输入公司名", "测试公司");
            phone.Type("entry (请设置密码", "abcdef");
            phone.Tap("button 下一步");
            phone.Pick("picker 请选择省份", "省份：广东省");
            phone.Tap("button 下一步");
            Assert.Contains("免费注册（5/5）", phone.Screen.Render());
            // Taps the control numbered two before the 电子电器 label, which selects that industry.
            phone.Run("tap " + (phone.Find("label 电子电器") - 2));
            // Registration grants 50 credits, as the later balance check shows.
            Assert.Contains("alert: 注册成功！: 送您50云豆", phone.Tap("button 完成"));
            Assert.Contains("tabs: [1] 找客户", phone.Answer("cancel"));

            Guid id = Constants.CurrentLoginInfo.UserID;
            Assert.Equal("测试用户", phone.Store.Get("User", id.ToString())?["userName"]?.ToString());
            Assert.Equal(50m, phone.Store.Balance(id));
        }

        [Fact]
        public void RegisteringARegisteredPhoneIsSentToSignIn()
        {
            using var phone = new Phone();
            phone.Tap("button 同意");
            phone.Tap("button 免费注册");
            phone.Type("entry (请输入手机号)", Phone.User);
            phone.Check("check box");
            Assert.Contains("alert: 手机号已注册", phone.Tap("button 下一步"));
            string screen = phone.Answer("accept");
            Assert.Contains("label 登录", screen);
            Assert.Contains("entry " + Phone.User, screen);
        }

        [Fact]
        public void SignOutFromMyPageReturnsToTheWelcomePage()
        {
            using var phone = new Phone();
            SignIn(phone);
            // The token is kept before sign-out so it can be tried against the server afterwards.
            string token = Constants.CurrentLoginInfo.Token;
            phone.Run("tab 4");
            Assert.Contains("alert: 是否退出当前账号？", phone.Tap("button 退出登录"));
            string screen = phone.Answer("accept");
            Assert.Contains("button 免费注册", screen);
            // Signing out clears the locally stored token.
            Assert.Equal("", StoreHelper.Get("token"));

            phone.Restart();
            Assert.Contains("button 免费注册", phone.Screen.Render());
            // The old token is no longer accepted: EnsureSuccessStatusCode throws
            // HttpRequestException.
            Assert.Throws<HttpRequestException>(() => CallWith(token));
        }

        /// <summary>A normal call with the session header of the token; 404 for an unknown one throws.</summary>
        static void CallWith(string token)
        {
            using var http = new HttpClient();
            // The token with the #MA05 suffix is the header text sent as the Basic credential.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token + "#MA05")));
            // EnsureSuccessStatusCode turns a 404 for an unknown session into
            // HttpRequestException.
            http.GetAsync(string.Format(Constants.ApiUrl, "RoleFuncAuth")).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        [Fact]
        public void DeleteAccountRemovesTheUserAndReturnsToTheWelcomePage()
        {
            using var phone = new Phone();
            SignIn(phone);
            Guid id = Constants.CurrentLoginInfo.UserID;
            phone.Run("tab 4");
            phone.Tap("button 注销账号");
            phone.Tap("button 申请注销");
            // Accepting sends a verification code to the user's own number.
            phone.Answer("accept");
            phone.Type("entry (请输入验证码)", phone.Store.LastCode(Phone.User));
            // The code is followed by a second confirmation before the account is removed.
            Assert.Contains("alert: 请再次确认", phone.Tap("button 确认注销"));
            Assert.Contains("button 免费注册", phone.Answer("accept"));
            // The user's row is gone from the server store.
            Assert.Null(phone.Store.Get("User", id.ToString()));
        }

        [Fact]
        public void UnknownSessionOnANormalCallSignsInAgain()
        {
            using var phone = new Phone();
            SignIn(phone);
            ForgetSession(Constants.CurrentLoginInfo.Token);
            // A refresh makes a normal call with the forgotten session. The app then drops its
            // token and shows the welcome page.
            string screen = phone.Run("refresh " + phone.Find("refresh"));
            Assert.Contains("button 免费注册", screen);
            Assert.DoesNotContain("tabs:", screen);
            Assert.Equal("", StoreHelper.Get("token"));
        }
    }
}
