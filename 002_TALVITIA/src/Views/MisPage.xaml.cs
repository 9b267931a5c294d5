/*
 * Builds a menu of buttons from the entries in Constants.Funcs whose id starts with "MA06" and is
 * exactly six characters long, ordered by id. Each button carries its entry, and clicking one
 * navigates through Shell to that entry's page, passing the id as a query parameter. The tab bar
 * is shown each time the page appears.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MisPage : ContentPage
    {
        private TALVITIAClient<dynamic> _client = new TALVITIAClient<dynamic>("Login");
        public MisPage()
        {
            InitializeComponent();
            LoadMenu();
        }

        private void LoadMenu()
        {
            // The length check keeps ids like "MA0601" but skips longer ones like "MA060101".
            foreach (var item in Constants.Funcs.Values.Where(m => m.FuncId.StartsWith("MA06") && m.FuncId.Length == 6).OrderBy(r => r.FuncId).ToList())
            {
                var button = new Button { Text = item.FuncName };
                // Storing the entry here lets the one shared click handler get it back from the
                // sender.
                button.BindingContext = item;
                button.BackgroundColor = Color.White;
                button.TextColor = Color.Black;
                button.Clicked += Button_Clicked;
                myMenu.Children.Add(button);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // turn on TabBar display.
            Shell.SetTabBarIsVisible(Shell.Current, true);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as Models.Func;
            // An entry with no PageUrl still gets a button, but clicking it does nothing.
            if (!string.IsNullOrEmpty(item.PageUrl))
            {
                await Shell.Current.GoToAsync($"{item.PageUrl}?FuncId={item.FuncId}");
            }
        }
        
    }
}
