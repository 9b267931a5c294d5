/*
 * Verification-code step of login. It binds a view model built with the page, clears
 * Constants.CurrentFuncID and, on iOS, sets a Shell back button that goes up one level. Each time
 * the page appears the view model's OnAppearing runs and the code entry gets focus. The next
 * button is enabled only while exactly four characters are entered.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login2Page : ContentPage
    {
        Login2ViewModel viewModel;

        public Login2Page()
        {
            InitializeComponent();
            BindingContext = viewModel = new Login2ViewModel(this);
            Constants.CurrentFuncID = "";
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();
            txtVerifCode.Focus();
        }

        private void txtVerifCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 验证码为4位
            btnNext.IsEnabled = e.NewTextValue.Length == 4;
        }
    }
}
