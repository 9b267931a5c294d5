/*
 * Shows one feedback entry through a FeedbackDetailViewModel and lets the user delete it or append
 * a note to it through clients for the "Feedback" server resource. Both actions read the entry
 * from the view model's _feedback field. A successful delete returns to the previous Shell page,
 * while a successful append has the view model reload the entry.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackDetailPage : ContentPage
    {
        /// <summary>
        /// 属性绑定类
        /// </summary>
        ViewModels.FeedbackDetailViewModel _viewModel;
       
        /// <summary>
        /// 反馈操作服务端客户端类
        /// </summary>
        TALVITIAClient<Feedback> _client;
        
        /// <summary>
        /// 页面构造函数
        /// </summary>
        public FeedbackDetailPage()
        {
            InitializeComponent();

            //数据上下文
            this.BindingContext = _viewModel = new ViewModels.FeedbackDetailViewModel(this);

            //反馈操作服务端客户端类
            _client = new TALVITIAClient<Feedback>("Feedback");

            // Only iOS gets the custom back button, whose command goes up one Shell level with the
            // relative route "..".
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                //自定义导航栏按钮事件
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        #region 删除反馈
        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the confirm button, so cancelling skips the
            // delete.
            if (await this.DisplayAlert("", "是否删除此反馈？", "确定", "取消"))
            {
                var client = new TALVITIAClient<bool>("Feedback");
                // If this call returns false, the page simply stays open with no message.
                if (await client.DeleteAsync(_viewModel._feedback.FeedbackId.ToString()))
                {
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
        }
        #endregion

        #region 补充反馈
        private async void btnFeedback_Clicked(object sender, EventArgs e)
        {
            var feedback = _viewModel._feedback;

            var val = await this.DisplayPromptAsync("", "补充：", "确定", "取消", maxLength: 100);
            // Cancelling the prompt gives null, so it fails the empty check, and typing the
            // literal cancel text also skips the post.
            if (!string.IsNullOrEmpty(val) && val != "取消")
            {
                try
                {
                    // Sends the id and the entered text as fields to the DoFeedback action.
                    if (await _client.DoPost("DoFeedback", new Dictionary<string, string>
                    {
                        { "id",feedback.FeedbackId.ToString()},
                        { "feedbackinfo",val}
                    }))
                    {
                        // Reloads the entry so the appended text appears.
                        _viewModel.LoadFeedback();
                    }
                    else
                    {
                        await this.DisplayAlert("", "补充失败！", "知道了");
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps exceptions from leaving the async void handler, which
                    // has no caller to catch them.
                    ExceptionHelper.HandlingExceptions(ex);
                }
            }
        }
        #endregion
    }
}
