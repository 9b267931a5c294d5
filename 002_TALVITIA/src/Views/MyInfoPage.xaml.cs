using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfoPage : ContentPage
    {
        MyInfoViewModel _viewModel;

        public MyInfoPage()
        {
            InitializeComponent();
            // The view model receives the page itself and also serves as the binding context.
            BindingContext = _viewModel = new MyInfoViewModel(this);

            // Only iOS gets a custom back button, and its command navigates up one level with
            // "..", replacing the default back action.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }

        /// <summary>
        /// Picking a province reloads the city list, and picking a city reloads the districts.
        /// </summary>
        private void txtProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            _viewModel.LoadCity();
        }

        private void txtCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            _viewModel.LoadDistrict();
        }
    }
}
