/*
 * Code-behind for a user list page: it creates a UserViewModel bound to this page and turns
 * refresh, scrolling, picker, filter and rich-only toggle events into reloads on that view model.
 * Each reload path first disables the refresh view and the list. Mobile numbers from the selected
 * rows are passed to a popup SMS page.
 */
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class UserPage : ContentPage {

        UserViewModel _viewModel;

        public UserPage()
        {
            InitializeComponent();
            // The view model receives the page itself, and that one instance serves as the binding
            // context and as the target of every handler below.
            BindingContext = _viewModel = new UserViewModel(this);

            // Only on iOS is the Shell back button replaced, using a custom icon and a command
            // that navigates up one level with "..".
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png",
                });
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's OnAppearing runs after the base call, each time the page appears.
            _viewModel.OnAppearing();

        }
        private void refView_Refreshing(object sender, System.EventArgs e)
        {
            // Both controls are disabled before the reload so that another pull or tap cannot
            // start a second load while this one runs.
            this.refView.IsEnabled = false;
            this.ItemsListView.IsEnabled = false;

            _viewModel.ExecuteLoadItemsCommand();


        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, System.EventArgs e)
        {

            this.refView.IsEnabled = false;
            this.ItemsListView.IsEnabled = false;


            _viewModel.RemainingItemsThreshold = -1;//重置待加载界面长度，防止重入
            _viewModel.LoadData();
        }

        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.refView.IsEnabled = false;
            this.ItemsListView.IsEnabled = false;

            // A picker change reloads the list through the same path as pull-to-refresh.
            _viewModel.ExecuteLoadItemsCommand();
        }

        private async void btnBatchSendSms_Clicked(object sender, System.EventArgs e)
        {
           // The method returns silently when nothing is selected.
           if (ItemsListView.SelectedItems ==null || ItemsListView.SelectedItems.Count <= 0)
            {
                return;
            }
           

            System.Collections.Generic.List<string> MobileList = new System.Collections.Generic.List<string>();
            foreach (var item in ItemsListView.SelectedItems)
            {
                MobileList.Add((item as Models.User).Mobile);
            }
            if (MobileList.Count == 0)
            {
                await Shell.Current.DisplayAlert("", "请选择要要发送短信的用户", "知道了");
                return;
            }
            // The collected numbers go to SendSmsPage, which is shown as a popup over this page.
            await PopupNavigation.Instance.PushAsync(new SendSmsPage(MobileList));
        }

        private void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           

        }

        private void btnRich_Clicked(object sender, System.EventArgs e)
        {
            // The button label doubles as the filter state. "仅有钱" means OnlyRich is off, so a
            // click turns it on and relabels the button "查所有". The other label turns it off again,
            // and both branches reload with the new flag.
            if (this.btnRich.Text == "仅有钱")
            {
                _viewModel.OnlyRich = true;
                this.refView.IsEnabled = false;
                this.ItemsListView.IsEnabled = false;


                _viewModel.ExecuteLoadItemsCommand();
                this.btnRich.Text = "查所有";

            }
            else
            {
                _viewModel.OnlyRich = false;

                this.refView.IsEnabled = false;
                this.ItemsListView.IsEnabled = false;


                _viewModel.ExecuteLoadItemsCommand();
                this.btnRich.Text = "仅有钱";

            }
        }

        private async void btnFilter_Clicked(object sender, System.EventArgs e)
        {
            // When the prompt returns empty or the literal cancel text, QueryKey stays unchanged
            // and no reload happens.
            string strFilter = await DisplayPromptAsync("", "请输入用户名或手机号：", "确定", "取消", maxLength: 104);
            if (string.IsNullOrEmpty(strFilter) == false && strFilter != "取消")
            {
                _viewModel.QueryKey = strFilter;
                this.refView.IsEnabled = false;
                this.ItemsListView.IsEnabled = false;

                _viewModel.ExecuteLoadItemsCommand();
            }
        }
    }
}
