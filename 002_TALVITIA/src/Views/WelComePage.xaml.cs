/*
 * Welcome page that creates its own view model as the binding context and passes each appearance
 * on to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class WelComePage : ContentPage
   {
        WelComeViewModel _viewModel;
        public WelComePage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new WelComeViewModel();
            // Resets Constants.CurrentFuncID to an empty string every time this page is
            // constructed.
            Constants.CurrentFuncID = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
  
   }



}
