/*
 * Builds the menu from the function entries whose FuncId is "MA05" plus two more characters, with
 * one button per entry in FuncId order. Each button keeps its entry in BindingContext. A click on
 * the MA0509 entry logs out after confirmation. Any other click navigates to the entry's page.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    public partial class MyPage : ContentPage
    {
		TALVITIAClient<object> _client = null;
        public MyPage()
        {
			_client = new TALVITIAClient<object>("Login");
			InitializeComponent();
			BindingContext = new MyViewModel();


            LoadMenu();
		}

        void LoadMenu()
        {
            // The length check keeps only direct children. For example, "MA0501" passes, but
            // "MA05" and "MA050101" do not.
            var queryMenus = Constants.Funcs.Values.Where(m => m.FuncId.StartsWith("MA05") && m.FuncId.Length == 6).OrderBy(r => r.FuncId).ToList();
            foreach (var menu in queryMenus)
            {
                Button bt = new Button() { Text = menu.FuncName, BindingContext = menu };
                // MA0509 is the logout entry that Button_Clicked checks for, so it is drawn
                // differently from the rest.
                if (menu.FuncId == "MA0509")
                {
                    bt.Margin = 10;
                    bt.CornerRadius = 23;
                }
                else
                {
                    bt.BackgroundColor = Color.White;
                    bt.TextColor = Color.Black;
                }
                bt.Clicked += Button_Clicked;
                myMenu.Children.Add(bt);
            }
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			Shell.SetTabBarIsVisible(Shell.Current, true);
			// Shown on every appearance, so a name saved on MyInfoPage is on the menu when it comes back.
			txtUserName.Text = Constants.CurrentLoginInfo.UserName;
		}

        async void Button_Clicked(object sender, EventArgs e)
        {
            var fun = (sender as Button).BindingContext as Func;
            if (fun.FuncId == "MA0509")
            {
                if (await DisplayAlert("", "是否退出当前账号？", "退出", "取消"))
                {
                    // The command is set before the awaited call so that request goes out as a
                    // logout. AppLogout runs only once the request finishes.
                    Constants.CurrentLoginInfo.Command = "LogOut";
                    await _client.DoLoginAsync();
                    Constants.AppLogout();
                }
            }
            else if (!string.IsNullOrEmpty(fun.PageUrl))
            {
                // For example, PageUrl "a" and FuncId "MA0502" give "a?FuncId=MA0502".
                await Shell.Current.GoToAsync($"{fun.PageUrl}?FuncId={fun.FuncId}");
            }
        }
    }
}
