using Xamarin.Forms;

namespace TALVITIA
{
    /// <summary>
    /// Shell shown to signed-in users: one tab per granted main function.
    /// </summary>
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
