/*
 * Lists the user's service orders in pages and offers delete and pay commands for each order. The
 * constructor loads the first page immediately. LoadData appends one page per call, stores an icon
 * file name in each order's Define1 based on PayState, and switches incremental loading on or off
 * through RemainingItemsThreshold. A confirmed delete posts the order id to "DoDelete" and reloads
 * the list from page 1 when the reply contains the success text. Otherwise the reply is shown to
 * the user as it is.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class MyServiceOrderViewModel : BaseViewModel
    {
        private ServiceOrder _selectedItem;
        private TALVITIAClient<ServiceOrder> _client;
        private MyServiceOrderPage _page;

        public ObservableCollection<ServiceOrder> Items { get; }
        public Command AddClueCommand { get; }
        public Command<ServiceOrder> ItemTapped { get; }
        public Command SendMessageCommand { get; }
        public Command SendRecordCommand { get; }
        public string Key { get; set; }

        public MyServiceOrderViewModel(MyServiceOrderPage page)
        {
            _page = page;
            Items = new ObservableCollection<ServiceOrder>();
            _client = new TALVITIAClient<ServiceOrder>("ServiceOrder");
            ItemTapped = new Command<ServiceOrder>(OnItemSelected);
            btnDelete = new Command<ServiceOrder>(btnDelete_Clicked);
            btnPay = new Command<ServiceOrder>(btnPay_Clicked);
            // -1 keeps incremental loading off until a full page arrives.
            RemainingItemsThreshold = -1;
            ExecuteLoadItemsCommand();
        }

        public Command<ServiceOrder> btnPay { get; }
        private async void btnPay_Clicked(ServiceOrder order)
        {
            // Shows a confirmation dialog for the tapped order.
            await _page.DisplayAlert("", "是否支付此订单？", "支付", "取消");
        }

        public Command<ServiceOrder> btnDelete { get; }
        private async void btnDelete_Clicked(ServiceOrder order)
        {
            var result = await _page.DisplayAlert("", "是否删除此订单？", "确定", "取消");
            if (result)
            {
                // Success is detected by checking whether the reply contains the success text. Any
                // other reply, such as an error message from the server, is shown in an alert.
                var reply = await _client.DoPostString("DoDelete", new Dictionary<string, string>(){ { "id", order.ServiceOrderId } });
                if (reply.Contains("删除成功"))
                {
                    ExecuteLoadItemsCommand();
                }
                else
                {
                    await Shell.Current.DisplayAlert("", reply, "知道了");
                }
            }
        }

        private int pageIndex = 1;
        private int pageSize = 20;

        /// <summary>
        /// Clears the list and restarts from page 1. LoadData is async void and is not awaited, so
        /// this try only catches errors raised before LoadData's first await.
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
            catch (Exception)
            {
            }
        }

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
                // The list is disabled while the page request runs.
                var lvItems = _page.FindByName("ItemsListView") as CollectionView;
                lvItems.IsEnabled = false;
                var items = await _client.GetListByPageAsync(pageIndex, pageSize);
                lvItems.IsEnabled = true;

                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Define1 carries the status icon name: "complete.png" when PayState
                        // equals the success text exactly, and "error.png" for any other value,
                        // including null.
                        if (item.PayState == "支付成功")
                        {
                            item.Define1 = "complete.png";
                        }
                        else
                        {
                            item.Define1 = "error.png";
                        }
                        Items.Add(item);
                    }

                }

                // A page shorter than pageSize ends incremental loading, and ShowNoData is raised
                // only if no orders were loaded at all. A full page of 20 advances pageIndex and
                // sets the threshold to 0 so the next page can be loaded.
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

        public ServiceOrder SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // OnItemSelected currently has an empty body, so selecting an order only updates
                // SelectedItem.
                OnItemSelected(value);
            }
        }

        private void OnItemSelected(ServiceOrder item)
        {
        }
    }
}
