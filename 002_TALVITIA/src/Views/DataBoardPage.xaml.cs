/*
 * Binds the data board page to a view model that is given the page. On iOS it replaces the Shell
 * back button with a back.png icon that navigates up one level.
 */
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataBoardPage : ContentPage
    {
        public DataBoardPage()
        {
            InitializeComponent();
            BindingContext = new DataBoardViewModel(this);
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }
        }
    }
}
