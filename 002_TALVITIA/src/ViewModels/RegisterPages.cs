/*
 * Runs the first three steps of account registration by mobile number. Register1ViewModel requires
 * agreement to the terms, checks the number and asks the server with RegCheckMobile whether it can
 * register, going on to Register2Page or offering sign-in for a number already registered.
 * Register2ViewModel sends an SMS code with a 60-second resend countdown and verifies it.
 * Register3ViewModel collects a user name, a password and an optional company name and passes
 * them, URL-encoded, to Register4Page in the query string. Server calls set Command on the shared
 * Constants.CurrentLoginInfo, await DoLoginAsync and read CommandResult back; the objects built
 * here carry IsLogin = false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

using System.Text.Encodings.Web;

using System.Net.Http;
using System.Text.Unicode;
using System.Runtime.CompilerServices;

using TALVITIA.Core;
using TALVITIA.Services;
using TALVITIA.Models;
using TALVITIA.Views;

namespace TALVITIA.ViewModels
{
    #region 注册第1步（手机号）
    /// <summary>
    /// 注册第1步（手机号）
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Register1ViewModel : BaseViewModel
    {
        public Command CheckMobileCommand { get; }
        /// <summary>
        /// Page handle used for FindByName lookups of the number entry.
        /// </summary>
        public Register1Page regPage { get; set; }


        #region 以下类属性

        string mobile;
        string message;
        bool isAgree = false;

        #endregion
        #region 以下属性和方法

        TALVITIAClient<object> _client;

        public Register1ViewModel(Register1Page page)
        {
            regPage = page;
            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            CheckMobileCommand = new Command<object>(OnCheckMobileClicked);
        }
        /// <summary>
        /// Builds a default user name from the last four characters of the number; for example, a
        /// number ending in 5678 gives U5678. Substring throws if the number is shorter than four
        /// characters, and here it runs only after the empty and format checks.
        /// </summary>
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                UserName = $"U{mobile.Substring(mobile.Length - 4, 4)}",
                Mobile = mobile,
                VerifCode = "",
                Password = "",
                MobileOS = DeviceInfo.Manufacturer,
                IsLogin = false,
                AppVersion = Constants.AppVersion
            };
        }
        #endregion
        #region 以下属性

        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        public bool IsAgree
        {
            get => isAgree;
            set => SetProperty(ref isAgree, value);
        }
        public bool ButtonIsEnabled
        {
            get => buttonIsEnabled;
            set => SetProperty(ref buttonIsEnabled, value);
        }
        #endregion
        #region 以下是命令
        private bool buttonIsEnabled = true;

        /// <summary>
        /// 获取验证码命令
        /// </summary>
        private async void OnCheckMobileClicked(object obj)
        {
            try
            {
                // Same terms prompt as in sign-in: without agreement no request is sent.
                if (!IsAgree)
                {
                    bool answer = await Shell.Current.DisplayAlert("", "是否已阅读并同意《用户协议》与《隐私权服务条款》？", "是", "否");
                    if (answer)
                        IsAgree = true;
                    else return;
                }
                // Clears any earlier message, then stops with focus on the number entry if the
                // number is empty or malformed.
                Message = "";
                if (string.IsNullOrEmpty(mobile))
                {
                    Message = $"请输入手机号！";
                    (regPage.FindByName("txtMobile") as Entry).Focus();
                    return;
                }
                if (!StringHelper.IsMobile(mobile))
                {
                    Message = $"请输入正确的手机号！";
                    (regPage.FindByName("txtMobile") as Entry).Focus();
                    return;
                }

                // Must run before Command is set, because RefreshLoginInfo replaces the object.
                RefreshLoginInfo();

                // Disabled only while the request is awaited.
                ButtonIsEnabled = false;

                Constants.CurrentLoginInfo.Command = "RegCheckMobile";
                await _client.DoLoginAsync();
                ButtonIsEnabled = true;
                // 0 lets the number register and moves on with it; 3 means it is already
                // registered and offers Login1Page; -1 shows the server's message; 1, 2 and any
                // other code leave the page as it is, with no message.
                switch (Constants.CurrentLoginInfo.CommandResult)
                {
                    case 0://成功
                        await Shell.Current.GoToAsync($"{nameof(Register2Page)}?Mobile={Mobile}");
                        break;
                    case 3:
                        if (await Shell.Current.DisplayAlert("", "手机号已注册", "去登录", "取消"))
                        {
                            await Shell.Current.GoToAsync($"{nameof(Login1Page)}?Mobile={Mobile}");
                        }
                        break;
                    case -1:
                        Message = Constants.CurrentLoginInfo.CommandResultMessage;
                        break;
                    case 1:
                    case 2:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in Message and the button is re-enabled.
                Message = ex.Message;
                ButtonIsEnabled = true;
            }
        }
        #endregion
    }
    #endregion 

    #region 注册第2步(验证码)
    /// <summary>
    /// 注册第2步(验证码)
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Register2ViewModel : BaseViewModel
    {
        public Command VerifCodeCommand { get; }
        public Command ReSendVerifCodeCommand { get; }
        /// <summary>
        /// Page handle for the Next button, the resend button and the code entry.
        /// </summary>
        public Register2Page regPage { get; set; }


        #region 以下类属性

        string mobile;
        string message;
        string verifCode;

        #endregion
        #region 以下属性和方法
        /// <summary>
        /// New object for CheckVerifCode carrying the typed code and the same U-plus-last-four user
        /// name as step 1; here MobileOS is Device.RuntimePlatform and CompanyName is an empty
        /// string.
        /// </summary>
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                UserName = $"U{mobile.Substring(mobile.Length - 4, 4)}",
                CompanyName = "",
                Mobile = mobile,
                VerifCode = verifCode,
                Password = "",
                MobileOS = Device.RuntimePlatform,
                IsLogin = false,
                AppVersion = Constants.AppVersion
            };
        }

        TALVITIAClient<object> _client;

        public Register2ViewModel(Register2Page page)
        {
            regPage = page;
            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            VerifCodeCommand = new Command(OnVerifCodeClicked);
            ReSendVerifCodeCommand = new Command(OnSendVerifCode);
        }
        /// <summary>
        /// Disables Next and sends a code straight away.
        /// </summary>
        public void OnAppearing()
        {
            (regPage.FindByName("btnNext") as Button).IsEnabled = false;
            OnSendVerifCode();
        }
        #endregion
        #region 以下属性

        public string VerifCode
        {
            get => verifCode;
            set => SetProperty(ref verifCode, value);
        }
        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        #endregion
        #region 以下是命令

        string reSendButtonText;
        public string ReSendButtonText
        {
            get => reSendButtonText;
            set => SetProperty(ref reSendButtonText, value);
        }

        /// <summary>
        /// 发送验证码命令
        /// </summary>
        private async void OnSendVerifCode()
        {
            try
            {
                (regPage.FindByName("btnReSendVerifCode") as Button).IsEnabled = false;
                (regPage.FindByName("btnReSendVerifCode") as Button).BackgroundColor = Color.White;
                (regPage.FindByName("btnReSendVerifCode") as Button).TextColor = Color.DimGray;
                ReSendButtonText = $"60秒后重新发送";

                // Sets Command on the existing CurrentLoginInfo without rebuilding it, so the send
                // uses the number that step 1's RefreshLoginInfo stored before it navigated here.
                Constants.CurrentLoginInfo.Command = "SendVerifCode";
                await _client.DoLoginAsync();
                // A -1 result skips the countdown and makes the resend button usable again at
                // once.
                if (Constants.CurrentLoginInfo.CommandResult == -1)
                {
                    Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    ReSendButtonText = $"重新发送验证码";
                    (regPage.FindByName("btnReSendVerifCode") as Button).IsEnabled = true;
                    (regPage.FindByName("btnReSendVerifCode") as Button).TextColor = Color.Blue;
                    return;
                }

                int countdown = 0;
                (regPage.FindByName("txtVerifCode") as Entry).Focus();
                // Countdown example: the ticks show 59 down to 0, then the next tick restores the
                // button and returns false to stop the timer.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (countdown == 60)
                    {
                        ReSendButtonText = $"重新发送验证码";
                        (regPage.FindByName("btnReSendVerifCode") as Button).IsEnabled = true;
                        (regPage.FindByName("btnReSendVerifCode") as Button).BackgroundColor = Color.White;
                        (regPage.FindByName("btnReSendVerifCode") as Button).TextColor = Color.Blue;
                        return false;
                    }
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        countdown++;
                        ReSendButtonText = $"{60 - countdown}秒后重新发送";
                    });
                    return true;
                });
            }
            catch (Exception ex)
            {
                Message = $"发送验证码出错：{ex.Message}";
            }
        }
        private async void OnVerifCodeClicked()
        {
            try
            {
                Message = "";
                // Rebuilt right before the check so the request carries the current VerifCode; any
                // result other than -1 goes on to Register3Page, and -1 shows the server's
                // message.
                RefreshLoginInfo();
                (regPage.FindByName("btnNext") as Button).IsEnabled = false;
                Constants.CurrentLoginInfo.Command = "CheckVerifCode";
                await _client.DoLoginAsync();
                if (Constants.CurrentLoginInfo.CommandResult != -1)
                {
                    (regPage.FindByName("btnNext") as Button).IsEnabled = true;
                    await Shell.Current.GoToAsync($"{nameof(Register3Page)}?Mobile={Mobile}");
                }
                else
                {
                    Message = Constants.CurrentLoginInfo.CommandResultMessage;
                }
            }
            catch (Exception ex)
            {
                // On an exception the message is shown and Next is re-enabled so the user can try
                // again.
                Message = ex.Message;
                (regPage.FindByName("btnNext") as Button).IsEnabled = true;
            }
        }
        #endregion
    }
    #endregion

    #region 注册第3步（设置账号）
    /// <summary>
    /// Third registration step: collects account details and forwards them, with Mobile taken from
    /// the query parameter.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Register3ViewModel : BaseViewModel
    {
        #region 以下类属性
        string mobile;
        string password;
        string userName, companyName;
        string message;

        #endregion
        #region 以下属性和方法
        TALVITIAClient<object> _client;
        public Command NextCommand { get; }
        public Register3Page regPage { get; set; }

        public Register3ViewModel(Register3Page page)
        {
            regPage = page;
            Title = "集客云";
            password = "";

            _client = new TALVITIAClient<object>("Login");
            // NextCommand can run only while Validate returns true.
            NextCommand = new Command(OnNextClicked, Validate);
            // Any property change, including UserName and Password as the user types, runs
            // Validate again through ChangeCanExecute.
            PropertyChanged += (_, __) =>
            {
                NextCommand.ChangeCanExecute();
            };
        }
        /// <summary>
        /// Requires a user name and a password of at least six characters; the company name is
        /// optional. Example: UserName "a" with Password "abc123" passes, and with "abc12" it does
        /// not.
        /// </summary>
        private bool Validate()
        {
            if(string.IsNullOrEmpty(userName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            if (password.Length < 6)
            {
                return false;
            }

            return true;
        }

        #endregion
        #region 以下属性

        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        public bool ButtonIsEnabled
        {
            get => buttonIsEnabled;
            set => SetProperty(ref buttonIsEnabled, value);
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        public string CompanyName
        {
            get => companyName;
            set => SetProperty(ref companyName, value);
        }

        private bool buttonIsEnabled = true;
        #endregion
        #region 以下是命令
        private async void OnNextClicked()
        {
            try
            {
                Message = "";
                // An empty company name falls back to the user name before navigating, so the next
                // step receives the user name in its place.
                if(string.IsNullOrEmpty(CompanyName))
                {
                    CompanyName = userName;
                }

                // Password, UserName and CompanyName are URL-encoded so that characters such as &,
                // = or non-ASCII text survive the query string, while Mobile is appended
                // unchanged. Example: a company name "A&B" is sent as "A%26B".
                await Shell.Current.GoToAsync($"{nameof(Register4Page)}?Mobile={Mobile}" + $"&Password={UrlEncoder.Default.Encode(Password)}"
                     + $"&UserName={UrlEncoder.Default.Encode(UserName)}"
                     + $"&CompanyName={UrlEncoder.Default.Encode(CompanyName)}");
            }
            catch (Exception ex)
            {
                // Navigation errors are shown in Message rather than thrown from the async void
                // handler.
                Message = ex.Message;
            }
        }
        #endregion
    }
    #endregion
}
