/*
 * Code-behind for a Xamarin.Forms page that binds to a new view model it creates itself and, on
 * iOS only, swaps the Shell back button for a custom icon that navigates up one level.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TALVITIA.Views
{
    public partial class CreateCustomerPersonPage : ContentPage
    {

        CreateCustomerPersonViewModel _viewModel = default;
        public CreateCustomerPersonPage()
        {
            InitializeComponent();
            // The field and the binding context hold the same instance.
            this.BindingContext = _viewModel = new CreateCustomerPersonViewModel();
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                // The ".." route pops back one level; other platforms keep Shell's default back
                // button.
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }
    }
}
