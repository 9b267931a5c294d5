/*
 * Holds app-wide static state (the server URL template, login info, permission map, cached
 * districts and tags, customer IDs) and switches the main page between the logged-out shell and
 * AppShell. AppLogin fetches the role's functions into Funcs keyed by FuncId, installs AppShell,
 * then shows or hides five tabs by matching fixed FuncIds against that map. AppLogout clears the
 * token and returns to the logged-out shell. Districts and Tags load lazily on first call and
 * swallow any failure.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA
{
    public static class Constants
    {
        public const string AppVersion = "V3.0.0";
        /// <summary>
        /// 服务器地址，{0} 是对象名
        /// </summary>
        public static string ApiUrl { get; set; } = "https://api.lessons.example/api/{0}";
        public static LoginInfo CurrentLoginInfo { get; set; }
        public static Dictionary<string, Func> Funcs { get; set; }
       
        public static AppInfo CurrentAppInfo { get; set; }
        /// <summary>
        /// Awaitable, unlike the other loaders. A null response keeps the previous CurrentAppInfo
        /// rather than clearing it.
        /// </summary>
        public static async Task LoadAppInfo()
        {
            AppInfo appInfo = await new TALVITIAClient<AppInfo>("AppInfo").GetAsync("TALVITIA");
            if (appInfo != null)
            {
                CurrentAppInfo = appInfo;
            }
        }

        public static string CurrentFuncID { get; set; } = "";
        public static List<District> Districts { get; set; }

        /// <summary>
        /// An async void method cannot be awaited, so callers continue before Districts is filled.
        /// If the request throws, Districts stays null and the next call retries.
        /// </summary>
        public static async void LoadDistricts()
        {
            try
            {
                if (Districts == null)
                {
                    TALVITIAClient<District> c = new TALVITIAClient<District>("District");
                    Districts =(await c.GetListAsync(1)).ToList();
                }
            }
            catch
            {

            }

        }
        public static Dictionary<int,Tag> Tags { get; set; }

        public static async void LoadTags()
        {
            try
            {
                if (Tags == null)
                {
                    TALVITIAClient<Tag> c = new TALVITIAClient<Tag>("Tag");
                    IEnumerable<Tag> items = await c.GetListAsync();
                    // The dictionary is assigned before it is filled. A null response leaves it
                    // empty and it is never reloaded. A duplicate TagId makes Add throw, leaving a
                    // partly filled map that is also never reloaded.
                    Tags = new Dictionary<int,Tag> ();
                    if (items != null)
                    {
                        foreach (Tag item in items)
                        {
                            Tags.Add(item.TagId, item);
                        }
                    }
                }
            }
            catch
            {

            }

        }

        static List<Guid> cusidList;
        public static List<Guid> CusIDList
        {
            get { return cusidList; }
            set { cusidList = value; }
        }

        

        /// <summary>
        /// Requires CurrentLoginInfo to be set. The token is cleared in memory and removed from the
        /// store under "token", so neither copy survives logout.
        /// </summary>
        public static void AppLogout()
        {
           
            Constants.CurrentLoginInfo.IsLogin = false;
            Constants.CurrentLoginInfo.Token = null;
            StoreHelper.Remove("token");
            App.IsUserLoggedIn = false;
            Application.Current.MainPage = new AppShellNotLogin();
        }

        public static async void AppLogin()
        {
            try
            {
                //登录App启动页面，
                App.IsUserLoggedIn = true;
                //获取功能权限
                IEnumerable<Func> funcs = await new TALVITIAClient<Func>("RoleFuncAuth").GetListAsync();

                // Rebuilt on every login. A FuncId returned twice makes Add throw, which falls to
                // the alert before the shell is shown.
                Funcs = new Dictionary<string, Func>();
                if (funcs != null)
                {
                    foreach (Func func in funcs)
                    {
                        Funcs.Add(func.FuncId, func);
                    }
                }

                // The shell is set once the permissions are loaded, so its first tab finds Funcs,
                // and before its tabs are looked up below, so Shell.Current resolves to this AppShell.
                Application.Current.MainPage = new AppShell();

                Dictionary<string, ShellContent> tabs = new Dictionary<string, ShellContent>();
                // Each lookup uses an as-cast, so a name missing from AppShell gives null. Setting
                // that tab's Title then throws, and the catch below shows the alert.
                ShellContent home = Shell.Current.FindByName("homePage") as ShellContent;
                ShellContent work = Shell.Current.FindByName("workPage") as ShellContent;
                ShellContent csm = Shell.Current.FindByName("csmPage") as ShellContent;
                ShellContent my = Shell.Current.FindByName("myPage") as ShellContent;
                ShellContent mis = Shell.Current.FindByName("misPage") as ShellContent;

                // The FuncIds are fixed here. For example, if Funcs holds only MA01 and MA05, the
                // home and my tabs take the server's name and icon, and the other three are
                // hidden.
                tabs.Add("MA01", home);
                tabs.Add("MA03", work);
                tabs.Add("MA0303", csm);
                tabs.Add("MA05", my);
                tabs.Add("MA06", mis);
                foreach (string key in tabs.Keys)
                {
                    ShellContent tab = tabs[key];
                    if (Funcs.ContainsKey(key))
                    {
                        tab.Title = Funcs[key].FuncName;
                        tab.Icon = Funcs[key].FuncIcon;
                        tab.IsVisible = true;
                    }
                    else
                    {
                        tab.IsVisible = false;
                    }
                }
              

            }
            catch (Exception ex)
            {
                // If the failure happens before AppShell is installed, Shell.Current is still the
                // previous shell.
                await Shell.Current.DisplayAlert("海帆通", ex.Message, "知道了");
            }
        }
    }
}
