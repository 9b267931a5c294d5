/*
 * Loads the "all" log records from the server into Items twenty at a time, and gives each row a
 * command that opens an SMS popup for its mobile number. ExecuteLoadItemsCommand clears Items and
 * returns to page one, then LoadData appends the current page and sets RemainingItemsThreshold to
 * say whether the CollectionView may ask for the next one. LoadData finds controls on the page by
 * name, so the LogPage passed in must define refView and ItemsListView.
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
    /// Shell navigation copies the FuncId query parameter into the inherited FuncId property.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class LogViewModel : BaseViewModel
    {
        private TALVITIAClient<Log> _client;
        private int remainingItemsThreshold;
        private LogPage _page;
        public ObservableCollection<TALVITIA.Models.Log> Items { get; }
        public string Key { get; set; }
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }
        int pageIndex = 1;
        int pageSize = 20;
        public LogViewModel(LogPage page)
        {
            _page = page;
            Items = new ObservableCollection<Log>();
            _client = new TALVITIAClient<Log>("Log");
            // The value -1 turns off the CollectionView's remaining-items event until a full first
            // page shows that more may exist.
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
        /// The single number goes into a list because SendSmsPage takes a list of recipients. The
        /// page is then pushed as a popup over the current page.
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
                // Clearing Items and resetting pageIndex together keeps a reload from appending
                // duplicates of page one.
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
                // The refresh view and the list are disabled around this await, so the user cannot
                // start a second load while one is pending.
                var items = await _client.GetListByWhereAsync("all", pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;             
                foreach (var item in items)
                {
                    Items.Add(item);
                }
                // A short page means the end was reached. With pageSize 20, a reply of 7 items
                // sets -1 and stops further loads. A full reply of 20 moves pageIndex from 1 to 2
                // and sets 0, so reaching the last row requests page 2.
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
