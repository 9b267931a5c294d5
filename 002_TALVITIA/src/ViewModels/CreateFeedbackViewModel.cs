/*
 * Lets a signed-in user write a feedback message with an optional image and save it as a new
 * record. The Key query value, when present, seeds the message text, and the save command is
 * enabled only while that text has non-whitespace content. On save the page is disabled and the
 * image, if any, is uploaded first so its stored name can go into the record. The record is then
 * created, and the view navigates back on success.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Core;
using TALVITIA.Views;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    [QueryProperty(nameof(Key), "Key")]
    public class CreateFeedbackViewModel : BaseViewModel
    {
        CreateFeedbackPage _page;
        public CreateFeedbackViewModel(CreateFeedbackPage page)
        {
            _page = page;
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Re-checks ValidateSave after any property change, so typing into FeedbackInfo turns
            // the save action on or off.
            PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        private string key;
        public string Key
        {
            get { return key; }
            set
            {
                SetProperty(ref key, value);
                // An empty or null query value leaves any text already typed untouched.
                if (!string.IsNullOrEmpty(value))
                    FeedbackInfo = value;
            }
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        string feedbackInfo;

        public string FeedbackInfo
        {
            get => feedbackInfo;
            set => SetProperty(ref feedbackInfo, value);
        }

        string message;

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        public byte[] ImageFile { get; set; }

        private bool ValidateSave()
        {
            return !string.IsNullOrWhiteSpace(FeedbackInfo);
        }

        private async void OnSave()
        {
            try
            {
                _page.IsEnabled = false;

                // The id is generated here so the same value keys both the uploaded image and the
                // record; the text gets a fixed first line before the user's words.
                var item = new Feedback()
                {
                    FeedbackId = Guid.NewGuid(),
                    FeedbackDate = DateTime.Now,
                    FeedbackInfo = string.Format("我:\n{0}", FeedbackInfo),
                    FeedbackStateImage = "feedback.png",
                    UserId = Constants.CurrentLoginInfo.UserID,
                    IsReply = false,
                    IsCanDelete = true
                };
                if (ImageFile != null)
                {
                    TALVITIAClient<object> _clientMinIO = new TALVITIAClient<object>("MinIO");
                    string ObjectNamePrefix = await _clientMinIO.UploadFilesAsync(new Dictionary<Guid, byte[]> { { item.FeedbackId, ImageFile } });
                    // The stored name is the prefix returned by the upload plus the id and a .jpg
                    // suffix, e.g. prefix "fb/" gives "fb/<id>.jpg".
                    item.ImageFile = ObjectNamePrefix + item.FeedbackId.ToString() + ".jpg";
                }
                else
                {
                    item.ImageFile = null;
                }
                TALVITIAClient<Feedback> _client = new TALVITIAClient<Feedback>("Feedback");
                // If the record save fails after an upload, the uploaded image stays without a
                // record, and the page stays with the text for another try.
                bool saved = await _client.CreateAsync(item);

                _page.IsEnabled = true;
                if (!saved)
                {
                    await Shell.Current.DisplayAlert("", "保存失败！", "知道了");
                    return;
                }
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                _page.IsEnabled = true;
                // Exceptions land here rather than in an alert; the page is re-enabled and the
                // error text is shown through Message.
                Message = string.Format("保存失败！\n详细错识信息：{0}", ex.Message);
            }
        }

        private async void OnCancel()
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}
