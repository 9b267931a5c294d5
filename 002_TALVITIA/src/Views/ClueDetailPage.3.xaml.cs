using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClueDetailPage : ContentPage
    {
        /// <summary>
        /// Layout, bindings and the call/SMS commands all come from the compiled XAML.
        /// </summary>
        public ClueDetailPage()
        {
            // Must run first so named elements like gvComType exist before use.
            InitializeComponent();
        }
    }
}
