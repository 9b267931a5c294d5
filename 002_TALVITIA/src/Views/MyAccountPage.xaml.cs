/*
 * Account screen bound to a view model that receives the page itself; each appearance is passed on
 * to it, and on iOS the Shell back button goes up one level with a custom icon.
 */
using System;
using Xamarin.Forms;
using TALVITIA.ViewModels;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    public partial class MyAccountPage : ContentPage
    {
        private MyAccountViewModel _viewModel;

        public MyAccountPage()
        {
            InitializeComponent();
            // The field holds the same instance as BindingContext, so OnAppearing reaches the
            // bound view model.
            BindingContext = _viewModel = new MyAccountViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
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
    }
}
