/*
 * Drives the welcome screen. When the screen appears, it loads the app info and compares the
 * server version with the local one; if the server is newer and the update is forced, it offers to
 * open a store page. It then either shows the authorization popup once or tries a login from the
 * cached token. The buttons stay hidden and the waiting indicator stays on until CacheLogin
 * decides: a valid cache enters the app, otherwise the login and register buttons appear.
 * runUpdate downloads an APK behind a progress popup and installs it through a platform service
 * when the download completes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using System.Text.Json;
using System.Net;

namespace TALVITIA.ViewModels
{
    public class WelComeViewModel : BaseViewModel
    {
        protected bool buttonIsVisible;
        protected bool isWaiting;
        protected string appTitle;
        private string mission;
        private string slogan;
        ProgressDialog pg = null;
        public bool ButtonIsVisible
        {
            get => buttonIsVisible;
            set => SetProperty(ref buttonIsVisible, value);
        }
        public bool IsWaiting
        {
            get => isWaiting;
            set => SetProperty(ref isWaiting, value);
        }

        public Command LoginCommand { get; }
        public Command RegisterCommand { get; }
        public WelComeViewModel()
        {
            Title = "欢迎";
            ButtonIsVisible = false;
            IsWaiting = true;
            LoginCommand
            = new Command(OnLoginClicked);
            RegisterCommand
            = new Command(OnRegisterClicked);

            // Starting false lets the first OnAppearing show the authorization popup. Once the
            // popup is shown the flag is true, and later calls return right after the version
            // check.
            IsOpenAuth = false;
        }
        public String AppTitle
        {
            get => appTitle;
            set => SetProperty(ref appTitle, value);
        }
        public String Mission
        {
            get => mission;
            set
            {
                SetProperty<String>(ref mission, value);
            }
        }
        public String Slogan
        {
            get => slogan;
            set
            {
                SetProperty<String>(ref slogan, value);
            }
        }
        public bool IsOpenAuth { get; set; }

        public async void OnAppearing()
        {         
            await Constants.LoadAppInfo(); 
            // Removes "V", splits on '.' and turns each of the first three parts into two
            // zero-padded digits, then compares the results as integers. For example, "V1.2.10"
            // gives 10210 and "V1.3.0" gives 10300, so the second is newer. Both strings need at
            // least three parts.
            var serverVersionParts = Constants.CurrentAppInfo.AppVersion.Replace("V", "").Split('.');
            var appVersionParts = Constants.AppVersion.Replace("V", "").Split('.');
            string serverVersionValue= serverVersionParts[0].ToInt().ToString("00") + serverVersionParts[1].ToInt().ToString("00") + serverVersionParts[2].ToInt().ToString("00");
            string appVersionValue = appVersionParts[0].ToInt().ToString("00") + appVersionParts[1].ToInt().ToString("00") + appVersionParts[2].ToInt().ToString("00");
            // The prompt appears only for a forced update. Declining, or returning from the store,
            // goes on to the authorization and login steps below.
            if (serverVersionValue.ToInt() > appVersionValue.ToInt()&& Constants.CurrentAppInfo.IsForceUpdate)
            {
                IsWaiting = false;
                if (await Shell.Current.DisplayAlert("", "有新版本需要升级", "立即升级", "以后再说"))
                {
                    // On Android the store link is chosen by a trimmed, lower-case substring match
                    // on the manufacturer name, with a default link when nothing matches. Other
                    // platforms open the App Store link.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        string url = "https://a.app.qq.com/o/simple.jsp?pkgname=com.example.app";
                        if( DeviceInfo.Manufacturer.Trim().ToLower().Contains("huawei")|| DeviceInfo.Manufacturer.Trim().ToLower().Contains("honor"))
                        {//华为
                            url = "https://url.cloud.huawei.com/itQ6kiJtwk?shareTo=qrcode";
                            await Launcher.OpenAsync(url);
                        }
                        else if (DeviceInfo.Manufacturer.Trim().ToLower().Contains("xiaomi"))
                        {
                            url = "https://app.mi.com/details?id=com.example.app";
                            await Launcher.OpenAsync(url);

                        }
                        else if (DeviceInfo.Manufacturer.Trim().ToLower().Contains("vivo"))
                        {
                            url = "https://h5coml.vivo.com.cn/h5coml/appdetail_h5/browser_v2/index.html?appId=3460178";
                            await Launcher.OpenAsync(url);

                        }
                        else if (DeviceInfo.Manufacturer.Trim().ToLower().Contains("oppo"))
                        {
                            url = "https://h5coml.vivo.com.cn/h5coml/appdetail_h5/browser_v2/index.html?appId=3460178";
                            await Launcher.OpenAsync(url);
                        }
                        else
                        {                    
                            await Launcher.OpenAsync(url);

                        }

                    }
                    else
                    {
                        await Launcher.OpenAsync("https://apps.apple.com/cn/app/%E9%9B%86%E5%AE%A2%E4%BA%91/id1625451018");
                    }
                }
            }
            if (IsOpenAuth)
            {
                return;
            }
            // Anything other than the stored text "true" counts as not yet authorized. The popup
            // gets this view model so that it can continue the flow.
            if (StoreHelper.Get("IsAuthorize") != "true")
            {
                IsOpenAuth = true;
                IsWaiting = false;
                await PopupNavigation.Instance.PushAsync(new Views.AuthorizePage(this));
            }
            else
            {

                CacheLogin();
            }
        }
        /// <summary>
        /// DownloadFileAsync returns at once; progress and completion arrive through the two
        /// handlers. These handlers share the pg field, so pg must be set before the download
        /// starts.
        /// </summary>
        public async void runUpdate()
        {
            
            pg = new ProgressDialog("下载中...");
            await PopupNavigation.Instance.PushAsync(pg);
            WebClient client = new WebClient();
            client.DownloadProgressChanged += client_DownloadProgressChanged;
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            string download = DependencyService.Get<IAndroidUpdateHelper>().GetDownloadDirectory();
            var local = String.Format("{0}/talvitia.apk", download);
            client.DownloadFileAsync(new Uri("https://m.example/download/app.apk"), local);

        }


        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The download reports 0–100 while the bar takes 0–1; for example, 45 becomes 0.45.
            pg.ProgressTo(e.ProgressPercentage / 100f);
        }
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // An error closes the dialog and shows the message. Installation runs only for a
            // download with no user token, which is how runUpdate starts it.
            if (e.Error != null)
            {
                Shell.Current.DisplayAlert("", "更新异常:" + e.Error.Message, "知道了");
                pg.Close();
                return;
            }

            if (e.UserState == null)
            {
                pg.Close();

                DependencyService.Get<IAndroidUpdateHelper>().Install();
            }
        }
        /// <summary>
        /// The "token" store entry holds a serialized LoginInfo. An empty entry shows the buttons.
        /// Otherwise the object is refreshed with the current version and manufacturer and sent
        /// with the "CacheLogin" command. A CommandResult of 1 enters the app; any other result
        /// shows the buttons.
        /// </summary>
        public async void CacheLogin()
        {
            String dataString = StoreHelper.Get("token");
            if (dataString != "")
            {
                Constants.CurrentLoginInfo = JsonSerializer.Deserialize<LoginInfo>(dataString, StringHelper.GetJsonSerializerOptions());
                Constants.CurrentLoginInfo.AppVersion = Constants.AppVersion;
                Constants.CurrentLoginInfo.MobileOS = DeviceInfo.Manufacturer;
                try
                {
                    TALVITIAClient<LoginInfo> _client = new TALVITIAClient<LoginInfo>("Login");
                    Constants.CurrentLoginInfo.Command = "CacheLogin";
                    await _client.DoLoginAsync();
                    if (Constants.CurrentLoginInfo.CommandResult == 1)
                    {
                        ButtonIsVisible = false;
                        IsWaiting = false;


                        Constants.AppLogin();
                        return;
                    }
                    else
                    {
                        ButtonIsVisible = true;
                        IsWaiting = false;
                    }

                }
                catch (Exception)
                {
                }
            }
            else
            {
                ButtonIsVisible = true;
                IsWaiting = false;
            }

        }

        private async void OnLoginClicked(object obj)
        {

            // Navigates using the page class name as the route.
            await Shell.Current.GoToAsync(nameof(Login1Page));
        }
        private async void OnRegisterClicked(object obj)
        {
            await Shell.Current.GoToAsync(nameof(Register1Page));

        }
    }
}
