/*
 * Builds a page bound to a view model that is given the page itself, and forwards each appearance
 * of the page to that view model.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class WechatPayPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so OnAppearing reaches the view model without casting BindingContext.
        /// </summary>
        WechatPayViewModel _viewModel;
        public WechatPayPage()
        {
            InitializeComponent();
            BindingContext =_viewModel= new WechatPayViewModel(this);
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
            // Runs on every appearance, after the base handler, not only on first creation.
            _viewModel.OnAppearing();
        }
    }
}
