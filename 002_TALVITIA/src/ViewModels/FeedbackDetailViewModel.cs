/*
 * Shows one feedback record and its reply, looked up by the FeedbackId navigation query. Setting
 * FeedbackId triggers LoadFeedback, which parses the id as a Guid, fetches the record, and calls
 * BindFeedback to copy its fields into bindable properties. If the record names an image, its
 * bytes are downloaded and placed directly on the page's imgFeedback element. For that reason the
 * page must be passed to the constructor.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FeedbackId), nameof(FeedbackId))]
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class FeedbackDetailViewModel : BaseViewModel
    {
        private string feedbackId;
        private DateTime feedbackDate;
        private string feedbackInfo;
        private DateTime? replyDate;
        private string replyDesc;
        private string feedbackStateImage;
        private bool isReply;
        private bool canDelete;

        public Command LoadMoreDataCommand { get; }
        public Feedback _feedback { get; set; }
        FeedbackDetailPage _page;
        public string FeedbackId
        {
            get => feedbackId;
            set
            {
                SetProperty(ref feedbackId, value);
                // Each assignment starts a new fetch. The load is not awaited, so the setter
                // returns before the fields are filled.
                LoadFeedback();
            }
        }
        public DateTime FeedbackDate { get => feedbackDate; set => SetProperty(ref feedbackDate, value); }
        public string FeedbackInfo { get => feedbackInfo; set => SetProperty(ref feedbackInfo, value); }
        public DateTime? ReplyDate { get => replyDate; set => SetProperty(ref replyDate, value); }
        public string ReplyDesc { get => replyDesc; set => SetProperty(ref replyDesc, value); }
        public string FeedbackStateImage { get => feedbackStateImage; set => SetProperty(ref feedbackStateImage, value); }
        public bool IsReply { get => isReply; set => SetProperty(ref isReply, value); }
        public bool CanDelete { get => canDelete; set => SetProperty(ref canDelete, value); }

        public async void BindFeedback()
        {
            if (_feedback == null)
                return;
            FeedbackDate = _feedback.FeedbackDate;
            FeedbackInfo = _feedback.FeedbackInfo;
            FeedbackStateImage = _feedback.FeedbackStateImage;
            if (_feedback.ImageFile != null)
            {
                // Any failure in the download or in finding the image element is swallowed, so the
                // remaining fields still bind.
                try
                {
                    TALVITIAClient<object> _clientMinIO = new TALVITIAClient<object>("MinIO");
                    var bytes = await _clientMinIO.DownloadFile(_feedback.ImageFile);
                    (_page.FindByName("imgFeedback") as Image).Source = bytes.BytesToImage();
                }
                catch
                {

                }
            }
            // The reply fields are set only after the image download finishes or fails, so they
            // can appear a moment after the text.
            ReplyDate = _feedback.ReplyDate;
            ReplyDesc = _feedback.ReplyDesc;
            IsReply = _feedback.IsReply;
            CanDelete = _feedback.IsCanDelete;
        }
        public async void LoadFeedback()
        {
            try
            {
                var _client = new TALVITIAClient<Feedback>("Feedback");
                // A FeedbackId that is not a valid Guid throws here and goes to ExceptionHelper;
                // the properties keep their earlier values.
                _feedback = await _client.GetAsync(Guid.Parse(FeedbackId));
                BindFeedback();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }

        }

        public FeedbackDetailViewModel(FeedbackDetailPage page)
        {
            _page = page;
        }       

    }
}
