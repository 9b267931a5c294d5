using System;
using System.Collections.Generic;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Core;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanDetailAuditPage : ContentPage
    {
        private SendPlanDetailAuditViewModel _viewModel;
        private TALVITIAClient<SendPlan> _client;
        public SendPlanDetailAuditPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new SendPlanDetailAuditViewModel(this);
            _client = new TALVITIAClient<SendPlan>(nameof(SendPlan));

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }

        }

        void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // The list stays disabled during the load; nothing here re-enables it.
            ItemsListView.IsEnabled = false;

            // A threshold of -1 stops further threshold events, so one scroll cannot start
            // overlapping loads while this one runs.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        async void btnAgree_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            // The prompt is prefilled with the message text and limited to 104 characters;
            // whatever the approver leaves there is sent as the opinion.
            string answer = await this.DisplayPromptAsync("", "请确认短信内容：", "确定", "取消", null, 104, null, currentSendPlan.MessageText);
            // A cancelled prompt returns null and an empty entry returns "", so approval needs
            // some non-empty text.
            if (string.IsNullOrEmpty(answer)) return;
            // Input that exactly equals the cancel label is also treated as cancelling.
            if (answer == "取消") return;

            try
            {
                var json = await _client.DoPostString("DoAgree", new Dictionary<string, string> { { "id", currentSendPlan.PlanId.ToString() }, { "opinion", answer } });
                // The server reports success with an empty reply; any other text is the failure
                // reason and is shown as-is.
                if (string.IsNullOrEmpty(json))
                    await this._viewModel.LoadSendPlan();
                else
                    await this.DisplayAlert("", "审批失败！\n" + json, "知道了");
            }
            catch (Exception ex)
            {
                // On an exception the plan is not reloaded, so the page keeps showing its previous
                // state.
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        async void btnDisagree_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            // The rejection reason starts empty and is capped at 100 characters.
            string answer = await this.DisplayPromptAsync("", "请输入审批不通过原因：", "确定", "取消", null, 100, null, "");
            if (string.IsNullOrEmpty(answer)) return;
            if (answer == "取消") return;

            try
            {
                var json = await _client.DoPostString("DoDisagree", new Dictionary<string, string> { { "id", currentSendPlan.PlanId.ToString() }, { "opinion", answer } });
                if (string.IsNullOrEmpty(json))
                    await this._viewModel.LoadSendPlan();
                else
                    await this.DisplayAlert("", "审批失败！" + json, "知道了");
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            var uri = $"{nameof(ProductDetailPage)}?ProductId={currentSendPlan.ProductId}&FuncId=MA030102";
            await Shell.Current.GoToAsync(uri);
        }

    }
}
