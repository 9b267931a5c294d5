/*
 * Code-behind for a login page that sets up its view model, clears the shared function ID,
 * replaces the iOS back button with an icon that navigates up one Shell level, opens the agreement
 * and privacy pages, and focuses the mobile field whenever the page appears.
 */
using System;
using Xamarin.Forms;
using TALVITIA.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login1Page : ContentPage
    {
        public Login1Page()
        {
            InitializeComponent();

            BindingContext = new Login1ViewModel(this);
            // Runs on every construction, so any previously set function ID is reset.
            Constants.CurrentFuncID = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Used to hide the back button text
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        // ".." navigates back one level in the Shell navigation stack.
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                    });
            }
        }

        /// <summary>
        /// 服务条款
        /// </summary>
        private void btnSA_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync(nameof(ServiceAgreementPage));
        }

        /// <summary>
        /// 隐私政策
        /// </summary>
        private void btnPP_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync(nameof(PrivacyPolicyPage));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page becomes visible, including when returning from the agreement
            // pages.
            txtMobile.Focus();
        }

    }
}
