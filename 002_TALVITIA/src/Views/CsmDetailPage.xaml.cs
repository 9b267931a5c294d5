using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Models;
using TALVITIA.Services;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmDetailPage : TabbedPage
    {
        private CsmDetailViewModel _viewModel;

        public CsmDetailPage()
        {
            InitializeComponent();

            // The view model receives this page.
            BindingContext = _viewModel = new CsmDetailViewModel(this);

            if (Device.RuntimePlatform == Device.iOS)
            {
                CustomerDetailPage.IconImageSource = "basic.png";
                ContactRecordPage.IconImageSource = "record.png";
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS, the Shell back button is replaced with a custom icon whose command pops
                // one level through the ".." route.
                Shell.SetBackButtonBehavior(this,
                new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");

                    }),
                    IconOverride = "back.png"
                });
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("", "是否删除当前客户？\n删除后不可恢复！", "确定", "取消"))
            {
                // The same prompt is shown a second time, and both must be accepted before
                // anything is deleted. Cancelling either one leaves the customer untouched.
                if (await DisplayAlert("", "是否删除当前客户？\n删除后不可恢复！", "确定", "取消"))
                {
                    TALVITIAClient<bool> client = new TALVITIAClient<bool>("Customer");
                    // The page navigates back only when DeleteAsync returns true. On false, the
                    // page stays open with no message.
                    if (await client.DeleteAsync(_viewModel.CusId))
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }


    }
}
