/*
 * Backs the customer detail page. Shell navigation supplies CusId, FuncId and CompanyName as query
 * values, and setting CusId fetches the customer, copies its fields into bindable properties, then
 * loads its contact records and contact persons into two observable collections. Commands bound to
 * the page can delete the customer, add or delete contact persons, open a complaint popup, create,
 * edit or delete contact records, and dial or text a person. Calling or texting logs a new contact
 * record through ContactRecordDataStore and reloads the record list. Lookups and deletions each
 * create a new TALVITIAClient named after the resource, and each deletion reloads only the
 * collection it changed.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty("CompanyName", "CompanyName")]
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(CusId), nameof(CusId))]
    public class CsmDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Page this view model is bound to. It is used for confirmation dialogs and to find the
        /// persons list by name after a reload.
        /// </summary>
        CsmDetailPage _page;
        /// <summary>
        /// Both collections are built here, before any load can run, because LoadCusPersons and
        /// LoadContactRecord clear them. The person and record commands take the tapped item as
        /// their parameter, while btnDelete and btnAddPerson act on the current CusId.
        /// </summary>
        public CsmDetailViewModel(CsmDetailPage page)
        {
            _page = page;
            CustomerPersons = new ObservableCollection<CustomerPerson>();
            ContactRecords = new ObservableCollection<ContactRecord>();
            btnCall = new Command<CustomerPerson>(btnCall_Clicked);
            btnDeletePerson = new Command<CustomerPerson>(btnDeletePerson_Clicked);
            btnMsg = new Command<CustomerPerson>(btnMsg_Clicked);
            btnCreateContactRecord = new Command<CustomerPerson>(btnAddRecord_Clicked);
            btnEditRecord = new Command<ContactRecord>(btnEditRecord_Clicked);
            btnDeleteRecord = new Command<ContactRecord>(btnDeleteRecord_Clicked);
            btnDelete = new Command(btnDelete_Clicked);
            btnAddPerson = new Command(btnAddPerson_Clicked);
            btnComplaint = new Command<CustomerPerson>(btnComplaint_Clicked);
        }
        public Command btnDelete { get; }
        /// <summary>
        /// Deletes the whole customer by CusId after confirmation. Only when the server reports
        /// success does it show a notice and navigate one level back out of the detail page; a
        /// false result leaves the page as it is, with no message.
        /// </summary>
        async void btnDelete_Clicked()
        {
            if (await Shell.Current.DisplayAlert("是否删除此客户？", "该客户相关信息将被彻底删除且不可恢复！", "确定","取消"))
            {
                var webservice = new TALVITIAClient<bool>("Customer");
                bool success = await webservice.DeleteAsync(CusId);
                if (success)
                {
                    await Shell.Current.DisplayAlert("已删除！", "", "知道了");
                    await Shell.Current.GoToAsync("..");
                }
            }
        }
        public Command btnAddPerson { get; }
        /// <summary>
        /// Opens the create-contact-person page for this customer with a fixed function id and the
        /// current CusId; any navigation exception is caught and dropped.
        /// </summary>
        async void btnAddPerson_Clicked()
        {
            try
            {
                await Shell.Current.GoToAsync($"CreateCustomerPersonPage?FuncId=MA030303&CusId={CusId}");
            }
            catch (Exception)
            {
            }
        }
        public Command<CustomerPerson> btnDeletePerson { get; }
        /// <summary>
        /// Deletes one contact person by CusPersonId after confirmation. It then rebuilds
        /// CustomerPersons from the server instead of removing the item locally, so the list
        /// reflects server state.
        /// </summary>
        async void btnDeletePerson_Clicked(CustomerPerson v)
        {
            try
            {
                if (await _page.DisplayAlert("", "是否删除当前联系人？", "确定", "取消"))
                {
                    var webservice = new TALVITIAClient<bool>("CustomerPerson");
                    bool success = await webservice.DeleteAsync(v.CusPersonId.ToString());
                    if (success)
                    {
                        await _page.DisplayAlert("客户管理", "删除成功！", "知道了");
                        await LoadCusPersons();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public Command<CustomerPerson> btnComplaint { get; }
        /// <summary>
        /// Opens a complaint popup for the tapped person and arranges a reload of the person list
        /// when a popup is popped.
        /// </summary>
        async void btnComplaint_Clicked(CustomerPerson psn)
        {
            await PopupNavigation.Instance.PushAsync(new ComplaintPersonPage(psn), true);
            // Subscribes after the push; the handler removes itself when this popup closes, so
            // each close reloads the contacts once.
            PopupNavigation.Instance.Popped += Instance_PoppedAsync;
        }
        /// <summary>
        /// Unsubscribing before the awaited reload means repeated complaint taps never stack
        /// handlers, and one Popped event triggers only one reload.
        /// </summary>
        async void Instance_PoppedAsync(object sender, PopupNavigationEventArgs e)
        {
            PopupNavigation.Instance.Popped -= Instance_PoppedAsync;
            await LoadCusPersons();
        }
        public Command<CustomerPerson> btnCreateContactRecord { get; }
        /// <summary>
        /// Opens the create-record page for the tapped person. The function id keeps the first six
        /// characters of FuncId and appends 04, so MA030302 becomes MA030304; a FuncId shorter than
        /// six characters throws, and the exception is caught here. The person reload runs as soon
        /// as the navigation task completes.
        /// </summary>
        async void btnAddRecord_Clicked(CustomerPerson v)
        {
            try
            {
                await Shell.Current.GoToAsync($"CreateContactRecordPage?FuncId={this.FuncId.Substring(0, 6)}04&CusId={CusId}&CusPersonId={v.CusPersonId}");
                await LoadCusPersons();
            }
            catch (Exception)
            {
            }
        }

        public Command<ContactRecord> btnDeleteRecord { get; }
        /// <summary>
        /// Deletes one contact record by RecordId after confirmation and reloads ContactRecords
        /// only on success.
        /// </summary>
        async void btnDeleteRecord_Clicked(ContactRecord v)
        {
            try
            {
                if (await _page.DisplayAlert("", "是否删除当前记录？", "确定", "取消"))
                {
                    var webservice = new TALVITIAClient<bool>("ContactRecord");
                    bool success = await webservice.DeleteAsync(v.RecordId.ToString());
                    if (success)
                    {
                        await _page.DisplayAlert("", "删除成功！", "知道了");
                        await LoadContactRecord();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public Command<ContactRecord> btnEditRecord { get; }
        /// <summary>
        /// Hands the whole record to the create-record page as JSON in the RecordObj query value.
        /// URL-encoding keeps characters such as &amp; and = inside the JSON from splitting the
        /// query string. The function id is built as in btnAddRecord_Clicked but with suffix 08, so
        /// MA030302 becomes MA030308.
        /// </summary>
        async void btnEditRecord_Clicked(ContactRecord v)
        {
            try
            {
                var jsonString = UrlEncoder.Default.Encode(JsonHelper.Serialize(v));
                await Shell.Current.GoToAsync($"CreateContactRecordPage?FuncId={this.FuncId.Substring(0, 6)}08&RecordObj={jsonString}");
            }
            catch (Exception)
            {
            }
        }
        public Command<CustomerPerson> btnCall { get; }
        /// <summary>
        /// Opens the dialer with the person's mobile number, then logs a record of type 0 with a
        /// fixed note, the current time and the person's CusId and CusPersonId. It reloads the
        /// record list so the new entry appears; errors go to ExceptionHelper.
        /// </summary>
        async void btnCall_Clicked(CustomerPerson v)
        {
            try
            {
                PhoneDialer.Open(v.Mobile);
                //添加记录
                var record = new ContactRecordDataStore();
                await record.Create(v.CusId.ToString(), v.CusPersonId.ToString(), DateTime.Now, 0, "电话沟通");
                await LoadContactRecord();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        public Command<CustomerPerson> btnMsg { get; }
        /// <summary>
        /// Sends an SMS prefilled with a greeting built from PersonDisplay, then logs a record of
        /// type 1 and reloads the records. Unlike btnCall_Clicked, any exception here is caught and
        /// dropped without going to ExceptionHelper.
        /// </summary>
        async void btnMsg_Clicked(CustomerPerson v)
        {
            try
            {
                string msgText = $"尊敬的{v.PersonDisplay}，";
                await SmsHelper.SendSms(msgText, v.Mobile);
                //添加记录
                var record = new ContactRecordDataStore();
                await record.Create(v.CusId.ToString(), v.CusPersonId.ToString(), DateTime.Now, 1, "发了一条短信");
                await LoadContactRecord();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Full customer object from the last successful LoadCustomer; the bindable properties
        /// below hold copies of its fields.
        /// </summary>
        public Customer customer { get; set; }
        string cusId;

        public string CusId
        {
            get { return cusId; }
            // This setter normally runs through the Shell query property. It stores the value
            // before starting LoadCustomer, which reads cusId. LoadCustomer is async void and is
            // not awaited, so the setter returns while the fetch is still pending.
            set { SetProperty(ref cusId, value); LoadCustomer(); }
        }
        /// <summary>
        /// Fetches the customer by cusId parsed as a Guid; a value that is not a Guid throws and
        /// goes to ExceptionHelper. A null result returns before any field is copied and before
        /// either list is loaded. Otherwise contact records load first and contact persons second,
        /// one after the other.
        /// </summary>
        public async void LoadCustomer()
        {
            try
            {
                var webservice = new TALVITIAClient<Customer>("Customer");
                var data = await webservice.GetAsync(Guid.Parse(cusId));
                if (data == null)
                {
                    return;
                }
                this.customer = data;
                this.CusName = data.CusName;
                this.Country = data.Country;
                this.Province = data.Province;
                this.ContactsDisplay = data.ContactsDisplay;
                this.District = data.District;
                this.MailBox = data.MailBox;
                this.MobileDisplay = data.MobileDisplay;
                this.City = data.City;
                this.SendState = data.SendState;
                this.ContactState = data.ContactState;
                this.Define1 = data.Define1;
                this.Tag1 = data.Tag1;
                this.Tag2 = data.Tag2;
                this.Tag3 = data.Tag3;
                this.Tag4 = data.Tag4;
                this.Tag5 = data.Tag5;
                this.Tag6 = data.Tag6;
                this.BossCount = data.BossCount;
                this.BuyerCount = data.BuyerCount;
                this.SalesCount = data.SalesCount;
                this.OtherCount = data.OtherCount;
                this.IsHasTag1 = data.IsHasTag1;
                this.IsHasTag2 = data.IsHasTag2;
                this.IsHasTag3 = data.IsHasTag3;
                this.IsHasTag4 = data.IsHasTag4;
                this.IsHasTag5 = data.IsHasTag5;
                this.IsHasTag6 = data.IsHasTag6;
                this.IsHasBoss = data.IsHasBoss;
                this.IsHasBuyer = data.IsHasBuyer;
                this.IsHasSales = data.IsHasSales;
                this.IsHasOther = data.IsHasOther;
                await LoadContactRecord();
                await LoadCusPersons();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        public ObservableCollection<CustomerPerson> CustomerPersons { get; }
        public async Task LoadCusPersons()
        {
            try
            {
                // Clearing first makes a reload replace the list instead of appending to it.
                CustomerPersons.Clear();
                var webservice = new TALVITIAClient<CustomerPerson>("CustomerPerson");
                // Requests page 1 with up to 100 persons filtered by CusId, so a customer with
                // more persons than that shows only the first 100.
                var data = await webservice.GetListByWhereAsync(CusId, 1, 100);
                if (data != null)
                {
                    foreach (var psn in data)
                    {
                        // Only authorized persons are listed, with MobileDisplay set to the raw
                        // Mobile. An unauthorized person gets a fixed ContactState label and is
                        // not added to the collection.
                        if (psn.IsAuthorize)
                        {
                            psn.MobileDisplay = psn.Mobile;
                            CustomerPersons.Add(psn);
                        }
                        else
                        {
                            psn.ContactState = "未授权";
                        }
                    }
                    (_page.FindByName("lstCusPersons") as CollectionView).ScrollTo(0, 0, ScrollToPosition.MakeVisible, true);
                }
            }
            catch (Exception)
            {

            }
        }
        public ObservableCollection<ContactRecord> ContactRecords { get; }
        public async Task LoadContactRecord()
        {
            try
            {
                // Clearing first makes each reload replace the records rather than duplicate them.
                ContactRecords.Clear();
                var client = new TALVITIAClient<ContactRecord>("ContactRecord");
                // Fetches page 1 with up to 100 records filtered by CusId.
                var data = await client.GetListByWhereAsync(CusId, 1, 100);
                if (data != null)
                {
                    foreach (var element in data)
                    {
                        // Define2 holds the contact name shown for the record. It is the full
                        // Contacts value when the record is authorized or the name is null or
                        // empty; otherwise it is the first character followed by two asterisks, so
                        // ABC becomes A**.
                        element.Define2 = element.IsAuthorize || string.IsNullOrEmpty(element.Contacts) ? element.Contacts : element.Contacts[0] + "**";
                        ContactRecords.Add(element);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The properties below are bindable values, most of them filled by LoadCustomer from the
        /// fetched customer. SetProperty raises change notification so the page updates when they
        /// change.
        /// </summary>
        string cusName;
        public string CusName
        {
            get { return cusName; }
            set { SetProperty(ref cusName, value); }
        }
        string country;
        public string Country
        {
            get { return country; }
            set { SetProperty(ref country, value); }
        }
        string province;
        public string Province
        {
            get { return province; }
            set { SetProperty(ref province, value); }
        }
        string city;
        public string City
        {
            get { return city; }
            set { SetProperty(ref city, value); }
        }
        string mobiledisplay;
        public string MobileDisplay
        {
            get { return mobiledisplay; }
            set { SetProperty(ref mobiledisplay, value); }
        }
        string contactsDisplay;
        public string ContactsDisplay
        {
            get { return contactsDisplay; }
            set { SetProperty(ref contactsDisplay, value); }
        }
        string district;
        public string District
        {
            get { return district; }
            set { SetProperty(ref district, value); }
        }
        string website;
        public string WebSite
        {
            get { return website; }
            set { SetProperty(ref website, value); }
        }
        string mailbox;
        public string MailBox
        {
            get { return mailbox; }
            set { SetProperty(ref mailbox, value); }
        }
        string define1;
        public string Define1
        {
            get { return define1; }
            set { SetProperty(ref define1, value); }
        }
        string define2;
        public string Define2
        {
            get { return define2; }
            set { SetProperty(ref define2, value); }
        }
        string sendState;
        public string SendState
        {
            get { return sendState; }
            set { SetProperty(ref sendState, value); }
        }
        string contactState;
        public string ContactState
        {
            get { return contactState; }
            set { SetProperty(ref contactState, value); }
        }
        string tag1;
        public string Tag1
        {
            get { return tag1; }
            set { SetProperty(ref tag1, value); }
        }
        string tag2;
        public string Tag2
        {
            get { return tag2; }
            set { SetProperty(ref tag2, value); }
        }
        string tag3;
        public string Tag3
        {
            get { return tag3; }
            set { SetProperty(ref tag3, value); }
        }
        string tag4;
        public string Tag4
        {
            get { return tag4; }
            set { SetProperty(ref tag4, value); }
        }
        string tag5;
        public string Tag5
        {
            get { return tag5; }
            set { SetProperty(ref tag5, value); }
        }
        string tag6;
        public string Tag6
        {
            get { return tag6; }
            set { SetProperty(ref tag6, value); }
        }
        /// <summary>
        /// The per-role person counts and the IsHas flags are copied straight from the customer
        /// object; nothing here recomputes them from CustomerPersons.
        /// </summary>
        int bossCount;
        public int BossCount
        {
            get { return bossCount; }
            set { SetProperty(ref bossCount, value); }
        }
        int buyerCount;
        public int BuyerCount
        {
            get { return buyerCount; }
            set { SetProperty(ref buyerCount, value); }
        }
        int salesCount;
        public int SalesCount
        {
            get { return salesCount; }
            set { SetProperty(ref salesCount, value); }
        }
        int otherCount;
        public int OtherCount
        {
            get { return otherCount; }
            set { SetProperty(ref otherCount, value); }
        }
        bool isHasTag1;
        public bool IsHasTag1
        {
            get { return isHasTag1; }
            set { SetProperty(ref isHasTag1, value); }
        }
        bool isHasTag2;
        public bool IsHasTag2
        {
            get { return isHasTag2; }
            set { SetProperty(ref isHasTag2, value); }
        }
        bool isHasTag3;
        public bool IsHasTag3
        {
            get { return isHasTag3; }
            set { SetProperty(ref isHasTag3, value); }
        }
        bool isHasTag4;
        public bool IsHasTag4
        {
            get { return isHasTag4; }
            set { SetProperty(ref isHasTag4, value); }
        }
        bool isHasTag5;
        public bool IsHasTag5
        {
            get { return isHasTag5; }
            set { SetProperty(ref isHasTag5, value); }
        }
        bool isHasTag6;
        public bool IsHasTag6
        {
            get { return isHasTag6; }
            set { SetProperty(ref isHasTag6, value); }
        }
        bool isHasBoss;
        public bool IsHasBoss
        {
            get { return isHasBoss; }
            set { SetProperty(ref isHasBoss, value); }
        }
        bool isHasBuyer;
        public bool IsHasBuyer
        {
            get { return isHasBuyer; }
            set { SetProperty(ref isHasBuyer, value); }
        }
        bool isHasSales;
        public bool IsHasSales
        {
            get { return isHasSales; }
            set { SetProperty(ref isHasSales, value); }
        }
        bool isHasOther;
        public bool IsHasOther
        {
            get { return isHasOther; }
            set { SetProperty(ref isHasOther, value); }
        }
    }
}
