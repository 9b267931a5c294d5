/*
 * Code-behind for a registration page that creates its view model, passing the page in, and binds
 * the page to it. On iOS it replaces the shell back button with an icon that navigates one level
 * up. A change of the province picker's selection calls LoadCity on the view model.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register4Page : ContentPage
    {
        private Register4ViewModel viewModel;

        public Register4Page()
        {
            InitializeComponent();
            // The same instance goes into the field and the binding context, so the picker handler
            // below acts on the bound view model.
            BindingContext = viewModel = new Register4ViewModel(this);

            //IOS内置的返回按钮箭头太大了，在这里替换掉箭头图像
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = ImageSource.FromFile("back.png")
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void txtProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This runs on every SelectedIndexChanged event of the picker, including changes set
            // from code.
            viewModel.LoadCity();
        }

    }
}
