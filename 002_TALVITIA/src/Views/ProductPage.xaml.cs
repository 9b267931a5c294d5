/*
 * Product page code-behind. It binds a view model that is given the page and sets the iOS back
 * button. The view model's OnAppearing runs each time the page appears, and pulling refView to
 * refresh reloads the items.
 */
using System;
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductPage : ContentPage
    {
        ProductViewModel _viewModel;

        public ProductPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ProductViewModel(this);
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        void refView_Refreshing(object sender, EventArgs e)
        {
            // The load is called directly as a method, not through the command object.
            _viewModel.ExecuteLoadItemsCommand();
        }
    }
}
