/*
 * Drives a paged list of send plans. LoadData pulls pages of pageSize items filtered by the FuncId
 * query value, fills in each item's display state through SetButtonState, and appends it to Items.
 * It then uses RemainingItemsThreshold to tell the CollectionView whether to ask for more, and
 * ExecuteLoadItemsCommand restarts from page one. Four row commands ask for confirmation and post
 * the plan id to a server action; on an empty reply they call OnAppearing, which sets IsBusy and
 * clears the selection. Selecting a plan serializes it into the URL of the detail page.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Copies the FuncId navigation query parameter into the FuncId property, which LoadData sends
    /// as the list filter.
    /// </summary>
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class SendPlanViewModel : BaseViewModel
    {
        private SendPlan _selectedItem;
        private TALVITIAClient<SendPlan> _client;
        int remainingItemsThreshold;
        private SendPlanPage _page;
        private bool shownodata;
        /// <summary>
        /// pageIndex is 1-based and points at the next page to fetch. LoadData advances it only
        /// after a full page.
        /// </summary>
        private int pageIndex = 1;
        private int pageSize = 20;
        public ObservableCollection<SendPlan> Items { get; }
        public Command<SendPlan> ItemTapped { get; }

        public string Key { get; set; }
        public int RemainingItemsThreshold
        {
            get { return remainingItemsThreshold; }
            set { SetProperty(ref remainingItemsThreshold, value); }
        }
        public SendPlanViewModel(SendPlanPage page)
        {
            _page = page;
            Items = new ObservableCollection<SendPlan>();
            _client = new TALVITIAClient<SendPlan>("SendPlan");
            ItemTapped = new Command<SendPlan>(OnItemSelected);
            // -1 keeps the CollectionView from asking for more items until LoadData has seen a
            // full page.
            RemainingItemsThreshold = -1;
            btnDelete = new Command<SendPlan>(btnDelete_Clicked);
            btnStop = new Command<SendPlan>(btnStop_Clicked);
            btnContinue = new Command<SendPlan>(btnContinue_Clicked);
            btnNullify = new Command<SendPlan>(btnNullify_Clicked);
        }
        public Command<SendPlan> btnDelete { get; }
        public Command<SendPlan> btnStop { get; }
        public Command<SendPlan> btnContinue { get; }
        public Command<SendPlan> btnNullify { get; }

        /// <summary>
        /// All four row actions follow the same flow: confirm, post {id: PlanId} to their server
        /// action (DoDelete here), treat an empty reply as success and refresh through OnAppearing,
        /// otherwise show the returned text after an error prefix. Declining the prompt does
        /// nothing.
        /// </summary>
        private async void btnDelete_Clicked(SendPlan v)
        {
            var answer = await _page.DisplayAlert("", "是否删除当前计划？", "确定", "取消");
            if (answer)
            {
                Dictionary<string, string> Dict = new Dictionary<string, string>() { { "id", v.PlanId.ToString() } };
                var response = await _client.DoPostString("DoDelete", Dict);
                if (response == "")
                {
                    OnAppearing();
                }
                else
                {
                    await _page.DisplayAlert("", "删除失败：" + response, "知道了");
                }
            }
        }
        private async void btnStop_Clicked(SendPlan v)
        {
            var answer = await _page.DisplayAlert("", "是否暂停当前计划？", "确定", "取消");
            if (answer)
            {
                Dictionary<string, string> Dict = new Dictionary<string, string>() { { "id", v.PlanId.ToString() } };
                var response = await _client.DoPostString("DoStop", Dict);
                if (response == "")
                {
                    OnAppearing();
                }
                else
                {
                    await _page.DisplayAlert("", "出错：" + response, "知道了");
                }
            }
        }
        private async void btnContinue_Clicked(SendPlan v)
        {
            var answer = await _page.DisplayAlert("", "是否继续运行当前计划？", "确定", "取消");
            if (answer)
            {
                Dictionary<string, string> Dict = new Dictionary<string, string>() { { "id", v.PlanId.ToString() } };
                var response = await _client.DoPostString("DoContinue", Dict);
                if (response == "")
                {
                    OnAppearing();
                }
                else
                {
                    await _page.DisplayAlert("", "出错：" + response, "知道了");
                }
            }
        }
        private async void btnNullify_Clicked(SendPlan v)
        {
            var answer = await _page.DisplayAlert("", "是否停用当前计划？", "确定", "取消");
            if (answer)
            {
                Dictionary<string, string> Dict = new Dictionary<string, string>() { { "id", v.PlanId.ToString() } };
                var response = await _client.DoPostString("DoNullify", Dict);
                if (response == "")
                {
                    OnAppearing();
                }
                else
                {
                    await _page.DisplayAlert("", "出错：" + response, "知道了");
                }
            }
        }

        /// <summary>
        /// Restarts the list: clears the no-data flag and Items and rewinds to page 1 before
        /// loading. LoadData is async void and is not awaited, so the finally sets IsBusy to false
        /// as soon as LoadData reaches its first await. Errors after that point are handled inside
        /// LoadData rather than here.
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
                ExceptionHelper.HandlingExceptions(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public bool ShowNoData
        {
            get { return shownodata; }
            set { SetProperty(ref shownodata, value); }
        }
        public async void LoadData()
        {
            try
            {
                var rview = _page.FindByName("refView") as RefreshView;
                var cview = _page.FindByName("ItemsListView") as CollectionView;
                // Both views are disabled during the fetch so a pull-to-refresh or a scroll cannot
                // start a second, overlapping load. The catch below re-enables them if anything
                // throws.
                rview.IsEnabled = false;
                cview.IsEnabled = false;
                IEnumerable<SendPlan> list = await _client.GetListByWhereAsync(FuncId, pageIndex, pageSize);
                rview.IsEnabled = true;
                cview.IsEnabled = true;

                // A null result leaves the list and ShowNoData as they are.
                if (list == null) return;
                foreach (SendPlan obj in list)
                {
                    SetButtonState(obj);
                    Items.Add(obj);
                }
                // A short page means the end of the data. For example, pages of 20 and then 7
                // items give 27 rows, pageIndex 2 and threshold -1, so no third request is made.
                // ShowNoData becomes true only when the first page after a reset returns nothing.
                if (list.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        ShowNoData = true;
                    }
                }
                else
                {
                    // A full page may be followed by more, so the next page is queued, and
                    // threshold 0 makes the CollectionView request it when the last item appears.
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                }
            }
            catch (Exception ex)
            {
                var rview = _page.FindByName("refView") as RefreshView;
                var cview = _page.FindByName("ItemsListView") as CollectionView;
                rview.IsEnabled = true;
                cview.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// Fills the display fields of a plan from its SendState: Define2 takes the state text,
        /// Define3 an icon file, Define5 a color name, and IsDefine1 to IsDefine4 four visibility
        /// flags. A state outside 0 to 6 gets only Define2 and keeps whatever else the object held.
        /// </summary>
        private void SetButtonState(SendPlan obj)
        {
            obj.Define2 = obj.SendStateText;
            switch (obj.SendState)
            {
                case 0:
                    //待创建   
                    obj.Define3 = "waitsend.png";
                    obj.Define5 = "Black";
                    obj.IsDefine1 = false;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = true;
                    obj.IsDefine4 = true;
                    break;
                case 1:
                    //批次创建中
                    obj.Define3 = "waitsend.png";
                    obj.Define5 = "Black";
                    obj.IsDefine1 = true;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = true;
                    obj.IsDefine4 = false;
                    break;
                case 2:
                    //待发送 有发送批次
                    obj.Define3 = "sending.png";
                    obj.Define5 = "Blue";
                    obj.IsDefine1 = true;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = true;
                    obj.IsDefine4 = false;
                    break;
                case 3:
                    //已完成
                    obj.Define3 = "complete.png";
                    obj.Define5 = "Green";
                    obj.IsDefine1 = false;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = false;
                    obj.IsDefine4 = false;
                    break;
                case 4:
                    //超上限已完成
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    obj.IsDefine1 = false;
                    obj.IsDefine2 = true;
                    obj.IsDefine3 = false;
                    obj.IsDefine4 = false;
                    break;
                case 5:
                    //计划异常且完成
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    obj.IsDefine1 = false;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = false;
                    // In this state IsDefine4 is on only when nothing was completed (CompleteCount
                    // is 0).
                    if (obj.CompleteCount == 0)
                    {
                        obj.IsDefine4 = true;
                    }
                    else
                    {
                        obj.IsDefine4 = false;
                    }
                    break;
                case 6:
                    //计划失效
                    obj.Define3 = "error.png";
                    obj.Define5 = "Red";
                    obj.IsDefine1 = false;
                    obj.IsDefine2 = false;
                    obj.IsDefine3 = false;
                    obj.IsDefine4 = true;
                    break;
            }
        }

        /// <summary>
        /// Setting IsBusy to true and clearing SelectedItem is all this does. The clear goes
        /// through the setter, whose null path does not navigate.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
            SelectedItem = null;
        }

        public SendPlan SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Every assignment navigates, including re-assigning the same item; null is
                // ignored in OnItemSelected.
                OnItemSelected(value);
            }
        }

        async void OnItemSelected(SendPlan item)
        {
            if (item == null)
                return;

            // The whole plan goes to the detail page serialized into the ObjJson query value, with
            // FuncId fixed to MA030401.
            string JsonStr = JsonHelper.SerializeUrl(item);
            await Shell.Current.GoToAsync($"{nameof(SendPlanDetailPage)}?FuncId=MA030401&ObjJson={JsonStr}");
        }
    }
}
