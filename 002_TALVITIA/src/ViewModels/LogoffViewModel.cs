/*
 * Walks a user through deleting their account in two steps on one page. Applying asks for
 * confirmation, swaps the first panel for a verification-code panel, asks the server to send a
 * code, and starts a 60-second resend countdown. Submitting the code checks it, asks for a second
 * confirmation, then sends the logoff request and logs the app out on success. Every server call
 * goes through the same client and the shared Constants.CurrentLoginInfo. Command is set before
 * each DoLoginAsync call and CommandResult is read after it, with -1 meaning failure, so these
 * steps must stay in that order.
 */
using TALVITIA.Core;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class LogoffViewModel : BaseViewModel
    {
        public Command ApplyLogoffCommand { get; }
        public Command VerifCodeCommand { get; }
        public Command ReSendVerifCodeCommand { get; }

        bool verifCodeIsVisible;
        public bool VerifCodeIsVisible { get => verifCodeIsVisible; set => SetProperty(ref verifCodeIsVisible, value); }

        bool firstPageIsVisible;
        public bool FirstPageIsVisible { get => firstPageIsVisible; set => SetProperty(ref firstPageIsVisible, value); }

        LogoffPage _page;

        public LogoffViewModel(LogoffPage page)
        {
            _page = page;
            ApplyLogoffCommand = new Command(OnApplyLogoffClicked);
            IsEnabled = true;
            FirstPageIsVisible = true;
            VerifCodeIsVisible = false;

            _client = new TALVITIAClient<object>("Login");

            VerifCodeCommand = new Command(OnVerifCodeClicked);
            // Resending runs the same handler as applying, so it asks for confirmation again. Its
            // CanExecute follows IsReSendVerifCode, which is re-checked on every property change
            // below.
            ReSendVerifCodeCommand = new Command(OnApplyLogoffClicked, ValidateReSend);

            PropertyChanged +=
                  (_, __) => ReSendVerifCodeCommand.ChangeCanExecute();
        }
        private bool ValidateReSend()
        {
            return IsReSendVerifCode;
        }

        TALVITIAClient<object> _client;

        bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        string reSendButtonText;
        public string ReSendButtonText
        {
            get => reSendButtonText;
            set => SetProperty(ref reSendButtonText, value);
        }
        bool isReSendVerifCode;

        public bool IsReSendVerifCode
        {
            get => isReSendVerifCode;
            set => SetProperty(ref isReSendVerifCode, value);
        }

        string message;
        /// <summary>
        /// 用于显示消息
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                SetProperty(ref message, value);
            }
        }

        private async void OnApplyLogoffClicked()
        {
            if (!await Shell.Current.DisplayAlert("", "账号注销将删除您账号下所有数据且不可找回，确认注销吗？", "注销并删除数据", "再想想"))
                return;
            try
            {

                VerifCodeIsVisible = true;
                FirstPageIsVisible = false;
                (_page.FindByName("txtVerifCode") as Entry).Focus();
                // Focus moves to the code entry before the send request runs, because the code
                // panel is already visible by then.
                Constants.CurrentLoginInfo.Command = "SendVerifCode";
                await _client.DoLoginAsync();
                ReSendButtonText = "60秒后重新发送";
                IsReSendVerifCode = false;
                // Counts ticks while resend is locked. After 1 second the text shows 59. After 60
                // ticks the text switches to the resend label, resend is unlocked, and returning
                // false stops the timer. Returning true keeps the timer running.
                int timerSeconds = 0;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!IsReSendVerifCode)
                        {
                            timerSeconds++;
                            ReSendButtonText = string.Format("{0}秒后重新发送", 60 - timerSeconds);
                        }
                    });
                    if (timerSeconds == 60)
                    {
                        ReSendButtonText = "重新发送验证码";
                        IsReSendVerifCode = true;
                        return false;
                    }
                    else
                        return true;
                });
            }
            catch (Exception ex)
            {
                Message = string.Format("发送验证码出错：{0}", ex.Message);
            }
        }
        private void RefreshLoginInfo()
        {
            // Copies the typed code into the shared login info, which DoLoginAsync sends; this
            // must run before the CheckVerifCode call.
            Constants.CurrentLoginInfo.VerifCode = verifCode;
        }
        string verifCode;

        public string VerifCode
        {
            get => verifCode;
            set
            {
                SetProperty(ref verifCode, value);
            }
        }

        private async void OnVerifCodeClicked(object obj)
        {

            try
            {
                Message = "";
                RefreshLoginInfo();
                Constants.CurrentLoginInfo.Command = "CheckVerifCode";
                await _client.DoLoginAsync();
                // A passed check switches back to the first panel and sets IsEnabled to false
                // before the second confirmation. Declining that confirmation navigates back.
                if (Constants.CurrentLoginInfo.CommandResult != -1)
                {
                    VerifCodeIsVisible = false;
                    FirstPageIsVisible = true;
                    IsEnabled = false;

                    if (!await Shell.Current.DisplayAlert("请再次确认", "账号注销将删除您账号下所有数据且不可找回，确认注销吗？", "注销并删除数据", "再想想"))
                    {
                        await Shell.Current.GoToAsync("..");
                        return;
                    }
                    Constants.CurrentLoginInfo.Command = "Logoff";
                    await _client.DoLoginAsync();
                    // Only a successful logoff calls AppLogout; otherwise the server's message is
                    // shown and the page stays open.
                    if (Constants.CurrentLoginInfo.CommandResult != -1)
                    {
                        Constants.AppLogout();
                    }
                    else
                    {
                        Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    }
                }
                else
                {
                    Message = "验证码不正确，请重新录入！";
                    VerifCodeIsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the check or the logoff shows its message and reopens the code
                // panel for another try.
                Message = ex.Message;
                VerifCodeIsVisible = true;
            }

        }
    }
}
