/*
 * Provides the shared base for view models. Property setters go through SetProperty, which raises
 * PropertyChanged only when a value really changes. The FuncId setter also sets the title, records
 * the current function in Constants and writes an entry log. Call and SendSms are paid actions:
 * each reads the user's server balance, asks for confirmation and then navigates through Shell.
 * The log methods and both actions are async void, so callers cannot await them. Call and SendSms
 * catch errors and pass them to ExceptionHelper; the WriteLog overloads do not catch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Core;

namespace TALVITIA.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title = String.Empty;
        bool isBusy = false;
        /// <summary>
        /// Protected so derived view models can fill it. When it is null or empty, WriteLog leaves
        /// the company out of the log text.
        /// </summary>
        protected string companyName;
        protected String funcId;

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }
        public String CompanyName
        { 
            get => companyName;
            set{
                SetProperty(ref companyName, value);
            }
        }
        /// <summary>
        /// The steps run in this order. The value is stored first, then the title is looked up in
        /// Constants.Funcs by that id, then the id is published globally and logged. The id must be
        /// a key of Constants.Funcs, because it is read through the indexer without a check. The
        /// result of SetProperty is ignored, so setting the same id twice still writes two log
        /// entries.
        /// </summary>
        public String FuncId
        {
            get => funcId;
            set
            {
                SetProperty(ref funcId, value);
                Title =Constants.Funcs[funcId].FuncName;
                Constants.CurrentFuncID = value;
                WriteLog(FuncId);
            }
        }
        /// <summary>
        /// Returns false, and raises nothing, when EqualityComparer&lt;T&gt;.Default finds the
        /// values equal. For example, setting IsBusy from false to false fires no event. Otherwise
        /// it assigns the value, runs onChanged before notifying, and raises PropertyChanged with
        /// the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Builds one Log from the current login info and the function's name in Constants.Funcs,
        /// then posts it with a new client. Because it is async void, failures of CreateAsync go to
        /// the synchronization context, not to the caller.
        /// </summary>
        public async void WriteLog(String funcid)
        {
            // This is a case-sensitive substring test, so any id that contains "MA06" anywhere,
            // such as "MA0602", is never logged.
            if (funcid.Contains("MA06"))
            {
                return;
            }
            Log log = new Log
            {
                LogId = Guid.NewGuid(),
                OpTime = DateTime.Now,
                UserId=Constants.CurrentLoginInfo.UserID,
                CompanyId=Constants.CurrentLoginInfo.CompanyID,
                Source=Constants.Funcs[funcid].FuncName,
                OpContent=string.Format("进入{0}", Constants.Funcs[funcid].FuncName),
                MobileOs=Constants.CurrentLoginInfo.MobileOS,
                AppVersion=Constants.AppVersion,
                FuncId=funcid,
                Mobile= Constants.CurrentLoginInfo.Mobile
            };
            // With a company name set, the default content is replaced by a version that also
            // names the company.
            if (!string.IsNullOrEmpty(companyName))
            {
                log.OpContent= string.Format("进入{0}，企业{1}", Constants.Funcs[funcid].FuncName, companyName);
               
            }

            TALVITIAClient<Log> _client = new TALVITIAClient<Log>("Log");
            await _client.CreateAsync(log);
        }

        /// <summary>
        /// Like the overload above, but the caller supplies the content text and companyName is not
        /// added.
        /// </summary>
        public async void WriteLog(String funcid, String opdesc)
        {
            if (funcid.Contains("MA06"))
            {
                return;
            }
            Log log = new Log
            {
                LogId = Guid.NewGuid(),
                OpTime = DateTime.Now,
                UserId = Constants.CurrentLoginInfo.UserID,
                CompanyId = Constants.CurrentLoginInfo.CompanyID,
                Source = Constants.Funcs[funcid].FuncName,
                OpContent = opdesc,
                MobileOs = Constants.CurrentLoginInfo.MobileOS,
                AppVersion = Constants.AppVersion,
                FuncId = funcid,
                Mobile = Constants.CurrentLoginInfo.Mobile
            };

            TALVITIAClient<Log> _client = new TALVITIAClient<Log>("Log");
            await _client.CreateAsync(log);
        }
        /// <summary>
        /// Buying a phone number needs at least 5 credits on the server-side account, and the user
        /// confirms before the purchase. The page is disabled during the request; an error is
        /// shown through the shared handler.
        /// </summary>
        protected async void Call(Guid id, Guid? psnid, ContentPage page,bool isCus = false)
        {
            try
            {
                // Logged under "MA01" before the balance check, so an entry is written even if the
                // user stops at a dialog.
                WriteLog("MA01", string.Format("进入打电话，企业：{0}", companyName));           
                var uinfo = await new TALVITIAClient<Account>("Account").GetAsync(Constants.CurrentLoginInfo.UserID);
                // Needs at least 5 on the account. For example, with a TotalAccount of 4 the user
                // is offered a top-up, which opens MyAccountPage with FuncId MA0502. The method
                // returns either way.
                if (uinfo.TotalAccount < 5)
                {
                    if (await Shell.Current.DisplayAlert("", "账户余额不足5个云豆，无法使用此服务，是否立即充值？", "确认", "取消"))
                    {
                        await Shell.Current.GoToAsync(
                         "MyAccountPage?" +
                         "FuncId=MA0502");
                    }
                    return;

                }
                if (!(await Shell.Current.DisplayAlert("获得电话将消耗5个云豆，确认获取吗？", "如号码无效请在客户详情中投诉，审核后退还", "立即获取", "取消")))
                {
                    return;

                }
                // The page is disabled only after the user confirms, for the length of the number
                // request.
                page.IsEnabled = false;
                String cusid = "";
                // isCus picks the Customer or the Resource endpoint. Both post "GetMobileNum" with
                // the id, and with psnid sent as the text "null" when it is absent.
                if (isCus)
                {
                    var client = new TALVITIAClient<Customer>("Customer");
                    Dictionary<String, String> keyValues = new Dictionary<String, String>();
                    keyValues.Add("id", id.ToString());
                    keyValues.Add("psnid", psnid == null ? "null" : psnid.ToString());
                    cusid = await client.DoPostString("GetMobileNum", keyValues);
                }
                else
                {
                    var client = new TALVITIAClient<Resource>("Resource");
                    Dictionary<String, String> keyValues = new Dictionary<String, String>();
                    keyValues.Add("id", id.ToString());
                    keyValues.Add("psnid", psnid == null ? "null" : psnid.ToString());
                    cusid = await client.DoPostString("GetMobileNum", keyValues);
                }
                page.IsEnabled = true;
                // A non-empty result is taken as a customer id and opens CsmDetailPage for it. An
                // empty result shows nothing.
                if (!String.IsNullOrEmpty(cusid))
                {
                    await Shell.Current.DisplayAlert("", "已获得电话，在【联系客户】->【客户管理】中查看！", "前往【客户管理】");

                    await Shell.Current.GoToAsync(
                      "CsmDetailPage?" +
                      "FuncId=MA030302&" +
                      $"CusId={cusid}");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        protected async void SendSms(Guid id,  bool isCus = false)
        {
            try
            {
                WriteLog("MA01", string.Format("进入发短信，企业：{0}", companyName));
                var uinfo = await new TALVITIAClient<Account>("Account").GetAsync(Constants.CurrentLoginInfo.UserID);
                // The same flow as Call, but the threshold is 1, so a balance of 0 leads to the
                // top-up offer.
                if (uinfo.TotalAccount < 1)
                {
                    if (await Shell.Current.DisplayAlert("", "账户余额不足1个云豆，无法使用此服务，是否立即充值？", "确认", "取消"))
                    {
                        await Shell.Current.GoToAsync(
                         "MyAccountPage?" +
                         "FuncId=MA0502");
                    }
                    return;

                }

                if (!(await Shell.Current.DisplayAlert("是否立即发送短信？", "每条短信将消耗1个云豆。", "立即发短信", "取消")))
                {
                    return;

                }
                List<Guid> cusList = new List<Guid>();
                cusList.Add(id );

                // The next page reads its ids from the shared Constants.CusIDList, not from the
                // query string. Customer ids are passed as they are. Resource ids first go through
                // NewCollect, and a null reply means no navigation.
                if (isCus)
                {
                    Constants.CusIDList = cusList;
                    await Shell.Current.GoToAsync(
                   "CreateSendPlanPage?" +
                   "FuncId=MA030402");
                }
                else
                {
                    var newcuslist = await new TALVITIAClient<Resource>("Resource").NewCollect(cusList);
                    if (newcuslist != null)
                    {
                        Constants.CusIDList = newcuslist.ToList();
                        await Shell.Current.GoToAsync(
                  "CreateSendPlanPage?" +
                  "FuncId=MA030402");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler first means that an unsubscribe between the check and the call
            // cannot leave a null delegate to invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
