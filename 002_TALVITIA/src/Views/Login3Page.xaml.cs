/*
 * Password step of login. It binds a view model built with the page, clears
 * Constants.CurrentFuncID, and on iOS replaces the Shell back button with a back.png icon that
 * goes up one level. Each time the page appears it puts focus on txtChkPsw.
 */
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login3Page : ContentPage
    {
        public Login3Page()
        {
            InitializeComponent();
            BindingContext = new Login3ViewModel(this);
            Constants.CurrentFuncID = "";
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png",
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtChkPsw.Focus();
        }
    }
}
