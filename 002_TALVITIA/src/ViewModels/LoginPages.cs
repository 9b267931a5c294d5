/*
 * Drives a four-screen sign-in flow by mobile number inside a Shell app. Login1ViewModel asks the
 * server whether a number signs in by password or by SMS code, routes to Login3Page or Login2Page,
 * and offers registration for an unknown number. Login2ViewModel sends a code with a 60-second
 * resend countdown and, once the code is verified, moves to Login4Page. Login3ViewModel and
 * Login4ViewModel submit a password and call Constants.AppLogin on success. Every request sets a
 * Command string on the static Constants.CurrentLoginInfo, awaits DoLoginAsync, then reads
 * CommandResult and CommandResultMessage back from that object, with -1 treated as failure.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using TALVITIA.Services;
using TALVITIA.Models;
using TALVITIA.Views;
using TALVITIA.Core;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Maps the Mobile query parameter, which every navigation string in these view models appends,
    /// onto the Mobile property.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Login1ViewModel : BaseViewModel
    {
        public Command CheckMobileCommand { get; }

        #region 以下类属性

        string mobile;
        string message;
        /// <summary>
        /// Starts true so the button is usable when the page first shows.
        /// </summary>
        private bool buttonIsEnabled = true;

        #endregion
        #region 以下属性和方法

        /// <summary>
        /// Client constructed with "Login"; DoLoginAsync takes no arguments, so what a request
        /// sends is whatever Constants.CurrentLoginInfo holds at the moment of the call.
        /// </summary>
        TALVITIAClient<object> _client;
        public bool isAgree = false;

        /// <summary>
        /// Page whose named controls, such as txtMobile, are looked up with FindByName to move
        /// focus.
        /// </summary>
        Login1Page _page;

        public Login1ViewModel(Login1Page page)
        {
            _page = page;
            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            CheckMobileCommand = new Command<object>(OnCheckMobileClicked);
        }
        #endregion
        /// <summary>
        /// Replaces the shared CurrentLoginInfo with a new object that holds only the typed number,
        /// so no code or password from an earlier attempt travels with the CheckMobile request.
        /// </summary>
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                Mobile = mobile,
                VerifCode = "",
                Password = "",
                IsLogin = true,
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion
            };
        }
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
        /// <summary>
        /// 获取验证码命令
        /// </summary>
        private async void OnCheckMobileClicked(object obj)
        {
            try
            {
                // Agreement to the user terms is required before any request; answering yes sets
                // IsAgree so the prompt is not shown again, and answering no ends the command with
                // nothing sent.
                if (!IsAgree)
                {
                    bool answer = await Shell.Current.DisplayAlert("", "是否已阅读并同意《用户协议》与《隐私权服务条款》？", "是", "否");
                    if (answer)
                        IsAgree = true;
                    else return;
                }

                // Message is cleared first, so only the outcome of this attempt is shown; an empty
                // or malformed number stops here with a message and puts focus back on the number
                // entry.
                Message = "";
                if (string.IsNullOrEmpty(mobile))
                {
                    Message = $"请输入手机号！";
                    (_page.FindByName("txtMobile") as Entry).Focus();
                    return;
                }
                if (!StringHelper.IsMobile(mobile))
                {
                    Message = $"请输入正确的手机号！";
                    (_page.FindByName("txtMobile") as Entry).Focus();
                    return;
                }

                // Must run before Command is set, because RefreshLoginInfo swaps in a new object
                // and would otherwise drop the Command.
                RefreshLoginInfo();

                // The button is disabled only while the request is awaited and is turned back on
                // as soon as it returns.
                ButtonIsEnabled = false;

                Constants.CurrentLoginInfo.Command = "CheckMobile";
                await _client.DoLoginAsync();

                ButtonIsEnabled = true;
                int res = Constants.CurrentLoginInfo.CommandResult;
                // Result codes: 0 sends the user to password sign-in (Login3Page), 1 sends them to
                // SMS sign-in (Login2Page), -1 means the number is not registered, and any other
                // value shows the server's message.
                switch (res)
                {
                    case 0://password

                        await Shell.Current.GoToAsync($"{nameof(Login3Page)}?Mobile={Mobile}");
                        break;
                    case 1://sms
                        await Shell.Current.GoToAsync($"{nameof(Login2Page)}?Mobile={Mobile}");
                        break;
                    case -1:
                        // For an unknown number the user may go to Register1Page with the number
                        // carried along; declining leaves them on this page.
                        if (await Shell.Current.DisplayAlert("", "输入的手机号不存在，是否立即注册", "注册", "取消"))
                        {
                            await Shell.Current.GoToAsync($"Register1Page?Mobile={Mobile}");
                        }
                        else
                            ButtonIsEnabled = true;
                        break;
                    default:
                        Message = Constants.CurrentLoginInfo.CommandResultMessage;
                        ButtonIsEnabled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the navigation is shown in Message and the
                // button is re-enabled, since an async void handler has no caller to pass the
                // error to.
                Message = ex.Message;
                ButtonIsEnabled = true;
            }
        }
        #endregion
    }

    #region 手机验证码登录页
    /// <summary>
    /// Verifies the number with an SMS code; Mobile arrives through the query parameter.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Login2ViewModel : BaseViewModel
    {
        public Command VerifCodeCommand { get; }
        public Command ReSendVerifCodeCommand { get; }

        #region 以下类属性

        string mobile;
        string message;
        string verifCode;
        private string reSendButtonText;
        private bool isReSendVerifCode;
        #endregion
        #region 以下属性和方法

        TALVITIAClient<object> _client;
        /// <summary>
        /// Gives access to btnNext, btnReSendVerifCode and txtVerifCode, whose enabled state,
        /// colours and focus are set directly here.
        /// </summary>
        Login2Page _page;

        public Login2ViewModel(Login2Page page)
        {
            _page = page;
            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            VerifCodeCommand = new Command(OnVerifCodeClicked);
            ReSendVerifCodeCommand = new Command(OnSendVerifCode);
        }
        /// <summary>
        /// Disables Next and immediately requests a code, so calling this sends an SMS without any
        /// tap.
        /// </summary>
        public void OnAppearing()
        {
            (_page.FindByName("btnNext") as Button).IsEnabled = false;
            OnSendVerifCode();
        }
        #endregion
        /// <summary>
        /// Builds a new CurrentLoginInfo that carries the number and the typed code for the
        /// CheckVerifCode request.
        /// </summary>
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                Mobile = mobile,
                VerifCode = verifCode,
                Password = "",
                IsLogin = true,
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion
            };
        }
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
        public string ReSendButtonText
        {
            get => reSendButtonText;
            set => SetProperty(ref reSendButtonText, value);
        }
        public bool IsReSendVerifCode
        {
            get => isReSendVerifCode;
            set => SetProperty(ref isReSendVerifCode, value);
        }
        #endregion
        #region 以下是命令
        /// <summary>
        /// 发送验证码命令
        /// </summary>
        private async void OnSendVerifCode()
        {
            // The resend button is disabled and greyed before the request, so it cannot be pressed
            // again while the send is pending or the countdown runs.
            try
            {
                (_page.FindByName("btnReSendVerifCode") as Button).IsEnabled = false;
                (_page.FindByName("btnReSendVerifCode") as Button).BackgroundColor = Color.White;
                (_page.FindByName("btnReSendVerifCode") as Button).TextColor = Color.DimGray;
                ReSendButtonText = $"60秒后重新发送";

                // Does not call RefreshLoginInfo; it sets Command on the existing
                // CurrentLoginInfo, so the send uses the number stored there by an earlier
                // RefreshLoginInfo call.
                Constants.CurrentLoginInfo.Command = "SendVerifCode";
                await _client.DoLoginAsync();
                // When the send fails no countdown starts, and the button is enabled again at once.
                if (Constants.CurrentLoginInfo.CommandResult == -1)
                {
                    Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    ReSendButtonText = $"重新发送验证码";
                    (_page.FindByName("btnReSendVerifCode") as Button).IsEnabled = true;
                    (_page.FindByName("btnReSendVerifCode") as Button).TextColor = Color.Blue;
                    return;
                }

                // Captured by the timer callback and counts the ticks that have passed.
                int countdown = 0;
                (_page.FindByName("txtVerifCode") as Entry).Focus();
                // StartTimer repeats the callback every second for as long as it returns true. For
                // example, each tick adds one and shows 60 - countdown, so the label runs 59, 58 …
                // 0; on the tick after countdown reaches 60 the button is restored and returning
                // false stops the timer, about 61 seconds after the start.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (countdown == 60)
                    {
                        ReSendButtonText = $"重新发送验证码";
                        (_page.FindByName("btnReSendVerifCode") as Button).IsEnabled = true;
                        (_page.FindByName("btnReSendVerifCode") as Button).BackgroundColor = Color.White;
                        (_page.FindByName("btnReSendVerifCode") as Button).TextColor = Color.Blue;
                        return false;
                    }
                    // The increment and the label change are posted to the main thread, where
                    // property changes that reach the UI belong.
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
        /// <summary>
        /// Checks the typed code with CheckVerifCode. Any result other than -1 counts as success
        /// and leads to Login4Page to set a password; -1 keeps the user here with focus on the code
        /// entry.
        /// </summary>
        private async void OnVerifCodeClicked()
        {
            try
            {
                (_page.FindByName("btnNext") as Button).IsEnabled = false;
                Message = "";
                // Rebuilt right before the check so the request carries the code currently in
                // VerifCode.
                RefreshLoginInfo();

                Constants.CurrentLoginInfo.Command = "CheckVerifCode";
                await _client.DoLoginAsync();
                if (Constants.CurrentLoginInfo.CommandResult != -1)
                {
                    (_page.FindByName("btnNext") as Button).IsEnabled = true;
                    await Shell.Current.GoToAsync($"{nameof(Login4Page)}?Mobile={Mobile}");
                }
                else
                {
                    Message = $"验证码不正确，请重新录入！";
                    (_page.FindByName("txtVerifCode") as Entry).Focus();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                (_page.FindByName("btnNext") as Button).IsEnabled = true;
            }
        }
        #endregion
    }
    #endregion

    #region 登录页
    /// <summary>
    /// Password sign-in screen; the submit command runs only for passwords of six or more
    /// characters, and a second command switches to SMS sign-in.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Login3ViewModel : BaseViewModel
    {
        public Command CheckPswCommand { get; }
        public Command VerifCodeLoginCommand { get; }

        #region 以下类属性

        string mobile;
        string password;
        string message;
        private bool buttonIsEnabled = true;
        #endregion
        #region 以下属性和方法

        TALVITIAClient<object> _client;
        Login3Page _page;
        public Login3ViewModel(Login3Page page)
        {
            _page = page;
            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            CheckPswCommand = new Command(OnCheckPasswordClicked, Validate);
            // Re-evaluates CanExecute after any property change, so the submit button follows
            // Password as it is typed; changes to Message or ButtonIsEnabled only repeat the same
            // check.
            PropertyChanged += (_, __) =>
            {
                CheckPswCommand.ChangeCanExecute();
            };
            VerifCodeLoginCommand = new Command(OnVerifCodeLoginClicked);
        }
        /// <summary>
        /// Example: null or "" is rejected, "12345" (five characters) is rejected, and "123456"
        /// passes.
        /// </summary>
        private bool Validate()
        {
            if(string.IsNullOrEmpty(password))
            {
                return false;
            }
            if(password.Length<6)
            {
                return false;
            }
            return true;
        }

        #endregion
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                Mobile = mobile,
                VerifCode = "",
                Password = password,
                IsLogin = true,
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion
            };
        }
        #region 以下属性
        /// <summary>
        /// Switches to SMS sign-in with the same number, with no server request at this point.
        /// </summary>
        private async void OnVerifCodeLoginClicked()
        {
            await Shell.Current.GoToAsync($"{nameof(Login2Page)}?Mobile={Mobile}");

        }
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
        #endregion
        #region 以下是命令
        private async void OnCheckPasswordClicked()
        {
            try
            {
                // Reports an empty password before anything is sent.
                if (string.IsNullOrEmpty(Password))
                {
                    Message = $"请输入密码！";
                    return;
                }

                Message = "";
                RefreshLoginInfo();

                ButtonIsEnabled = false;

                // CheckPassword succeeds on any result other than -1; on -1 the server's message
                // is shown and focus returns to the password entry.
                Constants.CurrentLoginInfo.Command = "CheckPassword";
                await _client.DoLoginAsync();
                ButtonIsEnabled = true;
                if (Constants.CurrentLoginInfo.CommandResult != -1)
                {
                    // Finishing the sign-in is handed to Constants.AppLogin.
                    Constants.AppLogin();
                }
                else
                {
                    ButtonIsEnabled = true;
                    Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    (_page.FindByName("txtChkPsw") as Entry).Focus();
                }
            }
            catch (Exception ex)
            {
                ButtonIsEnabled = true;
                Message = ex.Message;
                (_page.FindByName("txtChkPsw") as Entry).Focus();
            }
        }
        #endregion
    }
    #endregion

    #region 免密登录原密码设置页面
    /// <summary>
    /// Sets a password after SMS verification and then signs in; Mobile comes from the query string
    /// that Login2ViewModel builds.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public class Login4ViewModel : BaseViewModel
    {
        public Command SetPswCommand { get; }

        #region 以下类属性

        string mobile;
        string password;
        string message;
        private bool buttonIsEnabled = true;
        #endregion
        #region 以下属性和方法

        TALVITIAClient<object> _client;

        Login4Page _page;

        public Login4ViewModel(Login4Page page)
        {
            _page = page;

            Title = "集客云";

            _client = new TALVITIAClient<object>("Login");
            // Same six-character rule as Login3ViewModel, checked again after every property
            // change.
            SetPswCommand = new Command(OnSetPswClicked, Validate);
            PropertyChanged += (_, __) =>
            {
                SetPswCommand.ChangeCanExecute();
            };
        }
        private bool Validate()
        {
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
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo()
            {
                Token = "",
                Mobile = mobile,
                VerifCode = "",
                Password = password,
                IsLogin = true,
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion
            };
        }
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
        #endregion
        #region 以下是命令
        private async void OnSetPswClicked()
        {
            try
            {
                // Repeats the length rule with an explicit message and focus on the password
                // entry.
                if(password.Length<6)
                {
                    Message = $"密码至少6位！";
                    (_page.FindByName("txtSetPsw") as Entry).Focus();
                    return;
                }
                Message = "";
                RefreshLoginInfo();

                ButtonIsEnabled = false;

                // SetPswLogin sends the number and the new password together; on any result other
                // than -1 the app signs in at once through Constants.AppLogin.
                Constants.CurrentLoginInfo.Command = "SetPswLogin";
                await _client.DoLoginAsync();
                ButtonIsEnabled = true;
                if (Constants.CurrentLoginInfo.CommandResult != -1)
                {
                    Constants.AppLogin();
                }
                else
                {
                    Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    ButtonIsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                ButtonIsEnabled = true;
            }
        }
        #endregion
    }
    #endregion
}
