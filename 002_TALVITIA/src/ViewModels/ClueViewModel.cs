/*
 * Shows a paged list of customers filtered by a state tab, and runs selection, batch SMS, delete
 * and call actions on them. LoadStateButton fetches per-state counts and builds one tab button for
 * each state that has items. SetButtonState then records the chosen state in cusState and sets
 * IsBusy. ExecuteLoadItemsCommand restarts paging from page 1, and LoadData appends each page and
 * decides through RemainingItemsThreshold whether more pages can load. Page controls are reached
 * by name, so the page must define lstClue, slState, slButton, btnSelectAll and refClue.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(CusState), nameof(CusState))]
    public class ClueViewModel : BaseViewModel
    {
        private TALVITIAClient<Customer> _client;
        private CluePage _page;
        private bool isShowButton;
        private bool isShowCall;
        /// <summary>
        /// Current state filter passed to GetListByPageAsync; -1 matches the BindingContext of the
        /// all button built in LoadStateButton.
        /// </summary>
        private int cusState = -1;
        /// <summary>
        /// One-based page number; ExecuteLoadItemsCommand resets it to 1 and LoadData advances it
        /// only after a full page.
        /// </summary>
        private int pageIndex = 1;
        private int pageSize = 20;
        /// <summary>
        /// Bound to the list: LoadData sets -1 after a short page to stop incremental loading and 0
        /// after a full page so reaching the last item asks for more.
        /// </summary>
        private int remainingItemsThreshold;
        private bool shownodata;
        private Customer _selectedItem;

        public string Key { get; set; }

        public Command SendAdvCommand { get; }
        public Command SendRecordCommand { get; }
        public Command SelectAllCommand { get; }
        public Command BatchDeleteCommand { get; }
        public Command<Customer> btnDelete { get; }
        public Command<Customer> btnCall { get; }
        public Command<Customer> btnSendSms { get; }
        public Command<Customer> ItemTapped { get; }

        public ClueViewModel(CluePage page)
        {
            _page = page;
            _client = new TALVITIAClient<Customer>("Customer");
            Items = new ObservableCollection<Customer>();
            ItemTapped = new Command<Customer>(OnItemSelected);
            SendAdvCommand = new Command(SendAdvClicked);
            SendRecordCommand = new Command(SendRecord);
            btnDelete = new Command<Customer>(btnDelete_Clicked);
            BatchDeleteCommand = new Command(OnBatchDelete);
            btnCall = new Command<Customer>(btnCall_Clicked);
            btnSendSms = new Command<Customer>(btnSendSms_Clicked);
            SelectAllCommand = new Command(SelectAllClicked);

            // The call action is shown only when this function code is present in the shared
            // Constants.Funcs table.
            if (Constants.Funcs.ContainsKey("MA0102"))
            {
                IsShowCall = true;
            }
            else
            {
                IsShowCall = false;
            }
            // LoadStateButton is async void, so the constructor returns before the tab buttons
            // exist.
            LoadStateButton();
            (page.FindByName("lstClue") as CollectionView).SelectedItems.Clear();
        }

        public int CusState
        {
            get { return cusState; }
            set { SetProperty(ref cusState, value); }
        }

        private async void SendRecord()
        {
            await Shell.Current.GoToAsync($"{nameof(SendPlanPage)}?FuncId=MA0304");
        }

        public void SelectAllClicked(object obj)
        {
            var btn = _page.FindByName("btnSelectAll") as Button;
            var lstClue = _page.FindByName("lstClue") as CollectionView;
            // The button's own text holds the toggle state. Selecting all adds only the customers
            // already loaded into Items, not unloaded pages.
            if (btn.Text == "全选")
            {
                lstClue.SelectedItems.Clear();
                foreach (var item in Items)
                {
                    lstClue.SelectedItems.Add(item);
                }
                btn.Text = "取消全选";
            }
            else
            {
                lstClue.SelectedItems.Clear();
                btn.Text = "全选";
            }
        }

        public bool IsShowButton
        {
            get { return isShowButton; }
            set { SetProperty(ref isShowButton, value); }
        }

        private async void SendAdvClicked(object obj)
        {
            try
            {
                var lstClue = _page.FindByName("lstClue") as CollectionView;

                // Ids of every selected customer, taken from the list control rather than from
                // Items.
                var lst = new List<Guid>();
                foreach (var item in lstClue.SelectedItems)
                {
                    lst.Add((item as Customer).CusId);
                }
                WriteLog("MA0302", $"点击批量发短信，企业数：{lst.Count}");
                var account = await new TALVITIAClient<Account>("Account").GetAsync(Constants.CurrentLoginInfo.UserID);
                // Each selected customer needs one unit of balance: with 30 selected and
                // TotalAccount 25 the user is offered a recharge instead of continuing.
                if (account.TotalAccount < lst.Count)
                {
                    if (await Shell.Current.DisplayAlert("", $"账户余额不足{lst.Count}个云豆，无法使用此服务，是否立即充值？", "确认", "取消"))
                    {
                        await Shell.Current.GoToAsync($"{nameof(MyAccountPage)}?FuncId=MA0502");
                    }
                }
                else
                {
                    // The ids reach the plan page through the static Constants.CusIDList, not the
                    // query string.
                    Constants.CusIDList = lst;

                    await Shell.Current.GoToAsync($"{nameof(CreateSendPlanPage)}?FuncId=MA030402");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private async void OnBatchDelete()
        {
            var lstClue = _page.FindByName("lstClue") as CollectionView;
            // With nothing selected, the user only sees a hint and nothing is sent to the server.
            if (lstClue.SelectedItems != null && lstClue.SelectedItems.Count > 0)
            {
                bool result = await _page.DisplayAlert("", "是否删除选中的客户？\n此操作不可恢复！", "确定", "取消");
                if (result)
                {
                    // The second dialog is a deliberate repeat; the delete runs only if both are
                    // confirmed.
                    result = await _page.DisplayAlert("请再次确认", "是否删除选中的客户？\n此操作不可恢复！", "确定", "取消");
                    if (result)
                    {
                        var lstId = new List<Guid>();
                        foreach (var cus in lstClue.SelectedItems)
                        {
                            lstId.Add((cus as Customer).CusId);
                        }
                        var client = new TALVITIAClient<bool>("Customer");
                        // On success the list reloads from page 1 and the tabs are rebuilt,
                        // because the per-state counts have changed.
                        if (await client.UnCollect(lstId))
                        {
                            ExecuteLoadItemsCommand();
                            LoadStateButton();
                        }
                    }
                }
            }
            else
            {
                await _page.DisplayAlert("", "请选择要删除的客户！", "知道了");
            }
        }

        private async void btnDelete_Clicked(Customer v)
        {
            bool result = await _page.DisplayAlert("是否删除此客户？", "该客户相关信息将被彻底删除且不可恢复！", "确定", "取消");
            if (result)
            {
                var client = new TALVITIAClient<bool>("Customer");
                // A single delete removes just that item locally instead of reloading. The tab
                // counts below are rebuilt whether or not the delete succeeded.
                if (await client.DeleteAsync(v.CusId.ToString()))
                {
                    Items.Remove(v);
                }
                LoadStateButton();
            }
        }

        public bool IsShowCall
        {
            get { return isShowCall; }
            set { SetProperty(ref isShowCall, value); }
        }

        private async void btnCall_Clicked(Customer v)
        {
            // States 4 and 5 are the ones labelled as number shown and contacted in GetButtonText;
            // for them the user is offered the detail page instead of a new call.
            if (v.CusState == 4 || v.CusState == 5)
            {
                bool result = await _page.DisplayAlert("", "号码已获得，是否跳转到客户详情？", "立即跳转", "取消");
                if (result)
                {
                    OnItemSelected(v);
                }
            }
            else
            {
                // Every other state hands the customer id and this page to the shared Call helper.
                Call(v.CusId, null, _page, true);
            }
        }

        private void btnSendSms_Clicked(Customer v)
        {
            SendSms(v.CusId, true);
        }

        /// <summary>
        /// Highlights btn and greys every other tab whose state differs, matching by the integer in
        /// BindingContext. It writes the field rather than CusState, so no property change is
        /// raised for it. The IsBusy flag it sets is cleared in the finally of
        /// ExecuteLoadItemsCommand.
        /// </summary>
        public void SetButtonState(Button btn)
        {
            var state = TALVITIA.Core.ConvertHelper.ToInt(btn.BindingContext);
            var slt = _page.FindByName("slState") as StackLayout;
            // The cast holds because LoadStateButton only ever adds buttons to slState.
            foreach (Button button in slt.Children)
            {
                if (TALVITIA.Core.ConvertHelper.ToInt(button.BindingContext) != state)
                {
                    button.BackgroundColor = Color.FromHex("#eeeeee");
                    button.TextColor = Color.FromHex("#595857");
                }
            }
            btn.BackgroundColor = Color.White;
            btn.TextColor = Color.Black;
            cusState = state;
            IsBusy = true;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            SetButtonState(btn);
        }

        public async void LoadStateButton()
        {
            try
            {
                // Position i of the result is the count for state i.
                var countlst = await _client.GetStateCount();
                var slState = _page.FindByName("slState") as StackLayout;
                slState.Children.Clear();

                // The all button is created with 0 and relabelled after the loop has summed the
                // counts.
                var allcount = 0;

                var btnAll = new Button()
                {
                    Text = GetButtonText(-1, allcount),
                    BindingContext = -1,
                    CornerRadius = 0,
                    Padding = new Thickness(3),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    TextColor = Color.Black,
                    FontSize = 13
                };
                slState.Children.Add(btnAll);

                // Falls back to the all button when the remembered state has no tab. For example,
                // with cusState 3 and a zero count for state 3, SetButtonState then resets
                // cusState to -1.
                var selectBtn = btnAll;
                int index = 0;
                foreach (var value in countlst)
                {
                    // States with a zero count get no button, but index still advances so each
                    // BindingContext equals its state number. Counts [2,0,5] give All(7), state 0
                    // (2) and state 2 (5).
                    if (value > 0)
                    {
                        var button = new Button()
                        {
                            Text = GetButtonText(index, value),
                            BindingContext = index,
                            CornerRadius = 0,
                            Padding = new Thickness(3),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex("#eeeeee"),
                            TextColor = Color.FromHex("#595857"),
                            FontSize = 13
                        };
                        allcount += value;
                        button.Clicked += Button_Clicked;
                        if (cusState == index)
                        {
                            selectBtn = button;
                        }
                        slState.Children.Add(button);
                    }
                    index++;
                }

                // The click handler is attached only now, together with the final total.
                btnAll.Text = GetButtonText(-1, allcount);
                btnAll.Clicked += Button_Clicked;
                SetButtonState(selectBtn);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// Maps a state to a tab label with its count. State 6 and any state without a case give an
        /// empty string.
        /// </summary>
        private string GetButtonText(int state, int count)
        {
            string ret = "";
            switch (state)
            {
                case -1:
                    ret = $"全部({count})";
                    break;
                case 0:
                    ret = $"新关注({count})";
                    break;
                case 1:
                    ret = $"待审核({count})";
                    break;
                case 2:
                    ret = $"待发/已发({count})";
                    break;
                case 3:
                    ret = $"已点击({count})";
                    break;
                case 4:
                    ret = $"已显号码({count})";
                    break;
                case 5:
                    ret = $"已联系({count})";
                    break;
                case 7:
                    ret = $"发送失败({count})";
                    break;
            }
            return ret;
        }

        public ObservableCollection<Customer> Items { get; }

        public int RemainingItemsThreshold
        {
            get { return remainingItemsThreshold; }
            set { SetProperty(ref remainingItemsThreshold, value); }
        }

        /// <summary>
        /// Restarts the list: it clears items and selection, hides slButton, loads page 1 and
        /// scrolls back to the top.
        /// </summary>
        public async void ExecuteLoadItemsCommand()
        {
            try
            {
                ShowNoData = false;
                Items.Clear();
                (_page.FindByName("lstClue") as CollectionView).SelectedItems.Clear();
                (_page.FindByName("slButton") as StackLayout).IsVisible = false;
                pageIndex = 1;
                await LoadData();
                (_page.FindByName("lstClue") as CollectionView).ScrollTo(0, position: ScrollToPosition.MakeVisible, animate: true);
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

        /// <summary>
        /// Refresh and the list are disabled during the fetch, so neither can start another load
        /// until the finally enables them again.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                (_page.FindByName("refClue") as RefreshView).IsEnabled = false;
                (_page.FindByName("lstClue") as CollectionView).IsEnabled = false;

                var items = await _client.GetListByPageAsync(cusState, pageIndex, pageSize);
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        Items.Add(item);
                    }
                }

                // With pageSize 20, a fetch of 12 ends paging, and ShowNoData is raised if nothing
                // was loaded at all. A fetch of 20 moves pageIndex to 2 and keeps paging enabled.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        ShowNoData = true;
                    }
                }
                else
                {
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                }

                // Resets the select-all label whenever the selection does not exceed the loaded
                // items, so newly loaded rows are not shown as selected.
                if ((_page.FindByName("lstClue") as CollectionView).SelectedItems.Count <= Items.Count)
                {
                    (_page.FindByName("btnSelectAll") as Button).Text = "全选";
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
            finally
            {
                (_page.FindByName("refClue") as RefreshView).IsEnabled = true;
                (_page.FindByName("lstClue") as CollectionView).IsEnabled = true;
            }
        }

        /// <summary>
        /// Setting the selection navigates at once; null is ignored by OnItemSelected.
        /// </summary>
        public Customer SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        private async void OnItemSelected(Customer item)
        {
            if (item == null)
                return;

            // The name is URL-encoded so spaces or & cannot break the query. The detail FuncId is
            // this page's FuncId with 01 appended, e.g. X becomes X01.
            await Shell.Current.GoToAsync($"{nameof(ClueDetailPage)}?CompanyName={UrlEncoder.Default.Encode(item.CusName)}&FuncId={FuncId}01&CusId={item.CusId}");
        }
    }
}
