/*
 * Backs the customer detail page. Shell navigation supplies CusId through a query property, and
 * assigning it loads the customer record and that customer's contact persons from the server at
 * the same time. LoadCustomer copies the fetched Customer field by field into bindable properties.
 * LoadCusPersons refills the CustomerPersons collection and decides for each person whether a call
 * button shows. Commands let the page open a complaint popup, delete the customer after
 * confirmation, dial or log a call, and send an SMS. Failures in the two loaders are passed to
 * ExceptionHelper instead of escaping their async void methods.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Shell fills these properties from query-string keys of the same name when it navigates here.
    /// CusId's setter is what starts loading, so the page shows no data until that key arrives.
    /// </summary>
    [QueryProperty(nameof(CompanyName), nameof(CompanyName))]
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(CusId), nameof(CusId))]
    public class ClueDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so LoadCusPersons can find the lstCusPersons list by name, and so the call helper
        /// in btnCall_Clicked receives the page.
        /// </summary>
        private ClueDetailPage _page;
        private TALVITIAClient<Customer> client;

        /// <summary>
        /// Each command is bound once here. btnCall and btnSendSms are typed on CustomerPerson, so
        /// the binding must pass a CustomerPerson as the command parameter.
        /// </summary>
        public ClueDetailViewModel(ClueDetailPage page)
        {
            _page = page;
            client = new TALVITIAClient<Customer>(nameof(Customer));

            CustomerPersons = new ObservableCollection<CustomerPerson>();
            btnComplaint = new Command(btnComplaint_Clicked);
            btnDelete = new Command(btnDelete_Clicked);
            btnCall = new Command<CustomerPerson>(btnCall_Clicked);
            btnSendSms = new Command<CustomerPerson>(btnSendSms_Clicked);
        }

        public Command btnComplaint { get; }
        private async void btnComplaint_Clicked()
        {
            await PopupNavigation.Instance.PushAsync(new ComplaintPage(null, this));
        }
        // 退出当前页面
        public async void Exit()
        {
            // "..", which pops one level off the Shell navigation stack and returns to whichever
            // page opened this one.
            await Shell.Current.GoToAsync("..");
        }
        public Command btnDelete { get; }
        /// <summary>
        /// Nothing is sent unless the user confirms the dialog. The delete uses its own client
        /// typed on bool against the Customer resource. Only a true result shows the notice and
        /// leaves the page; a false result keeps the user here with no message.
        /// </summary>
        private async void btnDelete_Clicked()
        {
            var answer = await Shell.Current.DisplayAlert("是否删除此客户？", "该客户相关信息将被彻底删除且不可恢复！", "确定", "取消");
            if (answer)
            {
                var clientDelt = new TALVITIAClient<bool>(nameof(Customer));
                if (await clientDelt.DeleteAsync(CusId))
                {
                    await Shell.Current.DisplayAlert("集客云", "已取消！", "知道了");
                    await Shell.Current.GoToAsync("..");
                }
            }
        }
        public Command<CustomerPerson> btnCall { get; }
        /// <summary>
        /// Authorised persons are dialled directly with their real Mobile. For everyone else, the
        /// shared Call helper gets the customer id, the person id, the page and true.
        /// </summary>
        private async void btnCall_Clicked(CustomerPerson v)
        {
            if (v.IsAuthorize)
            {
                PhoneDialer.Open(v.Mobile);
                var ds = new ContactRecordDataStore();
                // The contact record is written right after the dialer opens, with the current
                // time, 0 and the label 电话沟通. It is therefore logged whether or not the call is
                // actually made.
                await ds.Create(v.CusId.ToString(), v.CusPersonId.ToString(), DateTime.Now, 0, "电话沟通");
            }
            else
            {
                Call((Guid)v.CusId, v.CusPersonId, _page, true);
            }
        }
        public Command<CustomerPerson> btnSendSms { get; }
        private void btnSendSms_Clicked(CustomerPerson v)
        {
            // SendSms receives the person's customer id and true, but not the person itself.
            SendSms((Guid)v.CusId, true);
        }
        /// <summary>
        /// Filled only by LoadCusPersons. Because the collection is observable, its Clear and Add
        /// calls reach the bound list without reassigning the property.
        /// </summary>
        public ObservableCollection<CustomerPerson> CustomerPersons { get; }
        private string cusId;
        private string cusName;
        private string country;
        private string province;
        private string city;
        private string mobiledisplay;
        private string message;
        private string contacts;
        private string sendState;
        private string district;
        private string website;
        private string mailbox;
        private string define1;
        private string define2;
        private string define3;
        private string define4;
        private string contactsDisplay;

        /// <summary>
        /// Tag1 to Tag6 pair with IsHasTag1 to IsHasTag6 below. LoadCustomer copies both halves
        /// from the Customer, so the flags are not worked out from the tag text here.
        /// </summary>
        private string tag1;
        private string tag2;
        private string tag3;
        private string tag4;
        private string tag5;
        private string tag6;

        /// <summary>
        /// Per-role contact counts. They and the matching IsHasBoss, IsHasBuyer, IsHasSales and
        /// IsHasOther flags are taken as-is from the fetched Customer.
        /// </summary>
        private int bossCount;
        private int buyerCount;
        private int salesCount;
        private int otherCount;

        private bool isHasTag1;
        private bool isHasTag2;
        private bool isHasTag3;
        private bool isHasTag4;
        private bool isHasTag5;
        private bool isHasTag6;

        private bool isHasBoss;
        private bool isHasBuyer;
        private bool isHasSales;
        private bool isHasOther;

        /// <summary>
        /// Holds the last Customer returned by LoadCustomer. It stays null until a fetch succeeds,
        /// and it keeps the previous record when a fetch returns null.
        /// </summary>
        public Customer customer { get; set; }
        /// <summary>
        /// Every assignment, even of the same id, starts both loaders. Neither is awaited, so the
        /// customer and person requests run at the same time and the setter returns before any data
        /// arrives.
        /// </summary>
        public string CusId
        {
            get => cusId;
            set
            {
                SetProperty(ref cusId, value);
                LoadCustomer();
                LoadCusPersons();
            }
        }
        public async void LoadCustomer()
        {
            try
            {
                // Guid.Parse throws on a null or malformed cusId, for example a CusId of "abc".
                // That exception ends in the catch below and leaves every property unchanged.
                var client = new TALVITIAClient<Customer>("Customer");
                var cus = await client.GetAsync(Guid.Parse(cusId));
                // A missing customer returns silently, so the properties keep whatever an earlier
                // load put there.
                if (cus == null)
                {
                    return;
                }
                // The remaining assignments go through the public setters instead of the fields,
                // so each bound label on the page picks up its new value.
                customer = cus;
                CusName = cus.CusName;
                Country = cus.Country;
                Province = cus.Province;
                Contacts = cus.Contacts;
                District = cus.District;
                MailBox = cus.MailBox;
                MobileDisplay = cus.MobileDisplay;
                City = cus.City;
                SendState = cus.SendState;
                Define1 = cus.Define1;
                ContactsDisplay = cus.ContactsDisplay;

                Tag1 = cus.Tag1;
                Tag2 = cus.Tag2;
                Tag3 = cus.Tag3;
                Tag4 = cus.Tag4;
                Tag5 = cus.Tag5;
                Tag6 = cus.Tag6;

                BossCount = cus.BossCount;
                BuyerCount = cus.BuyerCount;
                SalesCount = cus.SalesCount;
                OtherCount = cus.OtherCount;

                IsHasTag1 = cus.IsHasTag1;
                IsHasTag2 = cus.IsHasTag2;
                IsHasTag3 = cus.IsHasTag3;
                IsHasTag4 = cus.IsHasTag4;
                IsHasTag5 = cus.IsHasTag5;
                IsHasTag6 = cus.IsHasTag6;

                IsHasBoss = cus.IsHasBoss;
                IsHasBuyer = cus.IsHasBuyer;
                IsHasSales = cus.IsHasSales;
                IsHasOther = cus.IsHasOther;

            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Reads the persons for CusId, passing 1 and 100 along with it. Each person's display
        /// flags are set before the person is added, so every row appears with its final
        /// call-button state.
        /// </summary>
        public async void LoadCusPersons()
        {
            try
            {
                // The list is cleared first so a reload replaces the contacts rather than
                // appending to them. If the request fails, the list stays empty or partly filled,
                // and the error is shown through the shared handler.
                CustomerPersons.Clear();
                var clientCusPersons = new TALVITIAClient<CustomerPerson>("CustomerPerson");
                var items = await clientCusPersons.GetListByWhereAsync(CusId, 1, 100);
                // A null result leaves the list empty and skips the scroll. The scroll back to the
                // first item needs a CollectionView named lstCusPersons on the page. If that
                // lookup gives null, the ScrollTo call throws and the catch handles it.
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // For an authorised person, MobileDisplay is replaced with the real Mobile
                        // and the call button shows. For anyone else, MobileDisplay is left as the
                        // server sent it, and the call button shows only when Constants.Funcs
                        // contains the key MA0102.
                        if (item.IsAuthorize)
                        {
                            item.MobileDisplay = item.Mobile;
                            item.IsShowCall = true;
                        }
                        else
                        {
                            if (Constants.Funcs.ContainsKey("MA0102"))
                                item.IsShowCall = true;
                            else
                                item.IsShowCall = false;
                        }
                        CustomerPersons.Add(item);

                    }
                    ((_page.FindByName("lstCusPersons") as CollectionView)).ScrollTo(0, 0, ScrollToPosition.MakeVisible, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CusName
        {
            get => cusName;
            // Set in this class only by LoadCustomer, from Customer.CusName.
            set => SetProperty(ref cusName, value);
        }

        /// <summary>
        /// 公司电话（显示专用）
        /// </summary>
        public string MobileDisplay
        {
            get => mobiledisplay;
            // The customer-level number as fetched. Person-level numbers are handled separately
            // per item in LoadCusPersons.
            set => SetProperty(ref mobiledisplay, value);
        }

        /// <summary>
        /// 公司所在国家
        /// </summary>
        public string Country
        {
            get => country;
            set => SetProperty(ref country, value);
        }

        /// <summary>
        /// 公司所在省份
        /// </summary>
        public string Province
        {
            get => province;
            set => SetProperty(ref province, value);
        }

        /// <summary>
        /// 公司所在城市
        /// </summary>
        public string City
        {
            get => city;
            set => SetProperty(ref city, value);
        }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Contacts
        {
            get => contacts;
            set => SetProperty(ref contacts, value);
        }

        /// <summary>
        /// 公司所在镇区
        /// </summary>
        public string District
        {
            get => district;
            set => SetProperty(ref district, value);
        }

        /// <summary>
        /// 公司网址
        /// </summary>
        public string WebSite
        {
            get => website;
            set => SetProperty(ref website, value);
        }

        /// <summary>
        /// 公司信箱
        /// </summary>
        public string MailBox
        {
            get => mailbox;
            set => SetProperty(ref mailbox, value);
        }

        /// <summary>
        /// 标记发送状态
        /// </summary>
        public string SendState
        {
            get => sendState;
            set => SetProperty(ref sendState, value);
        }

        /// <summary>
        /// 自定义字段1
        /// </summary>
        public string Define1
        {
            get => define1;
            set => SetProperty(ref define1, value);
        }

        /// <summary>
        /// 自定义字段2
        /// </summary>
        public string Define2
        {
            get => define2;
            set => SetProperty(ref define2, value);
        }

        /// <summary>
        /// 自定义字段3
        /// </summary>
        public string Define3
        {
            get => define3;
            set => SetProperty(ref define3, value);
        }

        /// <summary>
        /// 自定义字段4
        /// </summary>
        public string Define4
        {
            get => define4;
            set => SetProperty(ref define4, value);
        }

        /// <summary>
        /// 联系人名单
        /// </summary>
        public string ContactsDisplay
        {
            get => contactsDisplay;
            // Copied from Customer.ContactsDisplay in LoadCustomer, separately from Contacts, so
            // the two can differ.
            set => SetProperty(ref contactsDisplay, value);
        }

        /// <summary>
        /// 客户标签1
        /// </summary>
        public string Tag1
        {
            get => tag1;
            set => SetProperty(ref tag1, value);
        }

        /// <summary>
        /// 客户标签2
        /// </summary>
        public string Tag2
        {
            get => tag2;
            set => SetProperty(ref tag2, value);
        }
        /// <summary>
        /// 客户标签3
        /// </summary>
        public string Tag3
        {
            get => tag3;
            set => SetProperty(ref tag3, value);
        }

        /// <summary>
        /// 客户标签4
        /// </summary>
        public string Tag4
        {
            get => tag4;
            set => SetProperty(ref tag4, value);
        }

        /// <summary>
        /// 客户标签5
        /// </summary>
        public string Tag5
        {
            get => tag5;
            set => SetProperty(ref tag5, value);
        }

        /// <summary>
        /// 客户标签6
        /// </summary>
        public string Tag6
        {
            get => tag6;
            set => SetProperty(ref tag6, value);
        }

        /// <summary>
        /// Boss数量
        /// </summary>
        public int BossCount
        {
            get => bossCount;
            set => SetProperty(ref bossCount, value);
        }

        /// <summary>
        /// 采购数量
        /// </summary>
        public int BuyerCount
        {
            get => buyerCount;
            set => SetProperty(ref buyerCount, value);
        }

        /// <summary>
        /// 销售数量
        /// </summary>
        public int SalesCount
        {
            get => salesCount;
            set => SetProperty(ref salesCount, value);
        }

        /// <summary>
        /// 其他数量
        /// </summary>
        public int OtherCount
        {
            get => otherCount;
            set => SetProperty(ref otherCount, value);
        }
        /// <summary>
        /// 是否设置了客户标签1
        /// </summary>
        public bool IsHasTag1
        {
            // Copied from Customer.IsHasTag1 instead of being derived from Tag1, so it shows
            // whatever the server reports.
            get => isHasTag1;
            set => SetProperty(ref isHasTag1, value);
        }

        /// <summary>
        /// 是否设置了客户标签2
        /// </summary>
        public bool IsHasTag2
        {
            get => isHasTag2;
            set => SetProperty(ref isHasTag2, value);
        }

        /// <summary>
        /// 是否设置了客户标签3
        /// </summary>
        public bool IsHasTag3
        {
            get => isHasTag3;
            set => SetProperty(ref isHasTag3, value);
        }

        /// <summary>
        /// 是否设置了客户标签4
        /// </summary>
        public bool IsHasTag4
        {
            get => isHasTag4;
            set => SetProperty(ref isHasTag4, value);
        }

        /// <summary>
        /// 是否设置了客户标签5
        /// </summary>
        public bool IsHasTag5
        {
            get => isHasTag5;
            set => SetProperty(ref isHasTag5, value);
        }

        /// <summary>
        /// 是否设置了客户标签6
        /// </summary>
        public bool IsHasTag6
        {
            get => isHasTag6;
            set => SetProperty(ref isHasTag6, value);
        }

        /// <summary>
        /// 是否有决策层
        /// </summary>
        public bool IsHasBoss
        {
            // Set from Customer.IsHasBoss independently of BossCount. Both come from the same
            // load.
            get => isHasBoss;
            set => SetProperty(ref isHasBoss, value);
        }

        /// <summary>
        /// 是否有采购人员
        /// </summary>
        public bool IsHasBuyer
        {
            get => isHasBuyer;
            set => SetProperty(ref isHasBuyer, value);
        }

        /// <summary>
        /// 是否有销售人员
        /// </summary>
        public bool IsHasSales
        {
            get => isHasSales;
            set => SetProperty(ref isHasSales, value);
        }

        /// <summary>
        /// 是否有其他人员
        /// </summary>
        public bool IsHasOther
        {
            get => isHasOther;
            set => SetProperty(ref isHasOther, value);
        }
    }
}
