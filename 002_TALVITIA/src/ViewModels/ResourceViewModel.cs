/*
 * Backs a searchable, paged list of resources. The constructor wires the commands, decides from
 * Constants.Funcs whether call buttons show, and loads page 1 through OnAppearing.
 * ExecuteLoadItemsCommand resets the list, and LoadData appends one page from the Resource client
 * using Key as the search term. After a successful page, LoadData calls OnAppOpenScreen, which may
 * show a splash popup. Selecting a resource navigates to ResourceDetailPage with its ResId and
 * company name.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using TALVITIA.Models;
using TALVITIA.Views;
using TALVITIA.Services;
using TALVITIA.Core;
using System.Linq;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Plugin.Settings;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace TALVITIA.ViewModels
{
    public class ResourceViewModel : BaseViewModel
    {
        #region 变量
        private bool isWaiting;
        Resource _selectedItem;
        TALVITIAClient<Resource> _client;
        private string key;
        private int remainingItemsThreshold;
        ResourcePage _page;
        #endregion

        #region 构造函数
        public ResourceViewModel(ResourcePage page)
        {
            _page = page;
            Items = new ObservableCollection<Resource>();
            _client = new TALVITIAClient<Resource>("Resource");
            ItemTapped = new Command<Resource>(OnItemSelected);
            // Starts at -1 so incremental loading stays off until LoadData has seen a full page.
            RemainingItemsThreshold = -1;
            btnCall = new Command<Resource>(btnCall_Clicked);
            btnSendSms = new Command<Resource>(btnSendSms_Clicked);

            // IsWaiting starts true. LoadData sets it back to false on success, on a null result
            // and on error.
            IsWaiting = true;
            if (Constants.Funcs.ContainsKey("MA0102"))
            {
                IsShowCall = true;
            }
            else
            {
                IsShowCall = false;
            }
            OnAppearing();
        }
        #endregion

        #region 显示启动画面
        /// <summary>
        /// Returns at once after the stored flag has been seen as "true". When there is no
        /// OpenScreenKey it does nothing.
        /// </summary>
        public async void OnAppOpenScreen()
        {
            if (isAppOpenScreen == true)
            {
                return;
            }

            if (Constants.CurrentAppInfo.OpenScreenKey != null)
            {
                // The splash shows until storage holds "true" under OpenScreenKey. This method
                // does not set that flag itself, and isAppOpenScreen stays false after the popup,
                // so each load checks again.
                if (StoreHelper.Get(Constants.CurrentAppInfo.OpenScreenKey) != "true")
                {
                    await PopupNavigation.Instance.PushAsync(new OpenScreenPage(Constants.CurrentAppInfo.OpenScreenImage, Constants.CurrentAppInfo.OpenScreenKey));

                    // 当有了新启动画面的时候，删除老的缓存信息
                    if (Constants.CurrentAppInfo.OldOpenScreenKey != null && StoreHelper.Get(Constants.CurrentAppInfo.OldOpenScreenKey) != null)
                    {
                        // The old key is removed only when a new splash is actually shown and a
                        // value is still stored under the old key.
                        StoreHelper.Remove(Constants.CurrentAppInfo.OldOpenScreenKey);
                    }
                }
                else
                {
                    isAppOpenScreen = true;
                }
            }
        }
        #endregion

        #region 属性
        /// 加载状态
        public bool IsWaiting
        {
            get { return isWaiting; }
            set { SetProperty(ref isWaiting, value); }
        }
        private bool isAppOpenScreen;

        /// 显示拨打按钮
        private bool isShowCall;
        public bool IsShowCall
        {
            get => isShowCall;
            set => SetProperty(ref isShowCall, value);
        }

        /// 回拨电话
        public Command<Resource> btnCall { get; }
        private void btnCall_Clicked(Resource v)
        {
            Call(v.ResId, null, _page);
        }

        /// 发送短信
        public Command<Resource> btnSendSms { get; }
        private void btnSendSms_Clicked(Resource v)
        {
            SendSms(v.ResId);
        }

        /// 没有数据
        private bool shownodata;
        public bool ShowNoData
        {
            get => shownodata;
            set => SetProperty(ref shownodata, value);
        }

        /// 对象列表数据源
        public ObservableCollection<Resource> Items { get; }
        /// 选中项时绑定属性
        public Command<Resource> ItemTapped { get; }
        /// 搜索关键字
        public string Key
        {
            get => key;
            set { SetProperty(ref key, value); }
        }
        /// 每次加载总数设置
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set { SetProperty(ref remainingItemsThreshold, value); }
        }
        #endregion

        #region 加载数据
        int pageIndex = 1;
        int pageSize = 20;
        /// 加载数据
        public void ExecuteLoadItemsCommand()
        {
            try
            {
                // ShowNoData, the list and pageIndex are all reset before LoadData reads them.
                ShowNoData = false;
                IsWaiting = true;
                Items.Clear();
                pageIndex = 1;
                // LoadData is async void, so the scroll to the first item (index 0, no group) runs
                // before the new page arrives. IsBusy is also cleared while the request is still
                // pending.
                LoadData();
                (_page.FindByName("ItemsListView") as CollectionView).ScrollTo(0, -1, ScrollToPosition.Start, true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void LoadData()
        {
            try
            {
                // An empty or null Key is sent as the literal "Nothing", so the request always
                // carries a non-empty filter.
                string queryKey = "Nothing";
                if (!string.IsNullOrEmpty(Key))
                {
                    queryKey = Key;
                }
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                var result = await _client.GetListByWhereAsync(queryKey, pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                // On a null result the method returns early. ShowNoData stays false from the
                // reset, the threshold is not changed and OnAppOpenScreen is not called.
                if (result == null)
                {
                    IsWaiting = false;
                    return;
                }
                else
                {
                    foreach (var item in result)
                    {
                        Items.Add(item);
                    }
                }
                // Uses the same paging rule as the feedback lists. With pageSize 20, a page of 20
                // advances pageIndex and sets the threshold to 0. A page of 7 sets it to -1, and
                // if the list is then empty ShowNoData is set.
                if (result.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        this.ShowNoData = true;
                    }
                }
                else
                {
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                }
                if (!string.IsNullOrEmpty(Key))
                {
                    // Runs only for a non-empty search; what LoadQueryKey does is up to the page.
                    _page.LoadQueryKey();
                }
                IsWaiting = false;
                OnAppOpenScreen();

            }
            catch (Exception ex)
            {
                // On failure the waiting state is cleared and the page itself is re-enabled before
                // the shared handler runs.
                this.IsWaiting = false;
                _page.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// CompanyName is URL-encoded so that spaces, &amp; or ? in it do not break the query.
        /// ResId is the value ResourceDetailViewModel parses to load the record and its persons.
        /// </summary>
        private async void OnItemSelected(Resource item)
        {
            if (item == null)
                return;

            // This will push the ResourceDetailPage onto the navigation stack
            await Shell.Current.GoToAsync($"ResourceDetailPage?CompanyName={UrlEncoder.Default.Encode(item.CompanyName)}&FuncId=MA0101&ResId={item.ResId.ToString()}");

        }

        /// 页面重载时
        public void OnAppearing()
        {
            // Its setter calls OnItemSelected, which ignores null, so clearing the selection here
            // does not navigate.
            SelectedItem = null;
            ExecuteLoadItemsCommand();
        }

        #endregion

        public Resource SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Every assignment calls OnItemSelected, even when SetProperty sees no change, so
                // setting the same item again navigates again.
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

    }
}
