/*
 * Code-behind for a registration page: it binds a view model that is given the page itself, resets
 * the shared current function ID, replaces the back button on iOS with one that navigates up one
 * level, and sends two button clicks to the agreement and policy pages.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALVITIA.Services;
using TALVITIA.ViewModels;

using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register1Page : ContentPage
    {
        private Register1ViewModel viewModel;

        public Register1Page()
        {
            InitializeComponent();

            // The same instance is kept in the field and used as the binding source.
            BindingContext = viewModel = new Register1ViewModel(this);
            
            Constants.CurrentFuncID = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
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
            // Focus is set each time the page appears, including on returning from the pages
            // opened by the two buttons below.
            txtMobile.Focus();
        }

        private void btnSA_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync("ServiceAgreementPage");
        }
        private void btnPP_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync("PrivacyPolicyPage");
        }
    }
}
