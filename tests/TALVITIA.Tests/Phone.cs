// Test helper: the stand-in server in-process on a free loopback port, and the app on the
// stand-in device host, driven through the host's text screen as a user would.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using TALVITIA.StandIn.Host;
using TALVITIA.StandIn.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALVITIA.Tests
{
    public sealed class Phone : IDisposable
    {
        public const string Staff = "13900000001", StaffPassword = "admin888";
        public const string User = "13800000002", UserPassword = "123456";

        readonly WebApplication server;
        readonly string settings = Path.Combine(Path.GetTempPath(), "talvitia-" + Guid.NewGuid() + ".json");
        readonly string api;
        volatile string breakAt;
        int breakStatus;
        string breakBody;

        public Store Store { get; }
        public Screen Screen { get; private set; }

        public Phone(params string[] serverArgs)
        {
            Environment.SetEnvironmentVariable("TALVITIA_SETTINGS_FILE", settings);
            server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(serverArgs).ToArray());
            server.Use(async (context, next) =>
            {
                string auth = context.Request.Headers.Authorization.ToString();
                string request = $"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} "
                    + (auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))) : "");
                if (breakAt != null && request.Contains(breakAt))
                {
                    context.Response.StatusCode = breakStatus;
                    await context.Response.WriteAsync(breakBody);
                    return;
                }
                await next();
            });
            server.StartAsync().GetAwaiter().GetResult();
            Store = server.Services.GetRequiredService<Store>();
            api = server.Urls.First() + "/api/{0}";
            Start();
        }

        /// <summary>The app's next start: a new process has none of the last run's static state.</summary>
        public void Restart()
        {
            Screen.Dispose();
            Start();
        }

        void Start()
        {
            App.IsUserLoggedIn = false;
            Constants.CurrentLoginInfo = null;
            Constants.Funcs = null;
            Constants.Tags = null;
            Constants.Districts = null;
            Constants.CusIDList = null;
            Constants.CurrentFuncID = "";
            Screen = new Screen(api);
        }

        public string Run(string command) => Screen.Run(command);

        /// <summary>
        /// From now on the server answers each request whose method, path and query or Basic
        /// credential hold the text with this status and body instead of its own, as a failing
        /// server or network would; Break(null) ends it.
        /// </summary>
        public void Break(string request, int status = 500, string body = "")
        {
            breakStatus = status;
            breakBody = body;
            breakAt = request;
        }

        /// <summary>Closes the error alerts of the app's shared handler (titled 海帆通); returns the screen after.</summary>
        public string CloseErrors()
        {
            string screen = Screen.Render();
            while (screen.Contains("-- alert: 海帆通:"))
            {
                screen = Answer("cancel");
            }
            return screen;
        }

        /// <summary>The number of the first control whose line holds the text.</summary>
        public int Find(string text)
        {
            int n = Screen.Number(text);
            // On a loaded machine a step's result can show a moment after the screen settled.
            if (n == 0 && Screen.WaitFor(text, 3000))
            {
                n = Screen.Number(text);
            }
            Assert.True(n > 0, $"'{text}' is not on the screen:\n{Screen.Render()}");
            return n;
        }

        public string Tap(string text) => Run("tap " + Find(text));

        public string Type(string text, string value) => Run($"type {Find(text)} {value}");

        public string Pick(string text, string item) => Run($"pick {Find(text)} {item}");

        public string Check(string text) => Run("check " + Find(text));

        public string Answer(string answer) => Run("answer " + answer);

        /// <summary>Consent, then sign-in with the password, up to the tabs.</summary>
        public string SignIn(string mobile = User, string password = UserPassword)
        {
            Tap("button 同意");
            Tap("button 登录");
            Type("entry (请输入手机号)", mobile);
            Check("check box");
            Tap("button 下一步");
            Type("entry (请输入密码)", password);
            return Tap("button 登录");
        }

        /// <summary>
        /// Closes the launch splash that the home list shows after the first sign-in; each load of
        /// the list shows it again until one is closed, so every one shown is closed.
        /// </summary>
        public void CloseSplash()
        {
            Assert.True(Screen.WaitFor("button 关闭", 5000), Screen.Render());
            while (Screen.Number("button 关闭") > 0)
            {
                Tap("button 关闭");
            }
        }

        public void Dispose()
        {
            Screen.Dispose();
            server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)server).Dispose();
            File.Delete(settings);
        }
    }
}
