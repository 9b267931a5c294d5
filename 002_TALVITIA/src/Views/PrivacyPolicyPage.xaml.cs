/*
 * Sets up a content page whose toolbar item opens a remote PDF document, and on iOS replaces the
 * Shell back button with one that goes back one page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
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
            // The open task is not awaited, so the handler returns at once.
            Launcher.OpenAsync("https://www.docs-host.example/pp.pdf");
        }
    }
}
