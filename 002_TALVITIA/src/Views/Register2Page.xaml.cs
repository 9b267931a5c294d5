/*
 * Second registration step page: it binds to a Register2ViewModel built with the page itself,
 * forwards OnAppearing to it, focuses the verification-code entry and enables Next only for a
 * four-character code.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register2Page : ContentPage
    {
        Register2ViewModel viewModel;

        public Register2Page()
        {
            InitializeComponent();
            // The field and BindingContext hold one instance, so OnAppearing notifies the same
            // object the XAML bindings use.
            BindingContext = viewModel = new Register2ViewModel(this);
            Constants.CurrentFuncID = "";

            // Only on iOS, the back button gets a custom icon and navigates one level up through
            // Shell's ".." route.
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
            // Exactly four characters enables Next; three or five disable it again.
            if (e.NewTextValue.Length == 4)     //验证码
            {
                btnNext.IsEnabled = true;

            }
            else
            {
                btnNext.IsEnabled = false;
            }
        }
    }
}
