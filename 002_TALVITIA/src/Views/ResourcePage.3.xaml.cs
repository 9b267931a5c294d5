using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Util;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    /// <summary>
    /// 搜集资料页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : ContentPage
    {
        public ResourcePage()
        {
            InitializeComponent();

            BindingContext = new ResourceViewModel();
        }

        #region 页面事件
        protected override void OnAppearing()
        {
            var currentPageName = this.GetType().Name; //Page name.
            AnalyticsUtil.TrackPageAppearing(currentPageName);

            var userVm = viewModelLocator.UserViewModel.Value;
            var homeVm = viewModelLocator.HomeViewModel.Value;
            // Coming from another menu resets the home state and hides the track and edit modes;
            // returning while still on this menu keeps them.
            if (!homeVm.SelectedMenu.Equals("mnuResource"))
            {
                homeVm.Clean();

                var vm = viewModelLocator.ResourceViewModel.Value;
                vm.ShowTrack = false;
                vm.ShowEdit = false;
            }

            //Vm默认会保留滚动条位置信息为了其他加载需要
            //但对于这里一定要主动TopToScroll,否则回退回来还会定位最后行
            ItemsListView.TopToScroll();

            // Detach before attaching so repeated appearances leave exactly one handler and one
            // load per threshold hit.
            ItemsListView.RemainingItemsThresholdReached -= ItemsListView_RemainingItemsThresholdReached;
            ItemsListView.RemainingItemsThresholdReached += ItemsListView_RemainingItemsThresholdReached;

            base.OnAppearing();
        }


        /// <summary>
        /// 处理返回前事件
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            var userVm = viewModelLocator.UserViewModel.Value;
            userVm.GoHome();
            // Returning true stops the default back navigation, so back always goes to the home
            // screen instead.
            return true;
        }

        /// <summary>
        /// 获取新增工单
        /// </summary>
        void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            var vm = BindingContext as ResourceViewModel;
            // The event args are passed on as the command parameter.
            vm.RemainingItemsThresholdReachedCommand.Execute(e);
        }

        /// <summary>
        /// 进入搜索界面
        /// </summary>
        async void SearchClicked(object sender, EventArgs e)
        {
            // The search state is prepared before the popup is shown, so the popup opens in search
            // mode.
            viewModelLocator.BrowseKeyAreaPage.Value.Search();

            await Navigation.PushPopupAsync(new BrowseKeyAreaPage());
        }
        #endregion

        void btnFilterClicked(object sender, EventArgs args)
        {
            viewModelLocator.BrowseKeyAreaPage.Value.Filter();
            viewModelLocator.BrowseKeyAreaPage.Value.CheckOnly = false;

            var myKeys = viewModelLocator.BrowseKeyAreaPage.Value.ShowMyCollect();
            // The filter popup opens only when the second value from ShowMyCollect is true;
            // otherwise the back button is unlocked so navigation is not left blocked.
            if (myKeys.Item2)
                Navigation.PushPopupAsync(new BrowseKeyAreaPage());
            else
                ModalStack.BackButtonLocked = false;
        }

        async void btnMyCollected_Clicked(object sender, EventArgs e)
        {
            var vm = viewModelLocator.ResourceViewModel.Value;

            this.TransitionTo(this.MyCollectedResourcePage);
        }

        #region 搜索操作分类查询
        /// <summary>
        /// 搜索分类选择
        /// </summary>
        void PickerClicked(object sender, EventArgs e)
        {
        }
        #endregion

        #region 分类查询操作
        /// <summary>
        /// 点击分类项操作
        /// </summary>
        void GroupItemClicked(object sender, EventArgs e)
        {
        }

        void Lbl_BindingContextChanged(object sender, EventArgs e)
        {
        }

        void lbl_EnableChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region 转发操作
        Command _relayCommand = null;
        /// <summary>
        /// 转发图片、视频或文字信息
        /// </summary>
        public Command RelayCommand
        {
            get
            {
                Command createCommand()
                {
                    return new Command(async (obj) =>
                    {
                        try
                        {
                            // The command parameter must be a ContentView whose BindingContext is
                            // a ResourceURL; any other value throws here, and the exception is
                            // only reported, never shown.
                            var containerView = (ContentView)obj;
                            // Relay is ignored while the view model is busy or waiting, so a tap
                            // during loading opens no popup.
                            if (validEsc(containerView))
                            {
                                var relayReq = (ResourceURL)containerView.BindingContext;
                                await Navigation.PushPopupAsync(new RelayResourcePage(relayReq, true));
                            }
                        }
                        catch (Exception ex)
                        {
                            AnalyticsUtil.TrackException(ex);
                        }
                    });
                }

                // Built once and cached, so every binding to RelayCommand shares the same Command
                // instance.
                return _relayCommand ?? (_relayCommand = createCommand());
            }
        }

        /// <summary>
        /// 检查是否正在操作
        /// </summary>
        bool validEsc(ContentView view)
        {
            // With no ResourceViewModel as binding context there is no busy state to check, so
            // relay is allowed.
            var vm = BindingContext as ResourceViewModel;
            if (vm == null)
                return true;

            return (!vm.IsBusy && !vm.IsWaiting);
        }
        #endregion

        async void NewButtonClicked(object sender, EventArgs e)
        {
        }
    }
}
