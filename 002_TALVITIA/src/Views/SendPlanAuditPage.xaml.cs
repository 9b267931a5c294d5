using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using TALVITIA.Models;

namespace TALVITIA.Views
{
    public partial class SendPlanAuditPage : TabbedPage
    {
        private SendPlanAuditViewModel _viewModel;
        /// <summary>
        /// Created in the constructor but not read again in this page.
        /// </summary>
        private TALVITIAClient<SendPlan> _client = null;

        public SendPlanAuditPage()
        {
            InitializeComponent();

            //  連線服務
            _client = new TALVITIAClient<SendPlan>("SendPlan");

            //切換DataContext
            BindingContext = _viewModel = new SendPlanAuditViewModel(this);

            //處理IOS的返回圖檔可能不見的問題,直接利用iOS的返回系統處理
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS the back button is replaced with an icon override whose command navigates
                // up one level with "..".
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forwards the appearing event so the view model can load its data.
            _viewModel.OnAppearing();
        }

        private void refView_Refreshing(object sender, EventArgs e)
        {
            // Both the refresh view and the list are disabled before loading so the user cannot
            // start a second load on this tab meanwhile.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // Setting the threshold to -1 stops RemainingItemsThresholdReached from firing again
            // while this page of data loads, so one scroll cannot queue duplicate loads.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private void refView1_Refreshing(object sender, EventArgs e)
        {
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand1();
        }

        private void ItemsListView1_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            _viewModel.RemainingItemsThreshold1 = -1;
            _viewModel.LoadData1();
        }
    }
}
