/*
 * Backs the detail page of one resource and its contact persons. Shell supplies CompanyName,
 * FuncId and ResId from the query string, and setting ResId starts LoadResource and
 * LoadResPersons, two async void loads that run side by side. LoadResource fills the address,
 * contact, tag and count properties, keeps the record in resource and styles the page's btnCollect
 * button. LoadResPersons refills ResourcePersons with up to 20 persons and decides for each person
 * whether a call action is shown. The commands forward a tapped person to base-class call and SMS
 * helpers, or open a complaint popup.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Plugin.Settings;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(CompanyName), "CompanyName")]
    [QueryProperty(nameof(FuncId), "FuncId")]
    [QueryProperty(nameof(ResId), "ResId")]
    public class ResourceDetailViewModel : BaseViewModel
    {
        #region 变量
        ResourceDetailPage _page;
        TALVITIAClient<Resource> client;
        #endregion

        #region 构造函数
        /// <summary>
        /// The commands and the person collection are created here, before Shell applies any query
        /// property, so the ResId setter can fill ResourcePersons as soon as it runs.
        /// </summary>
        public ResourceDetailViewModel(ResourceDetailPage page)
        {
            _page = page;
            client = new TALVITIAClient<Resource>("Resource");
            ResourcePersons = new ObservableCollection<ResourcePerson>();

            btnComplaint = new Command(btnComplaint_Clicked);
            btnCall = new Command<ResourcePerson>(btnCall_Clicked);
            btnSendSms = new Command<ResourcePerson>(btnSendSms_Clicked);
        }
        #endregion

        #region 按钮
        /// 举报按钮
        public Command btnComplaint { get; }
        /// <summary>
        /// Passes this view model to ComplaintPage, which is pushed as a popup over the current
        /// page.
        /// </summary>
        private async void btnComplaint_Clicked()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ComplaintPage(this));
        }
        /// <summary>
        /// Navigates one level back in Shell navigation.
        /// </summary>
        public async void Exit()
        {
            await Shell.Current.GoToAsync("..");
        }

        /// 回拨电话
        public Command<ResourcePerson> btnCall { get; }
        private void btnCall_Clicked(ResourcePerson v)
        {
            // ResId is cast to Guid and passed to the base-class Call, together with the person's
            // ResPersonId and the page. The resource list calls the same helper with null in place
            // of a person.
            Call((Guid)v.ResId, v.ResPersonId, _page);
        }

        /// 发送短信
        public Command<ResourcePerson> btnSendSms { get; }
        private void btnSendSms_Clicked(ResourcePerson v)
        {
            // Only the resource Id is passed; the tapped person itself is not given to SendSms.
            SendSms((Guid)v.ResId);
        }
        #endregion

        #region 属性
        #region 绑定参数
        private string resId;
        public string ResId
        {
            get => resId;
            set
            {
                // Both loads start on every set, even when the value is unchanged, and neither is
                // awaited.
                SetProperty(ref resId, value);
                LoadResource();
                LoadResPersons();
            }
        }
        #endregion

        #region 绑定显示属性
        /// 人员列表数据源
        public ObservableCollection<ResourcePerson> ResourcePersons { get; }

        private string country;
        /// 国家
        public string Country
        {
            get => country;
            set { SetProperty(ref country, value); }
        }
        private string province;
        /// 省份
        public string Province
        {
            get => province;
            set { SetProperty(ref province, value); }
        }
        private string city;
        /// 城市
        public string City
        {
            get => city;
            set { SetProperty(ref city, value); }
        }
        private string mobile;
        /// 联系方式
        public string Mobile
        {
            get => mobile;
            set { SetProperty(ref mobile, value); }
        }
        private string message;
        private string contacts;
        /// 联系人
        public string Contacts
        {
            get => contacts;
            set { SetProperty(ref contacts, value); }
        }
        private string district;
        /// 行业
        public string District
        {
            get => district;
            set { SetProperty(ref district, value); }
        }
        private string website;
        /// 网址
        public string WebSite
        {
            get => website;
            set { SetProperty(ref website, value); }
        }
        private string mailbox;
        /// 邮箱
        public string MailBox
        {
            get => mailbox;
            set { SetProperty(ref mailbox, value); }
        }
        /// <summary>
        /// ContactsDisplay and MobileDisplay are copied unchanged from the record. This class never
        /// derives them from Contacts or Mobile.
        /// </summary>
        private string contactsDisplay;
        /// 联系人显示
        public string ContactsDisplay
        {
            get => contactsDisplay;
            set { SetProperty(ref contactsDisplay, value); }
        }
        private string mobileDisplay;
        /// 联系方式显示
        public string MobileDisplay
        {
            get => mobileDisplay;
            set { SetProperty(ref mobileDisplay, value); }
        }
        #endregion

        #region 业务属性
        private string tag1;
        private string tag2;
        private string tag3;
        private string tag4;
        private string tag5;
        private string tag6;
        public string Tag1
        {
            get => tag1;
            set { SetProperty(ref tag1, value); }
        }
        public string Tag2
        {
            get => tag2;
            set { SetProperty(ref tag2, value); }
        }
        public string Tag3
        {
            get => tag3;
            set { SetProperty(ref tag3, value); }
        }
        public string Tag4
        {
            get => tag4;
            set { SetProperty(ref tag4, value); }
        }
        public string Tag5
        {
            get => tag5;
            set { SetProperty(ref tag5, value); }
        }
        public string Tag6
        {
            get => tag6;
            set { SetProperty(ref tag6, value); }
        }
        private int bossCount;
        private int buyerCount;
        private int salesCount;
        private int otherCount;
        /// 类型总数
        public int BossCount
        {
            get => bossCount;
            set { SetProperty(ref bossCount, value); }
        }
        public int BuyerCount
        {
            get => buyerCount;
            set { SetProperty(ref buyerCount, value); }
        }
        public int SalesCount
        {
            get => salesCount;
            set { SetProperty(ref salesCount, value); }
        }
        public int OtherCount
        {
            get => otherCount;
            set { SetProperty(ref otherCount, value); }
        }
        /// <summary>
        /// Each IsHas flag is copied from the record. None is computed here from the tag text or
        /// the counts.
        /// </summary>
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
        /// 是否有标签
        public bool IsHasTag1
        {
            get => isHasTag1;
            set { SetProperty(ref isHasTag1, value); }
        }
        public bool IsHasTag2
        {
            get => isHasTag2;
            set { SetProperty(ref isHasTag2, value); }
        }
        public bool IsHasTag3
        {
            get => isHasTag3;
            set { SetProperty(ref isHasTag3, value); }
        }
        public bool IsHasTag4
        {
            get => isHasTag4;
            set { SetProperty(ref isHasTag4, value); }
        }
        public bool IsHasTag5
        {
            get => isHasTag5;
            set { SetProperty(ref isHasTag5, value); }
        }
        public bool IsHasTag6
        {
            get => isHasTag6;
            set { SetProperty(ref isHasTag6, value); }
        }
        /// 是否有类型
        public bool IsHasBoss
        {
            get => isHasBoss;
            set { SetProperty(ref isHasBoss, value); }
        }
        public bool IsHasBuyer
        {
            get => isHasBuyer;
            set { SetProperty(ref isHasBuyer, value); }
        }
        public bool IsHasSales
        {
            get => isHasSales;
            set { SetProperty(ref isHasSales, value); }
        }
        public bool IsHasOther
        {
            get => isHasOther;
            set { SetProperty(ref isHasOther, value); }
        }
        #endregion

        /// 对象实体属性
        public Resource resource { get; set; }
        #endregion

        #region 加载数据
        /// 加载基本资料
        private async void LoadResource()
        {
            try
            {
                // resId is parsed here, so a null or malformed value throws into the catch below
                // and nothing is bound. LoadResPersons gets the same value unparsed as its filter.
                Resource result = await client.GetAsync(Guid.Parse(resId));
                // A null result leaves every property and the previous resource unchanged.
                if (result != null)
                {
                    resource = result;

                    #region 绑定资料
                    // Overwrites the CompanyName taken from the query string with the server's
                    // value.
                    CompanyName = result.CompanyName;
                    Country = result.Country;
                    Province = result.Province;
                    City = result.City;
                    Contacts = result.Contacts;
                    District = result.District;
                    MailBox = result.MailBox;
                    WebSite = result.WebSite;
                    Mobile = result.Mobile;
                    ContactsDisplay = result.ContactsDisplay;
                    MobileDisplay = result.MobileDisplay;

                    // btnCollect must exist in the page and be a Button. Otherwise the cast yields
                    // null, the first style assignment throws into the shared handler, and the tag
                    // and count properties below stay unset.
                    Button btnCollection = _page.FindByName("btnCollect") as Button;
                    // A followed resource gets gray text and border on white. Any other IsCollect
                    // value gets "+关注" with the #DD492B text and border colour.
                    if (result.IsCollect == true)
                    {
                        btnCollection.Text = "已关注";
                        btnCollection.TextColor = Color.Gray;
                        btnCollection.BorderColor = Color.Gray;
                        btnCollection.BackgroundColor = Color.White;
                    }
                    else
                    {
                        btnCollection.Text = "+关注";
                        btnCollection.TextColor = Color.FromHex("#DD492B");
                        btnCollection.BorderColor = Color.FromHex("#DD492B");
                        btnCollection.BackgroundColor = Color.White;
                    }
                    Tag1 = result.Tag1;
                    Tag2 = result.Tag2;
                    Tag3 = result.Tag3;
                    Tag4 = result.Tag4;
                    Tag5 = result.Tag5;
                    Tag6 = result.Tag6;
                    BossCount = result.BossCount;
                    BuyerCount = result.BuyerCount;
                    SalesCount = result.SalesCount;
                    OtherCount = result.OtherCount;
                    IsHasTag1 = result.IsHasTag1;
                    IsHasTag2 = result.IsHasTag2;
                    IsHasTag3 = result.IsHasTag3;
                    IsHasTag4 = result.IsHasTag4;
                    IsHasTag5 = result.IsHasTag5;
                    IsHasTag6 = result.IsHasTag6;
                    IsHasBoss = result.IsHasBoss;
                    IsHasBuyer = result.IsHasBuyer;
                    IsHasSales = result.IsHasSales;
                    IsHasOther = result.IsHasOther;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// 加载通讯列表
        private async void LoadResPersons()
        {
            try
            {
                // The list is cleared before the request, so the page shows no persons while it is
                // pending.
                ResourcePersons.Clear();
                // 注意此出设置了条数，20条
                TALVITIAClient<ResourcePerson> _rpclient = new TALVITIAClient<ResourcePerson>("ResourcePerson");
                // Only page 1 with 20 entries is requested, and nothing here asks for more. A
                // resource with 25 persons therefore shows the first 20.
                var result = await _rpclient.GetListByWhereAsync(this.ResId, 1, 20);
                if (result != null)
                {
                    foreach (var item in result)
                    {
                        // A call action shows only when Constants.Funcs contains "MA0102" and the
                        // person's IsAuthorize is false; every other combination hides it.
                        // ResourceViewModel uses the same key to set IsShowCall for its whole
                        // list.
                        if (Constants.Funcs.ContainsKey("MA0102"))
                        {
                            if (item.IsAuthorize == false)
                            {
                                item.IsShowCall = true;
                            }
                            else
                            {
                                item.IsShowCall = false;
                            }
                        }
                        else
                        {
                            item.IsShowCall = false;
                        }
                        // Errors during the load are shown through the shared handler. Whatever
                        // was added before the failure stays visible.
                        ResourcePersons.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        #endregion
    }
}
