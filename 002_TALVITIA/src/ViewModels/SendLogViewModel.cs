/*
 * Shows the send log entries for one plan child, page by page. Shell sets PlanChildId, and its
 * setter calls FirstLoad, which clears Items and loads page one. Each LoadData call fetches up to
 * pageSize entries for PlanChildId and stores an icon name in each entry's Define1 based on its
 * SendState. It then moves to the next page, or stops incremental loading through
 * RemainingItemsThreshold. The page must contain a CollectionView named ItemsListView.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(PlanChildId), nameof(PlanChildId))]
    public class SendLogViewModel : BaseViewModel
    {
        private TALVITIAClient<SendLog> _client;
        private string planChildId;
        private SendLogPage _page;

        public ObservableCollection<SendLog> Items { get; }

        public SendPlan _sendPlan { get; set; }

        public string PlanChildId
        {
            get
            {
                return planChildId;
            }
            set
            {
                // Every assignment, even of the same id, restarts loading from page one.
                SetProperty(ref planChildId, value);
                FirstLoad();
            }
        }

        /// <summary>
        /// pageIndex is 1-based and advances only after a full page arrives.
        /// </summary>
        int pageIndex = 1;
        int pageSize = 20;
        public SendLogViewModel(SendLogPage page)
        {
            _page= page;
            _client = new TALVITIAClient<SendLog>("SendLog");
            Items = new ObservableCollection<SendLog>();
        }

        int remainingItemsThreshold;
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }

        /// <summary>
        /// LoadData is async void, so IsBusy is cleared when LoadData reaches its first await, not
        /// when the data arrives.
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
                CollectionView itemsListView= _page.FindByName("ItemsListView") as CollectionView;
                // The list is disabled during the fetch and enabled again once the request
                // returns.
                itemsListView.IsEnabled = false;
                var entities = await _client.GetListByWhereAsync(PlanChildId, pageIndex, pageSize);
                itemsListView.IsEnabled = true;

                if (entities == null) return;

                foreach (var item in entities)
                {
                    this.SetButtonState(item);

                    Items.Add(item);
                }

                // Example: with pageSize 20, a page of 20 entries moves to page 2 and sets the
                // threshold to 0; a page of 7 sets it to -1, which stops the CollectionView from
                // requesting more.
                if (entities.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                }
                else
                {
                    pageIndex++;
                    RemainingItemsThreshold = 0;
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Turns SendState into an icon name in Define1: 0 and 1 wait, 2 sending, 3 complete, and 4
        /// to 7 error. Any other state leaves Define1 as it is.
        /// </summary>
        private void SetButtonState(SendLog obj)
        {
            switch (obj.SendState)
            {
                case 0:       //等待审核
                    obj.Define1 = "waitsend.png";
                    break;

                case 1:       //审核通过
                    obj.Define1 = "waitsend.png";
                    break;

                case 2:       //开始发送
                    obj.Define1 = "sending.png";
                    break;

                case 3:       //发送完成
                    obj.Define1 = "complete.png";
                    break;

                case 4:       //未经授权
                    obj.Define1 = "error.png";
                    break;

                case 5:       //未审核通过
                    obj.Define1 = "error.png";
                    break;

                case 6:       //审核不通过
                    obj.Define1 = "error.png";
                    break;

                case 7:       //余额不足
                    obj.Define1 = "error.png";
                    break;
                default:
                    break;
            }
        }
    }
}
