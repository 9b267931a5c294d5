/*
 * Code-behind for the shell shown while no user is logged in; AppLogout installs it as the main
 * page.
 */
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA
{
    public partial class AppShellNotLogin:Shell
    {
        public AppShellNotLogin()
        {
            InitializeComponent();
           
        }
        private void Shell_Appearing(object sender, EventArgs e)
        {
        }
    }
}
