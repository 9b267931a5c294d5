/*
 * Shows one feedback item through a view model set as the page's binding context, and lets the
 * user delete it or post a reply. Both button handlers read the feedback id from the view model,
 * disable their button while the request runs, and pass exceptions to the shared handler. A
 * successful delete navigates back one level, and a successful reply reloads the feedback through
 * the view model.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackDetailReplyPage : ContentPage
    {
        FeedbackDetailReplyViewModel _viewModel;

        TALVITIAClient<Feedback> _client;
        public FeedbackDetailReplyPage()
        {
            InitializeComponent();
            // Holding the same instance as the binding context lets the handlers below read the
            // feedback that the bindings display.
            BindingContext = _viewModel = new FeedbackDetailReplyViewModel(this);

            _client = new TALVITIAClient<Feedback>("Feedback");
            // Only on iOS is the Shell back button replaced, with a custom icon and a command that
            // pops one level.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior { Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }), IconOverride = "back.png" });
            }
        }

        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // The confirmation is asked before anything else, so choosing cancel skips the request
            // and leaves the button untouched.
            var confirm = await DisplayAlert("", "是否删除此反馈？", "确定", "取消");
            var btn = sender as Button;
            try
            {
                if (confirm)
                {
                    btn.IsEnabled = false;

                    TALVITIAClient<bool> client = new TALVITIAClient<bool>("Feedback");
                    var result = await client.DeleteAsync(_viewModel._feedback.FeedbackId.ToString());
                    // The button is re-enabled once the server answers, whatever the result;
                    // navigation happens only on true.
                    btn.IsEnabled = true;
                    if (result == true)
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }

        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {

        }

        private async void btnReply_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var model = _viewModel._feedback;
            // Disabling before the prompt blocks repeat taps while the prompt or the request is
            // pending.
            btn.IsEnabled = false;
            var result = await DisplayPromptAsync("", "回复：", "确定", "取消", maxLength: 100);
            // A cancelled prompt returns null, and an empty entry is also skipped; both paths
            // re-enable the button without posting.
            if (!string.IsNullOrEmpty(result) && result != "取消")
            {
                try
                {
                    var flag = await _client.DoPost("DoReply", new Dictionary<string, string> { { "id", model.FeedbackId.ToString() }, { "replydesc", result } });
                    if (flag == true)
                    {
                        // Reloading refreshes the page so the new reply is shown.
                        _viewModel.LoadFeedback();
                        btn.IsEnabled = true;
                    }
                    else
                    {
                        btn.IsEnabled = true;
                        await DisplayAlert("", "回复失败！", "知道了");
                    }
                }
                catch (Exception ex)
                {
                    btn.IsEnabled = true;
                    ExceptionHelper.HandlingExceptions(ex);
                }
            }
            else
            {
                btn.IsEnabled = true;
            }
        }
    }
}
