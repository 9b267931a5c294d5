/*
 * Payment page code-behind. Its view model is created without a reference to the page, and on iOS
 * the Shell back button is replaced as on the other pages. The view model's OnAppearing runs after
 * the base handler each time the page is shown.
 */
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        PaymentViewModel _viewModel;

        public PaymentPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new PaymentViewModel();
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
            _viewModel.OnAppearing();
        }
    }
}
