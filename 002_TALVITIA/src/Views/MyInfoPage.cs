using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class MyInfoPage : ContentPage
    {
    }
}
