/*
 * Shows one send plan for audit, received from Shell navigation as JSON. Setting ObjJson
 * deserializes it into _sendPlan, copies its fields into bindable properties through BindSendPlan,
 * looks up the product name, and then FirstLoad pages the plan's child records into Items under a
 * count message. LoadSendPlan fetches the plan again by PlanId and rebinds it. Tapping a child
 * record navigates to SendLogPage for that record. Nothing loads until ObjJson is set, because the
 * child query needs _sendPlan.PlanId.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Shell assigns both query parameters to these properties, and the arrival of ObjJson starts
    /// all loading.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(ObjJson), nameof(ObjJson))]
    public class SendPlanDetailAuditViewModel : BaseViewModel
    {
        private string objJson;
        public  string ObjJson {
            get => objJson;
            set
            {
                SetProperty(ref objJson, value);
                // _sendPlan must be set before BindSendPlan and FirstLoad run, because both read
                // it. LoadData uses its PlanId as the filter for child records.
                _sendPlan = JsonHelper.Deserialize<SendPlan>(value);
                BindSendPlan();
                // Loading starts here instead of in the constructor because the plan id is unknown
                // until the JSON arrives.
                FirstLoad();
            }
        }
        public ObservableCollection<SendPlanChild> Items { get; }
        /// <summary>
        /// This property holds the plan being displayed, and LoadSendPlan replaces it with a fresh
        /// copy from the server.
        /// </summary>
        public SendPlan _sendPlan { get; set; }
        /// <summary>
        /// This command is bound to child rows and leads to OnItemSelected.
        /// </summary>
        public Command<SendPlanChild> ItemTapped { get; }


        /// <summary>
        /// All the property copies run before the first await, so they are done when the call
        /// returns. ProductName is filled later, once the product request completes.
        /// </summary>
        private async void BindSendPlan() {
            // The state fields are set first so the status text, icon, colour and audit-button
            // flag match the plan being bound.
            SetState(_sendPlan);
            CreateDate = _sendPlan.CreateDate;
            SendDate = _sendPlan.SendDate;
            MessageText = _sendPlan.MessageText;
            PlanCount = _sendPlan.PlanCount;
            AuditOpinion = _sendPlan.AuditOpinion;
            Define1 = _sendPlan.Define1;
            Define4 = _sendPlan.Define4;
            WaitCount = _sendPlan.WaitCount;
            FailCount = _sendPlan.FailCount;
            SendCount = _sendPlan.SendCount;
            ArriveCount = _sendPlan.ArriveCount;
            ClickedCount = _sendPlan.ClickedCount;
            AgreeCount = _sendPlan.AgreeCount;
            try
            {
                // ProductId is nullable. If it has no value, .Value throws inside this try and the
                // exception goes to ExceptionHelper, which leaves ProductName at its previous
                // value.
                var product = await new TALVITIAClient<Product>("Product").GetAsync(_sendPlan.ProductId.Value);
                if (product != null)
                {
                    ProductName = product.ProductName;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Returns a Task so callers can await the refresh. _sendPlan is replaced only on a
        /// non-null reply, so a failed lookup keeps the plan already shown. The child list in Items
        /// is not reloaded.
        /// </summary>
        public async Task LoadSendPlan()
        {
            try
            {
                var client = new TALVITIAClient<SendPlan>("SendPlan");
                var obj = await client.GetAsync(_sendPlan.PlanId);
                if (obj != null)
                {
                    _sendPlan = obj;
                    BindSendPlan();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private TALVITIAClient<SendPlanChild> _client;
        private SendPlanDetailAuditPage _page;
        private string sendCustomerCountMsg;
        private int remainingItemsThreshold;

        int pageIndex = 1;
        int pageSize = 20;
        /// <summary>
        /// The constructor only prepares the client, the collection and the tap command. Loading
        /// waits for ObjJson.
        /// </summary>
        public SendPlanDetailAuditViewModel(SendPlanDetailAuditPage page)
        {
            _page = page;
            _client = new TALVITIAClient<SendPlanChild>("SendPlanChild");
            Items = new ObservableCollection<SendPlanChild>();
            ItemTapped = new Command<SendPlanChild>(OnItemSelected);
        }
        public string SendCustomerCountMsg
        {
            get => sendCustomerCountMsg;
            set => SetProperty(ref sendCustomerCountMsg, value);
        }
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }
        public void FirstLoad()
        {
            try
            {
                Items.Clear();
                pageIndex = 1;
                // Items is emptied and pageIndex reset before the fetch, so the same plan's
                // children are not listed twice.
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
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                // The plan id, converted to text, is the where argument, so only children of this
                // plan are returned.
                var items = await _client.GetListByWhereAsync(_sendPlan.PlanId.ToString(), pageIndex, pageSize);
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;

                foreach (var item in items)
                {
                    Items.Add(item);
                }
                // The message uses Items.Count, the total loaded so far, not the page size. After
                // pages of 20 and then 5, a short page ends paging and the text shows 25.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    SendCustomerCountMsg = string.Format("将发给下列{0}家企业：", Items.Count);
                }
                else
                {
                    // After a full page, paging continues. The message switches to a text that
                    // asks the user to pull up for more while showing the current total.
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                    SendCustomerCountMsg = string.Format("将发给下列{0}家企业，加载更多请向上拉列表", Items.Count);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private string messageText;
        public string MessageText
        {
            get => messageText;
            set => SetProperty(ref messageText, value);
        }

        private DateTime createDate;
        public DateTime CreateDate
        {
            get => createDate;
            set => SetProperty(ref createDate, value);
        }
        private DateTime? sendDate;
        public DateTime? SendDate
        {
            get => sendDate;
            set => SetProperty(ref sendDate, value);
        }

        private string define1;
        public string Define1
        {
            get => define1;
            set => SetProperty(ref define1, value);
        }
        private string define2;
        public string Define2
        {
            get => define2;
            set => SetProperty(ref define2, value);
        }
        private string define3;
        public string Define3
        {
            get => define3;
            set => SetProperty(ref define3, value);
        }
        private string define4;
        public string Define4
        {
            get => define4;
            set => SetProperty(ref define4, value);
        }
        private string define5;
        public string Define5
        {
            get => define5;
            set => SetProperty(ref define5, value);
        }
        private int planCount;
        public int PlanCount
        {
            get => planCount;
            set => SetProperty(ref planCount, value);
        }
        private int? waitCount;
        public int? WaitCount
        {
            get => waitCount;
            set => SetProperty(ref waitCount, value);
        }
        private int? failCount;
        public int? FailCount
        {
            get => failCount;
            set => SetProperty(ref failCount, value);
        }
        private int? sendCount;
        public int? SendCount
        {
            get => sendCount;
            set => SetProperty(ref sendCount, value);
        }
        private int? arriveCount;
        public int? ArriveCount
        {
            get => arriveCount;
            set => SetProperty(ref arriveCount, value);
        }
        private int? clickedCount;
        public int? ClickedCount
        {
            get => clickedCount;
            set => SetProperty(ref clickedCount, value);
        }
        private int? agreeCount;
        public int? AgreeCount
        {
            get => agreeCount;
            set => SetProperty(ref agreeCount, value);
        }
        private string productName;
        public string ProductName
        {
            get => productName;
            set => SetProperty(ref productName, value);
        }
        private string auditOpinion;
        public string AuditOpinion
        {
            get => auditOpinion;
            set => SetProperty(ref auditOpinion, value);
        }

        /// <summary>
        /// True only in state 0: the audit buttons show while the plan waits for audit.
        /// </summary>
        private bool isDefine1 = false;
        public bool IsDefine1
        {
            get => isDefine1;
            set => SetProperty(ref isDefine1, value);
        }
        /// <summary>
        /// Copies the plan's state into this view model's own display fields rather than onto the
        /// plan. States 0 and 1 give a black waiting icon, 2 blue sending, 3 green complete, and 4
        /// to 6 red error. Any other state keeps the previous icon and colour.
        /// </summary>
        private void SetState(SendPlan obj)
        {
            Define2 = obj.SendStateText;
            // IsDefine1 is reset before the switch, so a plan rebound by LoadSendPlan after
            // leaving state 0 no longer shows the audit buttons.
            IsDefine1 = false;
            switch (obj.SendState)
            {
                case 0:
                    Define3 = "waitsend.png";
                    Define5 = "Black";
                    IsDefine1 = true;
                    break;
                case 1:
                    Define3 = "waitsend.png";
                    Define5 = "Black";
                    break;
                case 2:
                    Define3 = "sending.png";
                    Define5 = "Blue";
                    break;
                case 3:
                    Define3 = "complete.png";
                    Define5 = "Green";
                    break;
                case 4:
                    Define3 = "error.png";
                    Define5 = "Red";
                    break;
                case 5:
                    Define3 = "error.png";
                    Define5 = "Red";
                    break;
                case 6:
                    Define3 = "error.png";
                    Define5 = "Red";
                    break;
            }
        }

        /// <summary>
        /// Taps with no item are ignored. Otherwise the route carries the child's PlanChildId to
        /// SendLogViewModel.PlanChildId.
        /// </summary>
        private async void OnItemSelected(SendPlanChild item)
        {
            if (item == null)
                return;
            await Shell.Current.GoToAsync($"{nameof(SendLogPage)}?{nameof(FuncId)}=MA0606&{nameof(SendLogViewModel.PlanChildId)}={item.PlanChildId.ToString()}");
        }
    }

    
}
