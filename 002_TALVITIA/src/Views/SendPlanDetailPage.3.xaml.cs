using TALVITIA.Models;
using TALVITIA.ViewModels;
using TALVITIA.Views;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class SendPlanDetailPage : ContentPage
    {
        /// <summary>
        /// Page takes its view model from the caller instead of creating one.
        /// </summary>
        public SendPlanDetailPage(SendPlanDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
            // View model holds a back-reference to this page.
            viewModel.Page = this;
        }
    }
}
