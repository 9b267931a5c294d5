using TALVITIA.Models;
using TALVITIA.ViewModels;
using TALVITIA.Views.Base;
using TALVITIA.Views.Login;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : ContentPage
    {
        readonly ResourceViewModel viewModel;

        public ResourcePage()
        {
            InitializeComponent();

            viewModel = new ResourceViewModel();                      
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {                                    
            NoDataShow();
        }
        
        private async void NoDataShow()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!viewModel.IsWaiting)
                {
                    viewModel.ShowNoData = viewModel.Items.Count == 0;
                    viewModel.IsWaiting = false;
                }

            });
        }

        /// <summary>
        /// 筛选项初始化
        /// </summary>
        /// <returns></returns>
        private async Task FilterInitAsync()
        {
            filterView show = new filterView();
            viewModel.filterConditionList = show.conditionList;            
        }

        private async Task TableBinding()
        {            
            try
            {
                if (!viewModel.IsBusy)
                {
                    viewModel.IsBusy = true;
                    viewModel.IsWaiting = true;
                    viewModel.ShowNoData = false;

                    viewModel.Items.Clear();
                    await FilterInitAsync();
                    await viewModel.LoadDataAsync();

                    NoDataShow();
                }
            }
            catch (Exception e)
            {
                Log.Error("客户资源 - TableBinding ", e);
                viewModel.IsBusy = false;
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        void refView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.IsBusy != true)
                {
                    TableBinding();
                }
            }
            catch (Exception ec)
            {
                Log.Error("客户资源 - refView_Refreshing", ec);
            }
            finally
            {
                refView.IsRefreshing = false;
            }
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
#if DEBUG
            Debug.WriteLine("########################## ItemsListView_RemainingItemsThresholdReached");
#endif
            ReLoad();
        }

        /// <summary>
        /// 加载更多列表数据（更新已获取的列表数据）
        /// </summary>
        private async void ReLoad()
        {
            if (viewModel.ReLoadFlag)
            {
#if DEBUG
                Debug.WriteLine("########################## ReLoad.");
#endif            
                await viewModel.ReLoad();
                NoDataShow();
            }            
        }

        private async void btnFilter_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.IsBusy != true)
                {                    
                    FilterPage filterPage = new FilterPage();
                    filterPage.callback += FilterCallbackAsync;
                    await PopupNavigation.PushAsync(filterPage);                 

                    async Task FilterCallbackAsync(object source, bool close)
                    {
                        if (close)
                        {
#if DEBUG
                            Debug.WriteLine("BtnQuery callback, do some query method.");
#endif
                            await PopupNavigation.PopAsync();                          
                            TableBinding();   //客户管理页需要刷新
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                Log.Error("客户资源 - btnFilter_Clicked", ec);
            }
        }

        /// <summary>
        /// 返回按钮控制
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            return BackButtonSet(true);
        }
        /// <summary>
        /// SearchBar回车搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar bar = (SearchBar)sender;
            string input = bar.Text;
            if (input != null && input.Length > 0)
            {
                DateTime dateTimeNow = DateTime.Now;
                if (dateTimeNow.ToLongTimeString().ToString() == viewModel.SearchButtonPressedTime.ToLongTimeString().ToString())
                {
                }
                else
                {
                    TableBinding();
                    viewModel.SearchButtonPressedTime = dateTimeNow;
                }

                Device.BeginInvokeOnMainThread(() => { bar.Unfocus(); });
            }
        }
        /// <summary>
        /// iosSearchView输入查询关键字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iosSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchBar bar = (SearchBar)sender;
            if (string.IsNullOrEmpty(e.NewTextValue) && (!string.IsNullOrEmpty(e.OldTextValue)))
            {                
                TableBinding();
            }
            else if (bar.Text != null && bar.Text.Length > 0 && e.NewTextValue == e.OldTextValue)
            {
                TableBinding();
            }
        }

        async void btnCollectAll_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.IsBusy != true)
                {
                    viewModel.IsBusy = true;
                    viewModel.IsWaiting = true;
                    viewModel.ShowNoData = false;

                    await viewModel.CollectAllEnterpriseByFilter();
                    TableBinding();

                    PopupNavigation.PushAsync(new PromptPage("已成功关注"));
                    await PopupNavigation.PopAsync();  
                }                
            }
            catch (Exception ec)
            {
                Log.Error("客户资源 - btnCollectAll_Clicked ", ec);
            }
            finally
            {
                viewModel.IsBusy = false;
                viewModel.IsWaiting = false;
            }
        }

        private async void btnMyCollected_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.IsBusy != true)
                {
                    viewModel.IsBusy = true;

                    viewModel.Key = ""; //将查询关键字清空

                    MyCollectPage myCollectPage = new MyCollectPage();
                    await Navigation.PushAsync(myCollectPage);

                    viewModel.IsBusy = false;
                }
            }
            catch (Exception ec)
            {
                Log.Error("客户资源 - btnCollectAll_Clicked ", ec);
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }
    }
}
