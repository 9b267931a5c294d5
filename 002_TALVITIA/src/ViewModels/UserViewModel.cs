/*
 * Backs a filterable, paged list of users with per-user actions. The constructor starts LoadItems,
 * which fetches the filter options and selects a leading catch-all entry in each filter; LoadData
 * does nothing until both selections exist. LoadData builds a '#'-joined query from the two filter
 * texts, the OnlyRich flag and the query key, then appends one page to Items, advancing pageIndex
 * only after a full page. The row commands send an SMS through a popup, delete a user, or add an
 * amount from 1 to 500. Delete and add both reload from page 1 when they succeed.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class UserViewModel : BaseViewModel
    {
        TALVITIAClient<User> _client;
        private int pageIndex = 1;
        private int pageSize = 20;
        private int remainingItemsThreshold;
        UserPage _page;

        public ObservableCollection<User> Items { get; }
        public ObservableCollection<Item> Versions { get; }
        public ObservableCollection<Item> MobileOSs { get; }
        public string Key { get; set; }

        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }

        string querykey = "all";

        public UserViewModel(UserPage page)
        {
            _page = page;
            Items = new ObservableCollection<User>();
            _client = new TALVITIAClient<User>("User");

            // Starts with incremental loading off; it turns on only after LoadData receives a full
            // page.
            RemainingItemsThreshold = -1;

            btnSendSms = new Command<User>(btnSendSms_Clicked);
            btnDelete = new Command<User>(btnDelete_Clicked);
            btnAddMoney = new Command<User>(btnAddMoney_Clicked);

            Versions = new ObservableCollection<Item>();
            MobileOSs = new ObservableCollection<Item>();

            LoadItems();
        }

        public ObservableCollection<User> SelectedUsers
        {
            get => selectedUsers;
            set => SetProperty(ref selectedUsers, value);
        }

        private Item version;
        public Item AppVersion
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        private Item mobileos;
        public Item MobileOS
        {
            get => mobileos;
            set => SetProperty(ref mobileos, value);
        }


        /// <summary>
        /// Not awaited by the constructor, so the filters may still be null when data is first
        /// requested. All options come from one request: items with Id 0 fill Versions and items
        /// with Id 1 fill MobileOSs. Each list starts with a catch-all entry, which becomes the
        /// selection.
        /// </summary>
        async void LoadItems()
        {
            TALVITIAClient<Item> client = new TALVITIAClient<Item>("User");
            var items = await client.GetItemAsync("GetItems", new Dictionary<string, string>());

            var versionItems = items.Where(m => m.Id == 0).ToList();
            Versions.Add(new Item { Id = 0, Text = "全部" });
            AppVersion = Versions[0];
            foreach (var m in versionItems)
            {
                Versions.Add(new Item { Id = m.Id, Text = m.Text });
            }
            var osItems = items.Where(m => m.Id == 1).ToList();
            MobileOSs.Add(new Item { Id = 1, Text = "全部" });
            MobileOS = MobileOSs[0];
            foreach (var m in osItems)
            {
                MobileOSs.Add(new Item { Id = m.Id, Text = m.Text });
            }
        }


        #region 按钮点击
        public Command<User> btnSendSms { get; }
        private async void btnSendSms_Clicked(User user)
        {
            List<string> mobileList = new List<string>();
            mobileList.Add(user.Mobile);
            // The popup receives a list holding only this user's mobile number.
            await PopupNavigation.Instance.PushAsync(new SendSmsPage(mobileList));
        }

        public Command<User> btnDelete { get; }
        private async void btnDelete_Clicked(User user)
        {
            bool result = await _page.DisplayAlert("", "是否删除当前用户？", "确定", "取消");
            if (result)
            {
                var reply = await _client.DoPostString("DoDelete", new Dictionary<string, string> { { "id", user.UserId.ToString() } });
                // Success is judged by the reply text containing a fixed success phrase; any other
                // reply is shown to the user as is.
                if (reply.Contains("删除成功"))
                    ExecuteLoadItemsCommand();
                else
                    await Shell.Current.DisplayAlert("", reply, "知道了");
            }
        }

        public Command<User> btnAddMoney { get; }
        public async void btnAddMoney_Clicked(User user)
        {
            var result = await _page.DisplayPromptAsync("赠送云豆", "请输入云豆数量：", "确定", "取消", null, 3, Keyboard.Numeric, "");
            // Input is limited to 3 numeric characters, and only a converted value from 1 to 500
            // is sent; anything else does nothing.
            if (ConvertHelper.ToInt(result) > 0 && ConvertHelper.ToInt(result) <= 500)
            {
                if (await _client.DoPost("AddMoney", new Dictionary<string, string> { { "userid", user.UserId.ToString() }, { "money", ConvertHelper.ToInt(result).ToString() } }))
                    ExecuteLoadItemsCommand();
                else
                    await Shell.Current.DisplayAlert("", "加云豆出错", "知道了");
            }
        }
        #endregion

        /// <summary>
        /// Unlike the feedback list, this sets no empty-state flag. LoadData is not awaited, so
        /// IsBusy is cleared as soon as the first request starts.
        /// </summary>
        public void ExecuteLoadItemsCommand()
        {

            try
            {
                Items.Clear();
                pageIndex = 1;
                LoadData();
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

        private bool onlyrich = false;
        private ObservableCollection<User> selectedUsers;

        /// <summary>
        /// OnlyRich and QueryKey are stored without change notification; they only take effect on
        /// the next LoadData.
        /// </summary>
        public bool OnlyRich
        {
            get => onlyrich;
            set
            {
                onlyrich = value;
            }
        }

        public string QueryKey
        {
            get => querykey;
            set
            {
                querykey = value;
            }
        }

        public async void LoadData()
        {
            try
            {
                // Returns quietly until LoadItems has set both filter selections.
                if (version == null || mobileos == null)
                    return;
                // E.g. version text V, OS text O, OnlyRich off and the default key give
                // "V#O#0#all". Any multi-selection is then cleared, and the refresh view and list
                // stay disabled while the request runs.
                var queryStr = string.Format("{0}#{1}#{2}#{3}", version.Text, mobileos.Text, OnlyRich ? "1" : "0", querykey);
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).SelectedItems.Clear();
                var items = await _client.GetListByWhereAsync(queryStr, pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;
                foreach (var item in items)
                {
                    Items.Add(item);
                }
                // With pageSize 20, receiving 20 items advances to page 2 and sets the threshold
                // to 0, so the list asks for more at its last row. Receiving fewer than 20 sets it
                // to -1 and stops further page loads.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    return;
                }
                else
                {
                    pageIndex++;
                    RemainingItemsThreshold = 0;

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        public void OnAppearing()
        {

        }
    }
}
