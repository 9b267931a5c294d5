using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourceDetailPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor; all content and behavior are defined in the paired XAML.
        /// </summary>
        public ResourceDetailPage()
        {
            // Must run first: it builds the XAML tree and assigns named elements.
            InitializeComponent();
        }
    }
}
