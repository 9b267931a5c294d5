/*
 * Code-behind for a registration page that binds a Register3ViewModel (given the page itself) and
 * clears the current function ID. On iOS it swaps the Shell back button for a custom icon that
 * navigates up one route level. When the page appears, focus goes to the password entry.
 */
using TALVITIA.ViewModels;
using System;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register3Page : ContentPage
    {
        public Register3Page()
        {
            InitializeComponent();

            this.BindingContext = new Register3ViewModel(this);
            Constants.CurrentFuncID = "";//置空，便于构造绑定属性CurrentFuncID, 以便追踪当前功能ID。

            // Only iOS gets the custom back behavior, so other platforms keep the default Shell
            // back button.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var backButtonBehavior = new BackButtonBehavior
                {
                    Command = new Command(async () =>//根据左上方的返回按纽指令来执行操作。
            {
                        await Shell.Current.GoToAsync("..");
                    }),

                    IconOverride = "back.png"
                };
                Shell.SetBackButtonBehavior(this, backButtonBehavior);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus is set here rather than in the constructor so that it reapplies each time the
            // page becomes visible.
            txtSetPsw.Focus();

        }


    }
}
