/*
 * Code-behind for a log list page. It binds a LogViewModel that is given the page itself and
 * passes appearance on to it. Pull-to-refresh and reaching the end of the list both disable the
 * refresh view and the list before asking the view model for data. A button sends the selected
 * entries' mobile numbers to an SMS popup.
 */
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    public partial class LogPage : ContentPage
    {
        LogViewModel _viewModel;

        public LogPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new LogViewModel(this);

            // Only iOS gets a custom back button, which goes up one level with the "back.png"
            // icon.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }
         protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }

        //下拉刷新
        private void refView_Refreshing(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            this.ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        //下拉到最下方重新获取数据
        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            this.ItemsListView.IsEnabled = false;
            // A threshold of -1 stops the list from raising this event again while more data
            // loads.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();

        }


        //批量发送短信通知
        private async void btnBatchSendSms_Clicked(object sender, EventArgs e)
        {
            // With no selection, this returns silently and shows no alert.
            if (ItemsListView.SelectedItems == null || ItemsListView.SelectedItems.Count <= 0)
            {
                return;
            }

            List<string> mobileList = new List<string>();
            foreach (var item in ItemsListView.SelectedItems)
            {
                mobileList.Add((item as Log).Mobile);
            }

            if (mobileList.Count == 0)
            {
                await Shell.Current.DisplayAlert("", "请选择要要发送短信的用户", "知道了");
                return;
            }
            await PopupNavigation.Instance.PushAsync(new SendSmsPage(mobileList));
        }
        
    }
}
