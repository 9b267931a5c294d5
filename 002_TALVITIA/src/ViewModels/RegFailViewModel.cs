/*
 * Works like the general log list but asks the server for "fail" records. The results are appended
 * to Items in pages of twenty, and each row can open an SMS popup addressed to its mobile number.
 * A reset clears the list and returns to page one. Each fetch disables the page's refView and
 * ItemsListView controls until the reply arrives, and the page size of the reply decides whether
 * scrolling may trigger another fetch.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// The FuncId query parameter from Shell navigation is assigned to the inherited FuncId
    /// property.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class RegFailViewModel : BaseViewModel
    {
        private TALVITIAClient<Log> _client;
        private int remainingItemsThreshold;
        private RegFailPage _page;
        public ObservableCollection<TALVITIA.Models.Log> Items { get; }
        public string Key { get; set; }
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }
        int pageIndex = 1;
        int pageSize = 20;
        public RegFailViewModel(RegFailPage page)
        {
            _page = page;
            Items = new ObservableCollection<Log>();
            _client = new TALVITIAClient<Log>("Log");
            // Paging starts switched off (-1) and is enabled only after a full page has arrived.
            RemainingItemsThreshold = -1;
            btnSendSms = new Command<Log>(btnSendSms_Clicked);
        }
        private ObservableCollection<Log> selectedLogs;
        public ObservableCollection<Log> SelectedLogs
        {
            get => selectedLogs;
            set => SetProperty(ref selectedLogs, value);
        }
        public Command<Log> btnSendSms { get; }
        /// <summary>
        /// Sends to one recipient: the row's Mobile value is the only entry in the list given to
        /// SendSmsPage.
        /// </summary>
        private async void btnSendSms_Clicked(Log log)
        {
            var itemsSend = new List<string>();
            itemsSend.Add(log.Mobile);
            await PopupNavigation.Instance.PushAsync(new SendSmsPage(itemsSend));
        }
        public void ExecuteLoadItemsCommand()
        {
            try
            {
                Items.Clear();
                // Page one is requested again after Items is emptied, so a pull-to-refresh
                // rebuilds the list instead of extending it.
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
        public async void LoadData()
        {
            try
            {
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                // The "fail" filter selects which log records the server returns. The page number
                // and size come from the paging fields.
                var items = await _client.GetListByWhereAsync("fail", pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;

                foreach (var item in items)
                {
                    Items.Add(item);
                }
                // With pageSize 20, a full page of 20 advances pageIndex and sets 0 so the next
                // page loads at the end of the list. A page of 3 sets -1, and no further request
                // is made.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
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
            IsBusy = true;
        }
    }
 
}
