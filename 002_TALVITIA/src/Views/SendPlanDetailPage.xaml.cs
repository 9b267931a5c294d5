using TALVITIA.ViewModels;
using TALVITIA.Models;

using System.Collections.Generic;

using Xamarin.Forms;
using System;
using TALVITIA.Services;

namespace TALVITIA.Views
{
    public partial class SendPlanDetailPage : ContentPage
    {
        SendPlanDetailViewModel _viewModel;

        TALVITIAClient<TALVITIA.Models.SendPlan> _client;

        public SendPlanDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new SendPlanDetailViewModel(this);

            _client = new TALVITIAClient<TALVITIA.Models.SendPlan>("SendPlan");

            // Only iOS gets its own back button, with a command that pops one Shell level. Other
            // platforms keep the default back behaviour.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    })
                    ,
                    IconOverride = "back.png"
                });
            }
        }

        /// <summary>
        /// Every action asks for confirmation first and posts only the plan id. Choosing Cancel
        /// sends nothing.
        /// </summary>
        private async void btnDelete_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否删除当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string rel = await _client.DoPostString("DoDelete", paras);

                // The server reports success as an empty string and otherwise returns the error
                // text, which is appended to the failure message.
                if (rel == "")
                {
                    await DisplayAlert("", "删除成功！", "知道了");
                    // The plan has been deleted, so there is nothing left to reload. The page
                    // leaves instead of refreshing.
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    await DisplayAlert("", "删除失败：" + rel, "知道了");
                }

            }
        }

        private async void btnStop_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否暂停当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string rel = await _client.DoPostString("DoStop", paras);

                if (rel == "")
                {
                    // After a pause, reloading the plan from the server brings the shown state and
                    // buttons up to date without leaving the page.
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "暂停失败！" + rel, "知道了");
                }

            }
        }

        private async void btnContinue_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否继续运行当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string rel = await _client.DoPostString("DoContinue", paras);

                if (rel == "")
                {
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "继续失败！" + rel, "知道了");
                }

            }
        }

        private async void btnNullify_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("销售通", "是否作废当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string rel = await _client.DoPostString("DoNullify", paras);

                if (rel == "")
                {
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "停用失败！" + rel, "知道了");
                }

            }
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            ItemsListView.IsEnabled = false;
            // Setting the threshold to -1 turns off further threshold events, and disabling the
            // list blocks more scrolling while LoadData runs. This keeps one scroll from starting
            // several overlapping loads. Whatever re-enables the list after loading must also
            // restore the threshold, or paging stops.
            _viewModel.RemainingItemsThreshold = -1;

            _viewModel.LoadData();
        }

        private async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            var plan = _viewModel._sendPlan;

            // The product page reads ProductId and FuncId from the query string, so these names
            // must match what that page expects.
            string url = $"{nameof(ProductDetailPage)}?ProductId={plan.ProductId}&FuncId=MA030102";
            await Shell.Current.GoToAsync(url);
        }
    }
}
