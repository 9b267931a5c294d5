/*
 * Builds the page from XAML, binds it to a WorkViewModel given this page, and forwards each
 * appearance to that view model.
 */
using TALVITIA.ViewModels;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class WorkPage : ContentPage
    {
        WorkViewModel _viewModel;
        public WorkPage()
        {
            InitializeComponent();
            // Also kept in a field, so OnAppearing reaches the view model without casting
            // BindingContext.
            BindingContext = _viewModel = new WorkViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
