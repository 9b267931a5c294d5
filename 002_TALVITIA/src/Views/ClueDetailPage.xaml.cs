using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Services;
using Plugin.ImageEdit;
using Plugin.Media;
using TALVITIA.Models;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClueDetailPage : ContentPage
    {
        /// <summary>
        /// Sets no BindingContext; whoever creates the page must assign a ClueDetailViewModel,
        /// which the compiled XAML bindings expect.
        /// </summary>
        public ClueDetailPage()
        {
            InitializeComponent();
        }
    }
}
