/*
 * Builds and submits an SMS send plan: the customers identified by Constants.CusIDList fill Items,
 * the product list fills Products, and OnSave turns the selected product, the message text and
 * every customer in Items into one SendPlan with one SendPlanChild per customer. The constructor
 * starts the customer load, and OnAppearing reloads the products. SendCommand is enabled only
 * while ProductDesc has text and a product is selected, and it is re-checked on every property
 * change. After the plan is created, the server's count for the plan is compared with the account
 * balance to offer a top-up. The page must contain controls named btnSave and ItemsListView,
 * because both are looked up by name.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Lets Shell navigation set the FuncId property from the FuncId query parameter.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class CreateSendPlanViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so the view model can show dialogs on the page and find its named controls.
        /// </summary>
        private CreateSendPlanPage _page;
        public CreateSendPlanViewModel(CreateSendPlanPage page)
        {
            _page=page;
            Products= new ObservableCollection<Product>();
            // ValidateSave decides whether SendCommand can run, so the save button follows the
            // form state.
            SendCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Every property change, related or not, re-queries CanExecute. Editing ProductDesc
            // raises changes for both ProductDesc and MessageText, so the check runs more than
            // once per edit.
            this.PropertyChanged += (_, __) => SendCommand.ChangeCanExecute();
            btnDelete = new Command<Customer>(btnDelete_Clicked);
            Items = new ObservableCollection<Customer>();
            SendDate = DateTime.Now;
            // Needs Constants.CurrentLoginInfo to be set before construction, because the company
            // name and mobile number are read here.
            MessageDemo = $@"参考示例：
{ Constants.CurrentLoginInfo.CompanyName}诚邀合作伙伴！核心优势：①畅销产品，利润丰厚；②区域保护政策保障权益；③运营培训+动销支持。立即致电：{Constants.CurrentLoginInfo.Mobile}（微信同号），抢占商机！";

            // LoadData is async void, so the constructor returns before any customers arrive.
            LoadData(); 
        }

        Product product;
        string messageDemo;
        string messageText;
        string productDesc;
        DateTime sendDate;
        string message;
        bool msgIsVisible;
        string funcName;
        string buttonText;
        string sendCustomerCountMsg;
        bool isLoading;

        public Command SendCommand { get; }
        public Command CancelCommand { get; }

        public Product SelectedProduct
        {
            get => product;
            set => SetProperty(ref product, value);
        }

        public ObservableCollection<Product> Products { get; }

        /// <summary>
        /// Reloads Products from the server and keeps the current choice by matching ProductId,
        /// because the fetched items are new instances. An empty result asks the user whether to
        /// add a product instead.
        /// </summary>
        async void LoadProduct()
        {
            try
            {
                Products.Clear();

                var client = new TALVITIAClient<Product>("Product");
                var products = await client.GetListAsync();
                // A null result leaves Products empty and SelectedProduct unchanged.
                if (products == null) return;

                // With no products, the user either goes to the product creation page or back;
                // both paths return with Products empty.
                if (products.Count() == 0)
                {
                    if (await Shell.Current.DisplayAlert("", "没有可用于发送的广告，是否添加？", "确认", "取消"))
                    {
                        await Shell.Current.GoToAsync("CreateProductPage?FuncId=MA030101&ProductName=海报001");
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                    return;
                }

                // Example: if the selected product has id X and the refreshed list holds an item
                // with id X, that new item becomes SelectedProduct.
                Guid? selectedId = null;
                if (product!=null)selectedId=product.ProductId;

                foreach (var item in products)
                {
                    Products.Add(item);
                    if (selectedId.HasValue)
                    {
                        if (item.ProductId == selectedId.Value)
                        {
                            SelectedProduct = item;
                        }
                    }
                }
                // First() cannot throw here, because the empty case has already returned.
                if (product==null) 
                    SelectedProduct = Products.First();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Products are fetched on every call, not once in the constructor, so products added
        /// elsewhere appear when the page shows again.
        /// </summary>
        public void OnAppearing()
        {
            LoadProduct();
        }

        public Command<Customer> btnDelete { get; }
        /// <summary>
        /// Removes the customer from Items only after the user confirms. That lowers PlanCount and
        /// the number of children created by OnSave.
        /// </summary>
        async void btnDelete_Clicked(Customer v)
        {
            if (await _page.DisplayAlert("", "是否删除？", "确定", "取消"))
                Items.Remove(v);
        }

        /// <summary>
        /// The recipient count is not part of this check. OnSave tests it and reports it through
        /// Message.
        /// </summary>
        bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(productDesc)
                && SelectedProduct != null;
        }

        async void OnSave()
        {
            // An empty recipient list stops here with an inline message and no network call.
            if (Items.Count == 0)
            {
                MsgIsVisible = true;
                Message = "至少要有一个接收人！";
                return;

            }

            // The new plan starts in state 0 with the pending-review text. PlanCount equals the
            // number of customers, and the Boss, Sales and Other flags match the flags LoadData
            // queried with.
            var obj = new SendPlan()
            {
                PlanId = Guid.NewGuid(),
                CompanyId = Constants.CurrentLoginInfo.CompanyID,
                UserId = Constants.CurrentLoginInfo.UserID,
                MessageText = messageText,
                CreateDate = DateTime.Now,
                SendDate = sendDate,
                SendState = 0,
                PlanCount = Items.Count,
                CompleteCount = 0,
                ProductId = SelectedProduct.ProductId,
                CusState = 0,
                SendStateText = "待审核",
                IsBoss=true,
                IsSales=true,
                IsOther=true,

            };
            // Each child shares the plan's PlanId, gets its own PlanChildId, and copies the plan's
            // message and the customer's PersonCount.
            foreach (var cus in Items)
            {
                var child = new SendPlanChild()
                {
                    PlanId = obj.PlanId,
                    PlanChildId = Guid.NewGuid(),
                    CusId = cus.CusId,
                    CompleteCount = 0,
                    CreateDate = DateTime.Now,
                    CusName = cus.CusName,
                    SendState = 0,
                    MessageText = messageText,
                    SendStateText = "待审核",
                    PersonCount=cus.PersonCount
                };
                obj.SendPlanChildren.Add(child);
            }

            try
            {
                // The button is disabled while the requests run, so repeated taps cannot create
                // duplicate plans.
                Button btnSave = _page.FindByName("btnSave") as Button;
                btnSave.IsEnabled = false;

                var client = new TALVITIAClient<SendPlan>("SendPlan");
                var accountclient = new TALVITIAClient<Account>("Account");
                // CreateAsync reports success as a bool; false takes the failure dialog branch
                // below.
                var state = await client.CreateAsync(obj);

                if (state)
                {
                    await Shell.Current.DisplayAlert("发送任务创建成功", "平台审核通过后开始向客户推送短信，为保证最佳获客效果，此过程可能持续几天，请您耐心等待！", "知道了");
                    // The count for the new plan is fetched after creation and then compared with
                    // the user's TotalAccount.
                    var sendCount = await client.GetCount(obj.PlanId.ToString());
                    var accountInfo =  await accountclient.GetAsync(Constants.CurrentLoginInfo.UserID);
                    // A failed account lookup gives no account, and the top-up advice is skipped.
                    btnSave.IsEnabled = true;
                    // Example: a count of 120 against a TotalAccount of 100 offers a top-up; a
                    // count of 80 just goes back.
                    if (sendCount > accountInfo?.TotalAccount)
                    {
                        if (await Shell.Current.DisplayAlert("", "账户余额不足，是否立即充值？", "确认", "取消"))
                        {
                            // Popping first means the account page is pushed onto the previous
                            // page, not on top of this form.
                            await Shell.Current.GoToAsync($"..");
                            await Shell.Current.GoToAsync($"MyAccountPage?FuncId=MA0502");
                        }
                        else
                        {
                            await Shell.Current.GoToAsync($"..");
                        }
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }
                else
                {
                    btnSave.IsEnabled = true;
                    await Shell.Current.DisplayAlert("发送任务", $"创建失败！", "知道了");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the requests are shown inline through Message and MsgIsVisible.
                MsgIsVisible = true;
                Message = "发送任务创建失败！" + ex.Message;
            }
        }

        async void OnCancel()
        {
            await Shell.Current.GoToAsync("..");
        }

        public string MessageDemo
        {
            set => SetProperty(ref messageDemo, value);
            get => messageDemo;
        }

        public string MessageText
        {
            set => SetProperty(ref messageText, value);
            get => messageText;
        }

        /// <summary>
        /// Every assignment also rewrites MessageText, so edits made directly to MessageText are
        /// lost on the next ProductDesc change.
        /// </summary>
        public string ProductDesc
        {
            set 
            {
                SetProperty(ref productDesc, value);
                GenerateSMSText();
            }
            get => productDesc;
        }

        public DateTime SendDate
        {
            set => SetProperty(ref sendDate, value);
            get => sendDate;
        }

        public string Message
        {
            set => SetProperty(ref message, value);
            get => message;
        }

        public bool MsgIsVisible
        {
            set => SetProperty(ref msgIsVisible, value);
            get => msgIsVisible;
        }
        public string FuncName
        {
            set => SetProperty(ref funcName, value);
            get => funcName;
        }

        /// <summary>
        /// Copies ProductDesc into MessageText unchanged; OnSave sends this text.
        /// </summary>
        public void GenerateSMSText()
        {
            MessageText = productDesc;
        }

        public string ButtonText
        {
            set => SetProperty(ref buttonText, value);
            get => buttonText;
        }

        public ObservableCollection<Customer> Items { get; }
        public string SendCustomerCountMsg
        {
            get => sendCustomerCountMsg;
            set => SetProperty(ref sendCustomerCountMsg, value);
        }

        /// <summary>
        /// Fetches the customers whose ids are in Constants.CusIDList, with all contact kinds
        /// flagged, and totals their people for SendCustomerCountMsg.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                // Drops a call made while another load is running; the flag is cleared once the
                // request returns.
                if (isLoading) return;
                isLoading = true;

                Items.Clear();

                var client = new TALVITIAClient<Customer>("Customer");

                CollectionView ItemsView= _page.FindByName("ItemsListView") as CollectionView;
                // The list is disabled while the request runs, so rows cannot be deleted while
                // Items is being refilled.
                ItemsView.IsEnabled = false;
                var customers = await client.DoPutAsync("GetCustomersByLst", Constants.CusIDList,
                    new Dictionary<string, string>()
                    {
                        { "isBoss","True" },
                        { "isSales","True" },
                        { "isOther","True" },
                    });
                ItemsView.IsEnabled = true;

                isLoading = false;
                if (customers != null)
                {
                    // Example: customers with counts (1,2,0,3) and (0,1,1,0) for boss, buyer,
                    // sales and other give a message about 2 companies and 8 people.
                    int pcount = 0;
                    foreach (var item in customers)
                    {
                        Items.Add(item);
                        pcount = pcount + item.BossCount;
                        pcount = pcount + item.BuyerCount;
                        pcount = pcount + item.SalesCount;
                        pcount = pcount + item.OtherCount;
                    }
                    SendCustomerCountMsg = $"将发给下列{Items.Count }家企业的{pcount}人";
                }
                else
                {
                    // A null response replaces the count message with a load error text, and Items
                    // stays empty.
                    SendCustomerCountMsg = $"加载出错";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request go to ExceptionHelper instead of propagating out of
                // this async void method.
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
    }
}
