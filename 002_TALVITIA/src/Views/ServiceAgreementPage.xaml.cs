/*
 * Sets up a content page whose toolbar item hands a remote PDF address to the system launcher; on
 * iOS only, a back button with its own icon runs the Shell route "..", one page back.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    
    public partial class ServiceAgreementPage : ContentPage
    {
        public ServiceAgreementPage()
        {
            InitializeComponent();
            // Other platforms keep the default Shell back behaviour.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync("https://www.docs-host.example/sa.pdf");
        }
    }
}
