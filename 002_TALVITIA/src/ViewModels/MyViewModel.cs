/*
 * Opens the function page for a tapped menu entry, passing that function's id along.
 */
using TALVITIA.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    public class MyViewModel : BaseViewModel
    {
        public MyViewModel()
        {
            Title = "我的";

            MenuCommand = new Command(OnMenuClicked);
        }

        public ICommand MenuCommand { get; }

        private async void OnMenuClicked(object obj)
        {
            // 跳转到对应菜单的功能页面
            var func = (obj as MenuItem).BindingContext as Func;
            // Entries with an empty PageUrl do nothing. Otherwise FuncId is appended as a query
            // value, which QueryProperty pages read.
            if (!string.IsNullOrEmpty(func.PageUrl))
                await Shell.Current.GoToAsync(func.PageUrl + "?FuncId=" + func.FuncId);
        }
    }
}
