/*
 * Code-behind for a product detail page that shares one view model between its bindings and its
 * button handlers. Edit opens the create page for the current product; delete asks for
 * confirmation, then calls the product client and goes back if the call reports success.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class ProductDetailPage : ContentPage
    {
        private ProductDetailViewModel _viewModel;

        public ProductDetailPage()
        {
            InitializeComponent();
            // The handlers read the current product through _Product on this field.
            this.BindingContext = _viewModel = new ProductDetailViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior { Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }), IconOverride = "back.png" });
            }
        }
    
        async void btnEdit_Clicked(object sender, EventArgs e)
        {
            // A ProductId of 42 gives "CreateProductPage?FuncId=MA030101&ProductID=42".
            await Shell.Current.GoToAsync(string.Format("{0}?FuncId=MA030101&ProductID={1}", nameof(CreateProductPage), _viewModel._Product.ProductId));
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            if (await this.DisplayAlert("", "是否删除此广告？", "确定", "取消"))
            {
                TALVITIAClient<bool> talvitiaClient = new TALVITIAClient<bool>("Product");
                // If DeleteAsync returns false, the page stays open and no message is shown.
                if (await talvitiaClient.DeleteAsync(_viewModel._Product.ProductId.ToString()))
                {
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            // Runs on every appearance, so the product reloads whenever the page is shown again.
            _viewModel.LoadProduct();
        }
    }
}
