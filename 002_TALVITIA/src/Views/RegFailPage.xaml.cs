/*
 * Shows a list of log entries whose loading and paging live in a view model. Pull-to-refresh and
 * reaching the list's remaining-items threshold both disable the refresh view and the list before
 * asking the view model to load, and nothing on this page turns them back on. The mobile numbers
 * of the selected entries are passed to a popup for sending SMS.
 */
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegFailPage : ContentPage
    {
        RegFailViewModel _viewModel;
        public RegFailPage()
        {
            // The view model is assigned before InitializeComponent, so XAML bindings see it from
            // the start; it also gets a reference to the page.
            BindingContext = _viewModel = new RegFailViewModel(this); 
            InitializeComponent();
            // Only on iOS is back navigation replaced, by a Shell route ".." that goes up one
            // level and shows a custom icon.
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


        private void refView_Refreshing(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;      
            // A threshold of -1 turns off further threshold events in Xamarin.Forms collection
            // views, so LoadData is not requested again while this load runs.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private async void btnBatchSendSms_Clicked(object sender, EventArgs e)
        { 
            // With no selection, the click does nothing.
            if(ItemsListView.SelectedItems != null && ItemsListView.SelectedItems.Count >0)
            { 
                List<string> MobileList = new List<string> { };
                foreach (var item in ItemsListView.SelectedItems)
                {
                    MobileList.Add((item as Models.Log).Mobile);
                }
                if (MobileList.Count == 0)
                {
                    await Shell.Current.DisplayAlert("", "请选择要要发送短信的用户", "知道了");
                    return;
                }      
                // The popup opens with animation and gets every collected number, duplicates
                // included.
                await PopupNavigation.Instance.PushAsync(new SendSmsPage(MobileList), true);
            }
        }
    }
}
