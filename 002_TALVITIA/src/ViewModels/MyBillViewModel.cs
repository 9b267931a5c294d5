/*
 * Lists the user's bills one month at a time, with a month picker and a total for the selected
 * month. The constructor builds BillMonths, covering the current year up to the current month plus
 * the two previous full years, newest first. OnAppearing selects the first month on the first
 * visit and calls ExecuteLoadItemsCommand on later visits. That method fetches the month total,
 * resets paging and calls LoadData. LoadData appends one page of bills and uses
 * RemainingItemsThreshold to switch incremental loading on after a full page and off after a short
 * one.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class MyBillViewModel : BaseViewModel
    {
        private Bill _selectedItem;
        private TALVITIAClient<Bill> _client;
        private MyBillPage _page;
        private Item selectBillMonth;
        private string totalAmount;

        public ObservableCollection<Bill> Items { get; }
        public Command AddClueCommand { get; }
        public Command<Bill> ItemTapped { get; }
        public Command SendMessageCommand { get; }
        public Command SendRecordCommand { get; }
        public string Key { get; set; }
        /// <summary>
        /// Set while ExecuteLoadItemsCommand is running, so that a second call made at the same
        /// time returns without starting another load.
        /// </summary>
        public bool isLoadData = false;
                

        public MyBillViewModel(MyBillPage page)
        {
            _page = page;
            Items = new ObservableCollection<Bill>();
            _client = new TALVITIAClient<Bill>("Bill");
            BillMonths = new List<Item>();
            
            ItemTapped = new Command<Bill>(OnItemSelected);
            // -1 keeps incremental loading off until LoadData receives a full page.
            RemainingItemsThreshold = -1;
            LoadBillMonths();
        }

        public Item SelectBillMonth { get => selectBillMonth; set => SetProperty(ref selectBillMonth, value); }
        public string TotalAmount { get => totalAmount; set => SetProperty(ref totalAmount, value); }

        /// <summary>
        /// Builds the month list newest first. In March, for example, it holds 3 entries for this
        /// year and 12 for each of the two previous years, 27 in all. Each entry's Id holds the
        /// year, and its Text holds the year and the two-digit month.
        /// </summary>
        private void LoadBillMonths()
        {
            int year = DateTime.Now.Year;
            while (year > DateTime.Now.Year - 3)
            {
                int month = (year == DateTime.Now.Year ? DateTime.Now.Month : 12);
                while (month > 0)
                {
                    BillMonths.Add(new Item() { Id = year, Text = $"{year:0000}年{month:00}月" });
                    month--;
                }
                year--;
            }
        }

        public async void ExecuteLoadItemsCommand()
        {
            // Checked outside the try, so a call that returns here leaves the running load's flag.
            if (isLoadData) return;
            try
            {
                ShowNoData = false;
                isLoadData = true;
                // Returning here still runs the finally block, which clears the flag again.
                if (selectBillMonth == null) return;
                TotalAmount = await _client.GetString(selectBillMonth.Text);
                Items.Clear();
                pageIndex = 1;
                // LoadData is async void and is not awaited, so the finally block clears
                // isLoadData once the request has started, not after the page has arrived.
                LoadData();
            }
            catch (Exception)
            {
            }
            finally
            {
                isLoadData = false;
            }
        }

        public List<Item> BillMonths { get; }

        private int pageIndex = 1;
        private int pageSize = 20;

        private int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get { return remainingItemsThreshold; }
            set { SetProperty(ref remainingItemsThreshold, value); }
        }

        private bool shownodata;
        public bool ShowNoData
        {
            get { return shownodata; }
            set { SetProperty(ref shownodata, value); }
        }

        public async void LoadData()
        {
            try
            {
                if (selectBillMonth == null) return;
                var lvItems = _page.FindByName("ItemsListView") as CollectionView;
                lvItems.IsEnabled = false;
                // The list is disabled while the request runs, so the user cannot interact with
                // half-loaded data.
                var items = await _client.GetListByWhereAsync(selectBillMonth.Text, pageIndex, pageSize);
                lvItems.IsEnabled = true;

                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // A zero amount is set to null before the item is added to Items.
                        if (item.Amount == 0)
                        {
                            item.Amount = null;
                        }
                        Items.Add(item);
                    }

                }

                // A short page means there is nothing more to fetch, so incremental loading is
                // turned off. ShowNoData is raised only if the month has no bills at all. For
                // example, receiving 20 items advances pageIndex to 2 and enables loading, while
                // receiving 7 items stops it.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        ShowNoData = true;
                    }
                }
                else
                {
                    this.pageIndex = this.pageIndex + 1;
                    RemainingItemsThreshold = 0;
                }

            }
            catch (Exception exception)
            {
                ExceptionHelper.HandlingExceptions(exception);
            }
        }

        /// <summary>
        /// Clears any selection. On the first visit it only selects the newest month and does not
        /// call ExecuteLoadItemsCommand from here; on later visits it reloads the selected month.
        /// </summary>
        public void OnAppearing()
        {
            SelectedItem = null;
            if (selectBillMonth == null)
            {
                SelectBillMonth = BillMonths[0];
            }
            else
            {
                ExecuteLoadItemsCommand();
            }
        }

        public Bill SelectedItem
        {
            get => _selectedItem;
            set
            {
                // OnItemSelected currently has an empty body, so selecting an item only updates
                // the property.
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        private void OnItemSelected(Bill item)
        {
        }
    }
}
