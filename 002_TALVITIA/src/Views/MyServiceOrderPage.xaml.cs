/*
 * Binds the page to a view model that receives the page itself, gives iOS a custom back button,
 * and on reaching the list's threshold disables the list and asks the view model for more data.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class MyServiceOrderPage : ContentPage
    {
        MyServiceOrderViewModel _viewModel;

        public MyServiceOrderPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new MyServiceOrderViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                BackButtonBehavior behavior = new BackButtonBehavior();
                behavior.Command = new Command(async () =>
                {
                    // The ".." route pops one level of Shell navigation.
                    await Shell.Current.GoToAsync("..");
                });
                behavior.IconOverride = "back.png";
                Shell.SetBackButtonBehavior(this, behavior);
            }
        }


        void ItemsListView_RemainingItemsThresholdReached(System.Object sender, System.EventArgs e)
        {
            ItemsListView.IsEnabled = false;

            // A threshold of -1 turns off further threshold events, so this load cannot be started
            // again while it runs.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }
    }
}
