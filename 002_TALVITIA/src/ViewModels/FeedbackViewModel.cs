/*
 * Drives the current user's feedback list: paged loading into Items, opening a record's detail
 * page, creating new feedback, deleting an entry, and two contact actions. Paging state lives in
 * pageIndex and RemainingItemsThreshold. ExecuteLoadItemsCommand resets that state, and LoadData
 * appends one page at a time, advancing only when a full page came back. OnDelete reuses
 * OnAppearing, which only sets IsBusy to true; the reload itself happens through
 * ExecuteLoadItemsCommand.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    [QueryProperty(nameof(Key), "Key")]
    public class FeedbackViewModel : BaseViewModel
    {
        TALVITIAClient<Feedback> _client;
        FeedbackPage _page;

        private int pageIndex = 1;
        private int pageSize = 20;
        private int remainingItemsThreshold;
        private bool shownodata;

        public Command CreateFeedbackCommand { get; }
        /// <summary>
        /// 电话客服
        /// </summary>
        public Command TelCommand { get; }
        /// <summary>
        /// 发送邮件
        /// </summary>
        public Command MailCommand { get; }
        public Command<Feedback> ItemTapped { get; }
        public Command<Feedback> btnDelete { get; }

        public string Key { get; set; }

        public FeedbackViewModel(FeedbackPage page)
        {
            _page = page;
            this.Items = new ObservableCollection<Feedback>();
            _client = new TALVITIAClient<Feedback>("Feedback");
            ItemTapped = new Command<Feedback>(OnItemSelected);

            CreateFeedbackCommand = new Command(async () => await CreateFeedback());
            btnDelete = new Command<Feedback>(OnDelete);
            TelCommand = new Command(OnTel);
            MailCommand = new Command(OnMail);
        }
        public void OnTel()
        {
            try
            {
                PhoneDialer.Open("13900000000");
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        public async void OnMail()
        {
            try
            {
                await Shell.Current.DisplayAlert("", "邮件发送至 feedback@example.com", "知道了");
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Deletes only after the user confirms. A failed delete shows nothing and leaves the list
        /// as it is.
        /// </summary>
        public async void OnDelete(Feedback feedback)
        {

            bool result = await _page.DisplayAlert("", "是否删除此反馈？", "确定", "取消");
            if (result)
            {
                TALVITIAClient<bool> client = new TALVITIAClient<bool>("Feedback");
                if (await client.DeleteAsync(feedback.FeedbackId.ToString()))
                    OnAppearing();
            }
        }

        /// <summary>
        /// FuncId is passed here as a fixed literal, not derived from this view model's FuncId.
        /// </summary>
        private async Task CreateFeedback()
        {
            await Shell.Current.GoToAsync("CreateFeedbackPage?FuncId=MA050301");
        }

        public ObservableCollection<Feedback> Items { get; }

        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }
        /// <summary>
        /// Clears the list and restarts from page 1. LoadData is async void and not awaited, so
        /// IsBusy is cleared in finally while the page is still loading. Exceptions thrown after
        /// LoadData's first await are handled inside LoadData, not here.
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

        public bool ShowNoData { get => shownodata; set => SetProperty(ref shownodata, value); }

        public async void LoadData()
        {
            try
            {
                (_page.FindByName("refView") as RefreshView).IsEnabled = false;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = false;
                // The refresh view and list are disabled around this request so a pull or scroll
                // cannot start an overlapping load; the literal "my" is the filter passed to the
                // list request.
                var items = await _client.GetListByWhereAsync("my", pageIndex, pageSize);
                (_page.FindByName("refView") as RefreshView).IsEnabled = true;
                (_page.FindByName("ItemsListView") as CollectionView).IsEnabled = true;
                if (items == null)
                    return;
                foreach (var item in items)
                {
                    Items.Add(item);
                }
                // A short page marks the end. With pageSize 20, getting 7 items sets the threshold
                // to -1, which turns off CollectionView's remaining-items trigger. Getting 20
                // items moves to the next page and sets the threshold to 0, so the trigger fires
                // when the last item shows. ShowNoData is raised only when nothing at all has been
                // loaded.
                if (items.Count() < pageSize)
                {
                    RemainingItemsThreshold = -1;
                    if (Items.Count() == 0)
                    {
                        ShowNoData = true;
                        return;
                    }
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

        public void OnAppearing()
        {
            IsBusy = true;
        }

        async void OnItemSelected(Feedback item)
        {
            if (item == null)
                return;

            // The detail page's FuncId is this page's FuncId with "02" appended.
            await Shell.Current.GoToAsync($"{nameof(FeedbackDetailPage)}?FeedbackId={item.FeedbackId}&FuncId={FuncId + "02"}");
        }
    }
}
