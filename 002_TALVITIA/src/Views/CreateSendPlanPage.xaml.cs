using TALVITIA.Models;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSendPlanPage : ContentPage
    {
        CreateSendPlanViewModel _viewModel;

        public CreateSendPlanPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new CreateSendPlanViewModel(this);
            // 仅IOS平台需要添加
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
            // Replaces the Shell back button so its tap pops one level with ".." and shows the
            // back.png icon.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        private async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            Product Item = _viewModel.SelectedProduct;

            // Navigates by the registered route name; the query keys ProductId and FuncId must
            // match the properties the detail page receives. This dereferences SelectedProduct
            // without a check, so a product must be chosen first.
            await Shell.Current.GoToAsync($"{nameof(ProductDetailPage)}?ProductId={Item.ProductId}&FuncId=MA030102");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after base.OnAppearing so the view model reloads its data each time the page is
            // shown.
            _viewModel.OnAppearing();
        }

        private void btnCreateDemo_Clicked(object sender, EventArgs e)
        {
            // Overwrites any text already in ProductDesc with the sample message built from the
            // logged-in company name and mobile number.
            _viewModel.ProductDesc = $"{Constants.CurrentLoginInfo.CompanyName}诚邀合作伙伴！核心优势：①畅销产品，利润丰厚；②区域保护政策保障权益；③运营培训+动销支持。立即致电：{Constants.CurrentLoginInfo.Mobile}（微信同号），抢占商机！";
        }
    }
}
