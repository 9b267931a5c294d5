/*
 * Shows one send plan and, page by page, its per-customer children. Shell passes the plan as JSON
 * in ObjJson. The setter deserializes it into _sendPlan, copies its fields into bindable
 * properties through BindSendPlan, and then starts the paged child load with FirstLoad. SetState
 * turns the plan's SendState into status text, icon and color names, and the IsDefine1 to
 * IsDefine4 visibility flags. LoadSendPlan fetches the plan again by PlanId and rebinds it.
 * Tapping a child opens SendLogPage for that child's PlanChildId.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(ObjJson), nameof(ObjJson))]
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class SendPlanDetailViewModel : BaseViewModel
    {
        private TALVITIAClient<SendPlanChild> _client;
        private string objJson;
        private SendPlanDetailPage _page;

        public ObservableCollection<SendPlanChild> Items { get; }
        public Command<SendPlanChild> ItemTapped { get; }

        public SendPlan _sendPlan { get; set; }

        public string ObjJson
        {
            get
            {
                return objJson;
            }
            set
            {
                // Order matters: _sendPlan must be deserialized before BindSendPlan and FirstLoad
                // read it, so the value must describe a SendPlan.
                SetProperty(ref objJson, value);
                _sendPlan = JsonHelper.Deserialize<SendPlan>(value);
                BindSendPlan();
                FirstLoad();
            }
        }

        /// <summary>
        /// The plain property copies finish before the first await. ProductName is set later, when
        /// the product lookup returns.
        /// </summary>
        private async void BindSendPlan()
        {
            SetState(_sendPlan);
            CreateDate = _sendPlan.CreateDate;
            SendDate = _sendPlan.SendDate;
            MessageText= _sendPlan.MessageText;
            PlanCount = _sendPlan.PlanCount;
            AuditOpinion= _sendPlan.AuditOpinion;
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
                var client = new TALVITIAClient<Product>("Product");
                // The cast throws when ProductId is null; the catch below sends that to
                // ExceptionHelper, and ProductName keeps its previous value.
                var product = await client.GetAsync((Guid)_sendPlan.ProductId);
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
        /// Returns a Task so callers can await the refetch. BindSendPlan's product lookup inside it
        /// still runs on its own.
        /// </summary>
        public async Task LoadSendPlan()
        {
            try
            {
                var client = new TALVITIAClient<SendPlan>("SendPlan");
                // Needs _sendPlan to have been set through ObjJson first, because its PlanId
                // selects the plan to fetch.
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
        /// <summary>
        /// pageIndex is 1-based and advances only after a full page of pageSize children.
        /// </summary>
        int pageIndex = 1;
        int pageSize = 20;
        public SendPlanDetailViewModel(SendPlanDetailPage page)
        {
            _page= page;
            _client = new TALVITIAClient<SendPlanChild>("SendPlanChild");
            Items = new ObservableCollection<SendPlanChild>();
            ItemTapped = new Command<SendPlanChild>(OnItemSelected);
        }
        string sendCustomerCountMsg;
        public string SendCustomerCountMsg
        {
            get => sendCustomerCountMsg;
            set => SetProperty(ref sendCustomerCountMsg, value);
        }

        int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }

        /// <summary>
        /// IsBusy is cleared when LoadData reaches its first await, not when the children arrive.
        /// </summary>
        public void FirstLoad()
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

        public async void LoadData()
        {
            try
            {
                CollectionView itemsListView = _page.FindByName("ItemsListView") as CollectionView;
                itemsListView.IsEnabled = false;
                // Children are filtered by the plan's id in string form.
                var entities = await _client.GetListByWhereAsync(_sendPlan.PlanId.ToString(), pageIndex, pageSize);
                itemsListView.IsEnabled = true;

                if (entities == null) return;

                foreach (var item in entities)
                {
                    Items.Add(item);
                }

                // Items.Count includes earlier pages. Example: pages of 20 and then 5 give a final
                // message of 25 companies with no hint to load more.
                if (entities.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    SendCustomerCountMsg = $"将发给下列{Items.Count}家企业：";
                }
                else
                {
                    pageIndex++;
                    // A threshold of 0 keeps the CollectionView asking for more items; -1 above
                    // turns that off.
                    RemainingItemsThreshold = 0;
                    SendCustomerCountMsg = $"将发给下列{Items.Count}家企业，加载更多请向上拉列表";

                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        string messageText;
        public string MessageText
        {
            set => SetProperty(ref messageText, value);
            get => messageText;
        }

        DateTime createDate;
        public DateTime CreateDate
        {
            set => SetProperty(ref createDate, value);
            get => createDate;
        }

        DateTime? sendDate;
        public DateTime? SendDate
        {
            set => SetProperty(ref sendDate, value);
            get => sendDate;
        }

        string define1;
        public string Define1
        {
            set => SetProperty(ref define1, value);
            get => define1;
        }

        string define2;
        public string Define2
        {
            set => SetProperty(ref define2, value);
            get => define2;
        }
        string define3;
        public string Define3
        {
            set => SetProperty(ref define3, value);
            get => define3;
        }

        string define4;
        public string Define4
        {
            get => define4;
            set => SetProperty(ref define4, value);
        }

        string define5;
        public string Define5
        {
            get => define5;
            set => SetProperty(ref define5, value);
        }


        int planCount;


        public int PlanCount
        {
            get => planCount;
            set => SetProperty(ref planCount, value);
        }

        /// <summary>
        /// Nullable because they are copied straight from the plan's nullable counters.
        /// </summary>
        int? sendCount;
        int? waitCount;
        int? failCount;
        int? arriveCount;
        int? clickedCount;
        int? agreeCount;

        public int? SendCount
        {
            get => sendCount;
            set => SetProperty(ref sendCount, value);
        }
        public int? WaitCount
        {
            get => waitCount;
            set => SetProperty(ref waitCount, value);
        }
        public int? FailCount
        {
            get => failCount;
            set => SetProperty(ref failCount, value);
        }
        public int? ArriveCount
        {
            get => arriveCount;
            set => SetProperty(ref arriveCount, value);
        }
        public int? ClickedCount
        {
            get => clickedCount;
            set => SetProperty(ref clickedCount, value);
        }
        public int? AgreeCount
        {
            get => agreeCount;
            set => SetProperty(ref agreeCount, value);
        }

        /// <summary>
        /// Visibility flags written by SetState; IsDefine5 is not set there.
        /// </summary>
        bool isDefine1;
        bool isDefine2;
        bool isDefine3;
        bool isDefine4;
        bool isDefine5;
        string productName;
        string auditOpinion;

        public bool IsDefine1
        {
            get => isDefine1;
            set => SetProperty(ref isDefine1, value);
        }
        public bool IsDefine2
        {
            get => isDefine2;
            set => SetProperty(ref isDefine2, value);
        }
        public bool IsDefine3
        {
            get => isDefine3;
            set => SetProperty(ref isDefine3, value);
        }
        public bool IsDefine4
        {
            get => isDefine4;
            set => SetProperty(ref isDefine4, value);
        }

        public bool IsDefine5
        {
            get => isDefine5;
            set => SetProperty(ref isDefine5, value);
        }

        public string ProductName
        {
            get => productName;
            set => SetProperty(ref productName, value);
        }
        public string AuditOpinion
        {
            get => auditOpinion;
            set => SetProperty(ref auditOpinion, value);
        }
        #region 状态绘制
        /// <summary>
        /// Define2 takes the plan's state text, Define3 an icon name and Define5 a color name.
        /// IsDefine1 to IsDefine4 show or hide parts of the page, and a state outside 0 to 6 leaves
        /// every value as it was. Per state: 0 shows flags 3 and 4; 1 and 2 show 1 and 3; 3 shows
        /// none; 4 shows 2; 5 shows 4 only when nothing has completed; and 6 shows 4.
        /// </summary>
        private void SetState(SendPlan obj)
        {
            //发送状态 
            //0>='等待审核', 
            //1>='待发送',
            //2>='正在发送',                    
            //3>='发送完成',
            //4>='未经授权',                   
            //5>='审核未通过', 
            //6>='已取消',    

            Define2 = obj.SendStateText;
            switch (obj.SendState)
            {

                case 0:       //等待审核
                    Define3 = "waitsend.png";
                    Define5 = "Black";
                    IsDefine1 = false;
                    IsDefine2 = false;
                    IsDefine3 = true;
                    IsDefine4 = true;
                    break;

                case 1:       //审核通过
                    Define3 = "waitsend.png";
                    Define5 = "Black";
                    IsDefine1 = true;
                    IsDefine2 = false;
                    IsDefine3 = true;
                    IsDefine4 = false;
                    break;

                case 2:       //开始发送
                    Define3 = "sending.png";
                    Define5 = "Blue";
                    IsDefine1 = true;
                    IsDefine2 = false;
                    IsDefine3 = true;
                    IsDefine4 = false;
                    break;

                case 3:       //发送完成
                    Define3 = "complete.png";
                    Define5 = "Green";
                    IsDefine1 = false;
                    IsDefine2 = false;
                    IsDefine3 = false;
                    IsDefine4 = false;
                    break;

                case 4:       //未经授权
                    Define3 = "error.png";
                    Define5 = "Red";
                    IsDefine1 = false;
                    IsDefine2 = true;
                    IsDefine3 = false;
                    IsDefine4 = false;
                    break;

                case 5:       //未审核通过
                    Define3 = "error.png";
                    Define5 = "Red";
                    IsDefine1 = false;
                    IsDefine2 = false;
                    IsDefine3 = false;
                    // Example: CompleteCount 0 turns IsDefine4 on; CompleteCount 3 turns it off.
                    if (obj.CompleteCount == 0)
                    {
                        IsDefine4 = true;
                    }
                    else
                    {
                        IsDefine4 = false;
                    }

                    break;

                case 6:       //审核不通过
                    Define3 = "error.png";
                    Define5 = "Red";
                    IsDefine1 = false;
                    IsDefine2 = false;
                    IsDefine3 = false;
                    IsDefine4 = true;
                    break;
                default:
                    break;
            }
        }
        #endregion
        /// <summary>
        /// A null item does nothing. Otherwise it navigates to SendLogPage, where setting
        /// PlanChildId starts that page's load.
        /// </summary>
        async void OnItemSelected(SendPlanChild item)
        {
            if (item == null)
                return;
            await Shell.Current.GoToAsync($"{nameof(SendLogPage)}?{nameof(SendLogViewModel.FuncId)}=MA03040101&{nameof(SendLogViewModel.PlanChildId)}={item.PlanChildId.ToString()}");
        }
    }
}
