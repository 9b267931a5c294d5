/*
 * Drives a page with two paged feedback lists: entries awaiting a reply (Items, filter key
 * "waitaudit") and replied entries (Items1, filter key "audited"). Each list has its own page
 * counter, empty flag, threshold and busy flag. ExecuteLoadItemsCommand and
 * ExecuteLoadItemsCommand1 reset a list to page 1 and start its loader. LoadData and LoadData1
 * append one page from the shared Feedback client and decide whether more pages remain. Tapping an
 * entry navigates to the detail reply page with its FeedbackId.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty("FuncId", "FuncId")]
    [QueryProperty("Key", "Key")]
    public class FeedbackReplyViewModel : BaseViewModel
    {
        #region 变量
        TALVITIAClient<Feedback> _client;
        FeedbackReplyPage _page;
        #endregion

        #region 按钮加载
        /// 列表选择
        public Command<Feedback> ItemTapped { get; }
        /// 搜索关键字
        public string Key { get; set; }
        /// 未处理状态无数据绑定
        private bool shownodata;
        public bool ShowNoData
        {
            get => shownodata;
            set { SetProperty(ref shownodata, value); }
        }
        /// 已回复状态没有默认展示数据绑定
        private bool shownodata1;
        public bool ShowNoData1
        {
            get => shownodata1;
            set { SetProperty(ref shownodata1, value); }
        }
        /// 未处理反馈列表加载项数
        int pageIndex = 1;
        int pageSize = 20;
        /// 已回复反馈列表加载项数
        int pageIndex1 = 1;
        int pageSize1 = 20;
        #endregion

        #region 属性
        #region 未回复
        /// 未回复列表数据源
        public ObservableCollection<Feedback> Items { get; }
        /// 未回复列表加载项数
        private int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set { SetProperty(ref remainingItemsThreshold, value); }
        }

        /// <summary>
        /// Resets the unreplied list and starts loading page 1. LoadData is async void, so the
        /// finally block clears IsBusy once the request is under way, not when it completes.
        /// </summary>
        public void ExecuteLoadItemsCommand()
        {
            try
            {
                ShowNoData = false;
                Items.Clear();
                pageIndex = 1;
                LoadData();
            }
            catch (Exception exception)
            {
                Core.ExceptionHelper.HandlingExceptions(exception);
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
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                // The refresh view and the list are disabled while the request is pending, so no
                // second pull or tap can start during it.
                var result = await _client.GetListByWhereAsync("waitaudit", pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                // A null result leaves the list as it was, keeps ShowNoData false and does not
                // change the threshold.
                if (result == null)
                {
                    ShowNoData = false;
                    return;
                }
                else
                {
                    foreach (var item in result)
                    {
                        Items.Add(item);
                    }
                    // A short page means no more data. With pageSize 20, pages of 20, 20 and 5
                    // items move pageIndex from 1 to 2 to 3. The 5-item page then sets the
                    // threshold to -1, which on a CollectionView turns off the remaining-items
                    // event. A full page advances pageIndex and sets the threshold to 0, so the
                    // next scroll to the end asks for more.
                    if (result.Count() < pageSize)
                    {
                        // ShowNoData is set only when the whole list is empty after a short page,
                        // such as a first page of 0 items. An empty later page keeps the earlier
                        // items and shows no empty message.
                        if (Items.Count() == 0)
                        {
                            ShowNoData = true;
                        }
                        RemainingItemsThreshold = -1;
                    }
                    else
                    {
                        pageIndex++;
                        RemainingItemsThreshold = 0;
                    }
                }


            }
            catch (Exception exception)
            {
                Core.ExceptionHelper.HandlingExceptions(exception);
            }
        }
        #endregion

        #region 已回复
        /// 已回复列表绑定属性
        public ObservableCollection<Feedback> Items1 { get; }
        /// 已处理上拉加载长度
        private int remainingItemsThreshold1;
        public int RemainingItemsThreshold1
        {
            get => remainingItemsThreshold1;
            set { SetProperty(ref remainingItemsThreshold1, value); }
        }
        /// 已回复列表加载中
        private bool isBusy1;
        public bool IsBusy1
        {
            get { return isBusy1; }
            set { SetProperty(ref isBusy1, value); }
        }

        /// <summary>
        /// Does the same reset as ExecuteLoadItemsCommand, but for the replied list and its own
        /// flags.
        /// </summary>
        public void ExecuteLoadItemsCommand1()
        {
            try
            {
                ShowNoData1 = false;
                Items1.Clear();
                pageIndex1 = 1;
                LoadData1();
                // LoadData1 returns at its first pending await, so this line usually runs before
                // the result arrives. LoadData1 then sets the final threshold.
                RemainingItemsThreshold1 = 0;

            }
            catch (Exception exception)
            {
                Core.ExceptionHelper.HandlingExceptions(exception);
            }
            finally
            {
                IsBusy1 = false;
            }
        }

        public async void LoadData1()
        {
            try
            {
                (_page.FindByName("refView1") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView1") as CollectionView).IsEnabled = false;
                // Replied entries use the "audited" filter key and their own page counter, so
                // paging one list does not move the other.
                var result = await _client.GetListByWhereAsync("audited", pageIndex1, pageSize1);
                (_page.FindByName("refView1") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView1") as CollectionView).IsEnabled = true;
                if (result == null)
                {
                    ShowNoData1 = false;
                    return;
                }
                else
                {
                    foreach (var item in result)
                    {
                        Items1.Add(item);
                    }
                    if (result.Count() < pageSize1)
                    {
                        if (Items1.Count() == 0)
                        {
                            ShowNoData1 = true;
                        }
                        RemainingItemsThreshold1 = -1;
                    }
                    else
                    {
                        pageIndex1++;
                        RemainingItemsThreshold1 = 0;
                    }
                }

            }
            catch (Exception exception)
            {
                Core.ExceptionHelper.HandlingExceptions(exception);
            }
        }
        #endregion

        /// <summary>
        /// Sets both busy flags. The two Execute methods clear them again in their finally blocks.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
            IsBusy1 = true;
        }

        /// <summary>
        /// Null taps are ignored. FuncId gets "01" appended in the query, so FuncId "AB" is sent as
        /// "AB01". FeedbackId arrives in FeedbackDetailReplyViewModel, whose setter starts the
        /// detail load.
        /// </summary>
        private async void OnItemSelected(Feedback item)
        {
            if (item == null)
                return;

            // This will push the FeedbackDetailReplyPage onto the navigation stack
            await Shell.Current.GoToAsync($"{nameof(FeedbackDetailReplyPage)}?FeedbackId={item.FeedbackId}&FuncId={FuncId}01");

        }
        #endregion

        /// <summary>
        /// Both loaders share one Feedback client. Items and Items1 are created once and afterwards
        /// only cleared, so bindings to them stay valid.
        /// </summary>
        public FeedbackReplyViewModel(FeedbackReplyPage page)
        {
            _page = page;
            Items = new ObservableCollection<Feedback>();
            Items1 = new ObservableCollection<Feedback>();
            _client = new TALVITIAClient<Feedback>("Feedback");
            ItemTapped = new Command<Feedback>(OnItemSelected);
        }
    }
}
