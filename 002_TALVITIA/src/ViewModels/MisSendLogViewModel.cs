/*
 * Loads the "mis" send records into Items twenty at a time and tags each record with a status icon
 * before it is added. The constructor calls FirstLoad at once, so the MisSendLogPage passed in
 * must already expose ItemsListView when the view model is built. LoadData appends one page,
 * disables the list during the request, and uses RemainingItemsThreshold to tell the
 * CollectionView whether another page can be fetched.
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
    public class MisSendLogViewModel : BaseViewModel
    {
        private TALVITIAClient<SendLog> _client;
        private MisSendLogPage _page;
        private int remainingItemsThreshold;
        public ObservableCollection<TALVITIA.Models.SendLog> Items { get; }
        public SendPlan _sendPlan { get; set; }
        int pageIndex = 1;
        int pageSize = 20;
        public MisSendLogViewModel(MisSendLogPage page)
        {
            _page = page;
            _client = new TALVITIAClient<SendLog>("SendLog");
            Items = new ObservableCollection<SendLog>();
            // Items is created on the line above, so FirstLoad can clear and fill it before any
            // binding is attached.
            FirstLoad();
        }
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }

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
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                // The list stays disabled only while this request is pending, which blocks further
                // threshold events from overlapping it.
                var items = await _client.GetListByWhereAsync("mis", pageIndex, pageSize);
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;

                foreach (var item in items)
                {
                    // The icon is set before Add, so the item template already sees Define1 filled
                    // when it creates the row.
                    SetButtonState(item);
                    Items.Add(item);
                }
                // Fewer than pageSize items ends paging: 12 of 20 sets -1. Exactly 20 advances
                // pageIndex and sets 0, so the list raises its threshold event at the last row.
                if (items.Count() < pageSize)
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
        /// Maps SendState to an icon file name stored in Define1. States 0 and 1 give the waiting
        /// icon, 2 gives sending, 3 gives complete, and 4 through 7 give error. Any other state
        /// leaves Define1 as it came from the server.
        /// </summary>
        private void SetButtonState(SendLog obj)
        {
            switch (obj.SendState)
            {
                case 0:
                    obj.Define1 = "waitsend.png";
                    break;
                case 1:
                    obj.Define1 = "waitsend.png";
                    break;
                case 2:
                    obj.Define1 = "sending.png";
                    break;
                case 3:
                    obj.Define1 = "complete.png";
                    break;
                case 4:
                    obj.Define1 = "error.png";
                    break;
                case 5:
                    obj.Define1 = "error.png";
                    break;
                case 6:
                    obj.Define1 = "error.png";
                    break;
                case 7:
                    obj.Define1 = "error.png";
                    break;
            }
        }
    }
}
