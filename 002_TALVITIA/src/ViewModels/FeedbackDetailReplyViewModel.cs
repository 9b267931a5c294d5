/*
 * Shows one feedback entry with its reply. Shell passes FeedbackId through the query string, and
 * setting it starts LoadFeedback. LoadFeedback fetches the Feedback record by its Guid and hands
 * it to BindFeedback, which copies its fields into bindable properties, loads an attached image
 * into the page's imgFeedback element and picks a state icon. The record is kept in _feedback,
 * which BindFeedback reads, so BindFeedback shows nothing until a load has succeeded.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty("FeedbackId", "FeedbackId")]
    [QueryProperty("FuncId", "FuncId")]
    public class FeedbackDetailReplyViewModel : BaseViewModel
    {
        #region 按钮加载
        /// 加载更多数据命令
        public Command LoadMoreDataCommand { get; }
        #endregion

        #region 属性
        string feedbackId;
        DateTime feedbackDate;
        string feedbackInfo;
        DateTime? replyDate;
        string replyDesc;
        string feedbackStateImage;
        bool isReply;
        bool canDelete;
        string stateIcon;
        string userName;
        string mobile;

        public Feedback _feedback { get; set; }

        public string FeedbackId
        {
            get => feedbackId;
            set
            {
                SetProperty(ref feedbackId, value);
                // Each set of FeedbackId starts a new load without waiting for the last one. After
                // two quick sets, whichever request finishes last decides what is shown.
                LoadFeedback();
            }
        }
        public DateTime FeedbackDate
        {
            get => feedbackDate;
            set { SetProperty(ref feedbackDate, value); }
        }
        public string FeedbackInfo
        {
            get => feedbackInfo;
            set { SetProperty(ref feedbackInfo, value); }
        }
        public DateTime? ReplyDate
        {
            get => replyDate;
            set { SetProperty(ref replyDate, value); }
        }
        public string ReplyDesc
        {
            get => replyDesc;
            set { SetProperty(ref replyDesc, value); }
        }
        public string FeedbackStateImage
        {
            get => feedbackStateImage;
            set { SetProperty(ref feedbackStateImage, value); }
        }
        public bool IsReply
        {
            get => isReply;
            set { SetProperty(ref isReply, value); }
        }
        public bool CanDelete
        {
            get => canDelete;
            set { SetProperty(ref canDelete, value); }
        }
        public string StateIcon
        {
            get => stateIcon;
            set { SetProperty(ref stateIcon, value); }
        }
        public string UserName
        {
            get => userName;
            set { SetProperty(ref userName, value); }
        }
        public string Mobile
        {
            get => mobile;
            set { SetProperty(ref mobile, value); }
        }
        #endregion

        FeedbackDetailReplyPage _page;
        public FeedbackDetailReplyViewModel(FeedbackDetailReplyPage page)
        {
            _page = page;
        }

        /// 绑定意见反馈信息
        public async void BindFeedback()
        {
            // Returns quietly when no record has been loaded, leaving all properties at their
            // previous values.
            if (_feedback == null)
            {
                return;
            }
            FeedbackDate = _feedback.FeedbackDate;
            FeedbackInfo = _feedback.FeedbackInfo;
            FeedbackStateImage = _feedback.FeedbackStateImage;
            UserName = _feedback.UserName;
            Mobile = _feedback.Mobile;
            // The image is fetched as bytes through a separate "MinIO" client and converted with
            // ImageHelper. Any failure here is swallowed, so the text fields below are still
            // bound.
            if (_feedback.ImageFile != null)
            {
                try
                {
                    TALVITIAClient<object> _client = new TALVITIAClient<object>("MinIO");
                    byte[] result = await _client.DownloadFile(_feedback.ImageFile);
                    // If the page has no element named imgFeedback, the as-cast returns null and
                    // the next line throws into the empty catch.
                    Image img = _page.FindByName("imgFeedback") as Image;
                    img.Source = ImageHelper.BytesToImage(result);
                }
                catch
                {
                }
            }
            ReplyDate = _feedback.ReplyDate;
            ReplyDesc = _feedback.ReplyDesc;
            IsReply = _feedback.IsReply;
            CanDelete = _feedback.IsCanDelete;
            if (IsReply == true)
            {
                StateIcon = "complete.png";
            }
            else
            {
                StateIcon = "waitsend.png";
            }
        }
        public async void LoadFeedback()
        {
            try
            {
                TALVITIAClient<Feedback> _client = new TALVITIAClient<Feedback>("Feedback");
                // Guid.Parse throws for a null or malformed FeedbackId. That error, or any request
                // error, goes to the shared handler, and BindFeedback is then not called.
                _feedback = await _client.GetAsync(Guid.Parse(FeedbackId));
                // BindFeedback is async void and is not awaited, so LoadFeedback finishes before
                // any image download completes.
                BindFeedback();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
    }
}
