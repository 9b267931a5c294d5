using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TALVITIA.Views
{
    public partial class AddCustomerPage : ContentPage
    {
        AddCustomerViewModel _viewModel;
        public AddCustomerPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new AddCustomerViewModel();

            // Only iOS gets the custom back button; ".." pops one level in the Shell route.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        /// <summary>
        /// Keeps the alias copying the name only while it is empty or still equals the previous
        /// name text. Once the user types a different alias, it no longer matches OldTextValue and
        /// stops being overwritten.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(_viewModel.CusAlias) || _viewModel.CusAlias == e.OldTextValue)
            {
                _viewModel.CusAlias = e.NewTextValue;
            }
        }
    }
}
