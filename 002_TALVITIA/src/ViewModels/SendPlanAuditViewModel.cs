/*
 * Serves a two-list audit screen for send plans: plans waiting for audit ("waitaudit") go into
 * Items, and audited plans ("audited") go into Items1. Each list has its own page counter,
 * remaining-items threshold, busy flag, no-data flag and controls (refView/ItemsListView versus
 * refView1/ItemsListView1), so the two lists load and page independently. Each loaded plan gets
 * display fields for status text, icon and colour. Selecting a plan serializes it to JSON and
 * navigates to SendPlanDetailAuditPage with that JSON and a derived FuncId.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Shell supplies FuncId, and OnItemSelected later needs its first six characters.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class SendPlanAuditViewModel : BaseViewModel
    {
        private SendPlan _selectedItem;
        private TALVITIAClient<SendPlan> _client;
        private SendPlanAuditPage _page;
        /// <summary>
        /// ShowNoData and ShowNoData1 drive the empty-state display of the pending list and the
        /// audited list.
        /// </summary>
        private bool shownodata = false;      
        private bool shownodata1 = false;      
        public Command<SendPlan> ItemTapped { get; }
        int pageIndex = 1;
        int pageSize = 20;
        public SendPlanAuditViewModel(SendPlanAuditPage page)
        {
            _page = page;
            Items = new ObservableCollection<SendPlan>();
            Items1 = new ObservableCollection<SendPlan>();
            _client = new TALVITIAClient<SendPlan>("SendPlan");
            ItemTapped = new Command<SendPlan>(OnItemSelected);
            // Both lists start with paging switched off until their first full page arrives.
            RemainingItemsThreshold = -1;
            RemainingItemsThreshold1 = -1;
        }
        public bool ShowNoData
        {
            get => shownodata;
            set => SetProperty(ref shownodata, value);
        }
        public bool ShowNoData1
        {
            get => shownodata1;
            set => SetProperty(ref shownodata1, value);
        }
        //待审核
        public ObservableCollection<SendPlan> Items { get; }
        private int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }
        public void ExecuteLoadItemsCommand()
        {
            try
            {
                // The empty indicator is hidden before reloading, so it reappears only if this
                // load finds nothing.
                ShowNoData = false;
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
        public async void LoadData()
        {
            try
            {
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                var items = await _client.GetListByWhereAsync("waitaudit", pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                // A null reply is treated as an empty result: the no-data state is shown and the
                // threshold is left unchanged.
                if (items == null)
                {
                    ShowNoData = true;
                    return;
                }

                foreach (var item in items)
                {
                    SetButtonState(item);
                    Items.Add(item);
                }
                if (items.Count() < pageSize)
                {
                    // The empty state depends on the whole list, not the page. A first page of 0
                    // items shows it, while a short third page after 40 loaded items does not.
                    if(Items.Count()==0)
                        ShowNoData = true;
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
        //已审核
        public ObservableCollection<SendPlan> Items1 { get; }
        private int remainingItemsThreshold1;
        public int RemainingItemsThreshold1
        {
            get => remainingItemsThreshold1;
            set => SetProperty(ref remainingItemsThreshold1, value);
        }
        /// <summary>
        /// The audited list has its own paging fields, so paging one list never moves the other
        /// list's page.
        /// </summary>
        private int pageIndex1 = 1;
        private int pageSize1 = 20;
        private bool isBusy1;

        public bool IsBusy1
        {
            get => isBusy1;
            set => SetProperty(ref isBusy1, value);
        }

        public void ExecuteLoadItemsCommand1()
        {
            try
            {
                ShowNoData1 = false;
                Items1.Clear();
                pageIndex1 = 1;
                LoadData1();
                // LoadData1 returns here when it first awaits the server. Once the reply is
                // handled, it replaces this value with -1 after a short page or 0 after a full
                // one.
                RemainingItemsThreshold1 = 0;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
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
                // The refView1 and ItemsListView1 controls are disabled during this request, so
                // the audited list cannot trigger a second fetch meanwhile.
                var items = await _client.GetListByWhereAsync("audited", pageIndex1, pageSize1);
                (_page.FindByName("refView1") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView1") as CollectionView).IsEnabled = true;
                if (items == null)
                {
                    ShowNoData1 = true;
                    return;
                }

                foreach (var item in items)
                {
                    SetButtonState(item);
                    Items1.Add(item);
                }
                // This is the same rule as the pending list, using pageSize1: 20 items advances
                // pageIndex1, and fewer ends paging for the audited list.
                if (items.Count() < pageSize1)
                {
                    if (Items1.Count() == 0)
                        ShowNoData1 = true;
                    RemainingItemsThreshold1 = -1;
                }
                else
                {
                    pageIndex1++;
                    RemainingItemsThreshold1 = 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Fills display fields on the plan itself: Define2 gets the status text, Define3 an icon
        /// and Define5 a colour name. States 0 and 1 give black waiting, 2 blue sending, 3 green
        /// complete, and 4 to 6 red error. Any other state leaves Define3 and Define5 unchanged.
        /// </summary>
        private void SetButtonState(SendPlan obj)
        {
            obj.Define2 = obj.SendStateText;
            switch (obj.SendState)
            {
                case 0:
                    obj.Define3 = "waitsend.png";
                    obj.Define5= "Black";
                    break;
                case 1:
                    obj.Define3 = "waitsend.png";
                    obj.Define5 = "Black";
                    break;
                case 2:
                    obj.Define3 = "sending.png";
                    obj.Define5 = "Blue";
                    break;
                case 3:
                    obj.Define3 = "complete.png";
                    obj.Define5 = "Green";
                    break;
                case 4:
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    break;
                case 5:
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    break;
                case 6:
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    break;
            }
        }
        /// <summary>
        /// The setter navigates after storing the value, so any selection opens the detail page.
        /// Setting null is ignored by OnItemSelected's null check, which lets OnAppearing clear the
        /// selection so the same plan can be chosen again.
        /// </summary>
        public SendPlan SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        async void OnItemSelected(SendPlan item)
        {
            if (item == null)
                return;
            // The whole plan travels in the query string. On the detail page, the ObjJson setter
            // deserializes it back into a SendPlan.
            string json = JsonHelper.SerializeUrl(item);
            // FuncId needs at least six characters, or Substring throws
            // ArgumentOutOfRangeException. For example, FuncId "ABCDEF99" becomes "ABCDEF01" for
            // the detail page.
            await Shell.Current.GoToAsync($"{nameof(SendPlanDetailAuditPage)}?{nameof(SendPlanDetailViewModel.FuncId)}={FuncId.Substring(0,6)}01&{nameof(SendPlanDetailAuditViewModel.ObjJson)}={json}");
        }
        public void OnAppearing()
        {
            IsBusy = true;
            // Both busy flags are raised, so each list's busy binding is set when the page
            // appears.
            IsBusy1 = true;
            SelectedItem = null;
        }
    }
   
}
