using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Services.API;
using TALVITIA.Services.Cache;
using TALVITIA.ViewModels.Home;
using TALVITIA.Views.Common;
using TALVITIA.Views.Components;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourceDetailPage : ContentPage
    {
        /// <summary>
        /// 从资源设施设备登录
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="para"></param>
        /// <returns></returns>
        public string LoadEquipment<TModel>(Item<TModel> para) where TModel : UModel
        {
            // Checks run in a fixed order and only the first failure is reported; resource and
            // equipment are signed in only when every check passes, and an empty return means
            // success.
            dynamic model = para.Value;
            if (model == null)
                return "设备信息读取失败";

            // Null Code, RMCCode and TmpName are turned into empty strings on the model itself, so
            // the caller's item is changed even when sign-in is refused.
            model.Code = model.Code ?? string.Empty;
            model.RMCCode = model.RMCCode ?? string.Empty;
            model.TmpName = model.TmpName ?? string.Empty;

            var rlt = string.Empty;
            if (string.IsNullOrEmpty(model.Code))
            {
                rlt = "所在资源信息缺失, 该设备没有社区资源，无法快速登录";
            }
            else if (string.IsNullOrEmpty(model.RMCCode))
            {
                rlt = "所在资源信息缺失，该设备没有社区资源，无法快速登录";
            }
            else if (string.IsNullOrEmpty(model.DeviceNumber))
            {
                rlt = "该设备未绑定设备号，无法快速登录";
            }
            else if (!string.IsNullOrEmpty(para.Name))
            {
                // A non-empty Name on the item marks the equipment as busy, which blocks sign-in
                // even when every code is present.
                rlt = $"{para.Name} 设备正在执行任务，请耐心等待";
            }
            else
            {
                //登录资源
                model.RMCId = model.RMCId ?? string.Empty;

                // The resource item is built from the equipment's RMC fields, with RMCCode passed
                // twice and the equipment's own Code and TmpName as the parent.
                var items = PageStorageHelper.Instance().GetSourceItem(dtoId: model.RMCId, name: model.RMCName, code: model.RMCCode, code1: model.RMCCode, parentName: model.TmpName, parentcode1: model.Code);
                ResourceService.Instance.LoadResource(items);

                //登录设施
                PageStorageHelper.Instance().SaveItem(para, ns: PageNavPath.Nav_Home_Equipment);
                ResourceService.Instance.LoadEquipment(para);
            }
            return rlt;
        }

        async void Setting_Call_Clicked(object sender, EventArgs e)
        {
            bool? loadData = false;
            bool diyEmpty = true;

            if (BindingContext is ResourceDetailPageModel pageVM)
            {
                if ((pageVM.DataList?.Count ?? 0) > 0)
                {
                    // Contacts count as set only if at least one is flagged for calling and has a
                    // non-blank mobile number.
                    diyEmpty = (pageVM.DataList.Select(t => t.Value).Where(t => t.IsShowCall == true && !string.IsNullOrWhiteSpace(t.MobileDisplay))?.Count() ?? 0) <= 0;

                    if (!diyEmpty)
                    {
                        // When such contacts exist, every item's IsEntity is cleared and the page
                        // reloads without opening the popup.
                        pageVM.DataList.ForEach(
                            (e) => { e.Value.IsEntity = false; }
                        );
                        loadData = true;
                    }
                }
            }

            if (diyEmpty)
            {
                // With no usable contacts, the popup opens only after the user confirms, and the
                // page reloads only if saving reports an added contact.
                if (await Notice.Instance().Confirm("当前未设置紧要人员，是否设置？") == "Yes")
                    loadData = await Go2SaveCallPage();
            }

            if (loadData == true)
                await PageInitLoad(isSetReload: false, loadMsg: "已设置");
        }

        #region 设置联系人

        public async Task<bool?> Go2SaveCallPage()
        {
            var send1 = ResourceDetailPageModel.GetLoadKeyId(PageNavPath.Nav_Home_CallPerson);

            var send2 = new ResourceDetailSaveCallModel
            {
                PageId = send1,
                ViewModel = BindingContext as ResourceDetailPageModel,
            };

            // The push is started first and HttpPending is cleared before waiting, so the flag is
            // reset while the popup is opening.
            var poptask = PopupNavigation.Instance.PushAsync(new ResourceDetailSaveCallPage(send2));

            ShareUt.HttpPending = false;
            await poptask;

            // Results are read back from page storage under the same key the popup was given.
            var para = PageStorageHelper.Instance().LoadSaveCallModel(send1);
            var dataList = para?.Models;

            // True only when at least one saved entry has EventType 0; a missing list gives false,
            // not null.
            bool? loadData = dataList?.Where(e => e.EventType == 0)?.Count() > 0;

            if (ShareUt.IsDebug && true)
            {
                string parastr = null;

                if (dataList != null)
                    parastr = JsonSerializer.Serialize(dataList, new JsonSerializerOptions { WriteIndented = true });
                else
                    parastr = "同步对象为空";

                await Notice.Instance().SaveLog("对象列表", obj: parastr);
            }

            return loadData;
        }

        #endregion

        #region 联系人模板

        /// <summary>
        /// 紧要人员列表项模板
        /// </summary>
        /// <returns></returns>
        private static DataTemplate CreatePersonTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.PersonDisplay));

                var rankLabel = new Label();
                rankLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.Rank));

                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.MobileDisplay));

                var callSwitch = new Switch();
                callSwitch.SetBinding(Switch.IsToggledProperty, nameof(ResourcePerson.IsShowCall));

                var views = new View[] { nameLabel, rankLabel, mobileLabel, callSwitch };
                foreach (var view in views)
                {
                    var tap = new TapGestureRecognizer();
                    // The tap parameter binds to the whole ResourcePerson, so any field tapped in
                    // a row passes the same item.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    view.GestureRecognizers.Add(tap);
                }

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var view in views)
                    layout.Children.Add(view);

                return new ViewCell { View = layout };
            });
        }

        #endregion

    }
}
