/*
 * Drives the customer list page. LoadData fetches customers from the server 20 at a time into
 * Items. RemainingItemsThreshold turns the list's incremental loading on while full pages keep
 * arriving and off once a short page marks the end, and ExecuteLoadItemsCommand restarts from page
 * 1. Selecting or tapping a customer opens the detail page with its id and name. Other commands
 * delete a customer, start an SMS send plan for one customer, add a lead, or open the send-plan
 * list.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class CsmViewModel : BaseViewModel
    {
        /// <summary>
        /// One client shared by every LoadData call for this page.
        /// </summary>
        TALVITIAClient<Customer> _client;
        CsmPage _page;

        public CsmViewModel(CsmPage page)
        {
            _page = page;
            Items = new ObservableCollection<Customer>();
            _client = new TALVITIAClient<Customer>("Customer");
            SendRecordCommand = new Command(async () => await SendRecord());
            AddClueCommand = new Command(async () => await AddClue());
            ItemTapped = new Command<Customer>(OnItemSelected);
            btnDelete = new Command<Customer>(btnDelete_Clicked);
            btnSendSms = new Command<Customer>(btnSendSms_Clicked);
            // A value of -1 stops the list from asking for more items until a first full page has
            // loaded.
            RemainingItemsThreshold = -1;
        }
        public Command<Customer> btnDelete { get; }
        async void btnDelete_Clicked(Customer v)
        {
            if (await _page.DisplayAlert("是否删除此客户？", "该客户相关信息将被彻底删除且不可恢复！", "确定", "取消"))
            {
                var webservice = new TALVITIAClient<bool>("Customer");
                bool success = await webservice.DeleteAsync(v.CusId.ToString());
                if (success)
                {
                    Items.Remove(v);
                }
            }
        }
        public Command<Customer> btnSendSms { get; }
        async void btnSendSms_Clicked(Customer v)
        {
            if (await Shell.Current.DisplayAlert("是否立即发送短信？", "每条短信将消耗1个云豆。", "立即发短信", "取消"))
            {
                // The customer to text is handed over through this shared static list, not the
                // query string, and it holds only the tapped customer.
                Constants.CusIDList = new List<Guid>() { v.CusId };
                await Shell.Current.GoToAsync($"CreateSendPlanPage?FuncId=MA030402");
            }
        }
        public Command AddClueCommand { get; }
        async Task AddClue()
        {
            await Shell.Current.GoToAsync("AddCustomerPage?FuncId=MA030301&StageCode=07");
        }
        public Command SendRecordCommand { get; }
        async Task SendRecord()
        {
            await Shell.Current.GoToAsync("SendPlanPage?FuncId=MA0304");
        }
        public ObservableCollection<Customer> Items { get; }
        public Command<Customer> ItemTapped { get; }
        int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get { return remainingItemsThreshold; }
            set { SetProperty(ref remainingItemsThreshold, value); }
        }
        /// <summary>
        /// Resets paging and the empty-state flag, then starts LoadData. LoadData is async void and
        /// is not awaited, so IsBusy is cleared once the fetch is under way, not when the data
        /// arrives.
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
            catch (Exception ex)
            {
                Core.ExceptionHelper.HandlingExceptions(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        int pageIndex = 1;
        int pageSize = 20;
        bool shownodata;
        public bool ShowNoData
        {
            get { return shownodata; }
            set { SetProperty(ref shownodata, value); }
        }
        public async void LoadData()
        {
            try
            {
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;

                // The refresh view and list are disabled before this fetch and re-enabled after
                // it, so a pull-to-refresh or scroll cannot start a second load while one is
                // pending.
                IEnumerable<Customer> data = await _client.GetListByWhereAsync("2", pageIndex,
                    pageSize);

                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;

                if (data != null)
                {
                    foreach (var item in data)
                    {
                        Items.Add(item);
                    }
                }

                // A page shorter than pageSize marks the end. For example, 20 items returned moves
                // pageIndex from 1 to 2 and sets the threshold to 0, so reaching the last item
                // loads page 2. Returning 7 items stops paging, and an empty first page shows the
                // no-data state.
                if (data.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        ShowNoData = true;
                    }
                }
                else
                {
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                }
            }
            catch (Exception ex)
            {
                Core.ExceptionHelper.HandlingExceptions(ex);
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Clearing the selection lets the same customer be selected again; the setter passes
            // null to OnItemSelected, which returns at once.
            SelectedItem = null;
        }

        Customer _selectedItem;

        public Customer SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        async void OnItemSelected(Customer item)
        {
            if (item == null)
                return;
            // CusName is URL-encoded because it travels in the query string. Setting CusId on
            // CsmDetailViewModel is what starts its customer load.
            await Shell.Current.GoToAsync($"CsmDetailPage?CompanyName={UrlEncoder.Default.Encode(item.CusName)}&FuncId=MA030302&CusId={item.CusId}");
        }
    }
}
