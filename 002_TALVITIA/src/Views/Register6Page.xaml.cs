/*
 * Page whose constructor loads its XAML layout, then binds it to a new view model that also
 * receives the page itself.
 */
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register6Page : ContentPage
    {
        Register6ViewModel viewModel;

        public Register6Page()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the binding context reaches the controls just
            // created; the field keeps the view model reachable from code-behind.
            BindingContext = viewModel = new Register6ViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
