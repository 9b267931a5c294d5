/*
 * Builds a page whose view model receives the page itself as its binding context, and on iOS gives
 * it a custom Shell back button.
 */
using System;
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register5Page : ContentPage
    {
        Register5ViewModel viewModel;

        public Register5Page()
        {
            InitializeComponent();
            BindingContext = viewModel = new Register5ViewModel(this);

            // Only iOS gets the override; other platforms keep Shell's default back button. The
            // ".." route pops one level of navigation, and the icon is shown in place of the
            // standard arrow.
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
        }
    }
}
