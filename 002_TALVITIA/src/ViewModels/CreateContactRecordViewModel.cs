/*
 * Backs a page that creates a new contact record, or edits an existing one, for a customer and
 * customer person passed in through Shell navigation query parameters. When a serialized
 * ContactRecord arrives in RecordObj, the page switches to edit mode and copies the record's
 * values into the bound properties. The contact type is picked from a fixed list built in
 * InitData. OnSave sends the fields to ContactRecordDataStore, calling Update when a record was
 * supplied and Create otherwise, then shows an alert and navigates back on success.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryPropertyAttribute(nameof(CusId), nameof(CusId))]
    [QueryPropertyAttribute(nameof(CusPersonId), nameof(CusPersonId))]
    [QueryPropertyAttribute(nameof(RecordObj), nameof(RecordObj))]
    [QueryPropertyAttribute(nameof(FuncId), nameof(FuncId))]

    public class CreateContactRecordViewModel : BaseViewModel
    {
        private ContactRecord recordObj;
        private string cusId;
        private string cusPsnId;
        private DateTime contactDate;
        private Item contactType;
        private string talkNotes;

        /// <summary>
        /// 联系记录
        /// </summary>
        public string RecordObj
        {
            // Returns the held record as JSON, the same string form the setter accepts.
            get
            {
                return JsonHelper.Serialize(recordObj);
            }
            set
            {
                // Setting this switches the page to edit mode: the title changes first, then the
                // record's values overwrite the fields. A failure while copying is swallowed,
                // which leaves whichever fields were already copied.
                this.Title = "修改联系记录";
                this.recordObj = JsonHelper.Deserialize<ContactRecord>(value);
                try
                {
                    CusId = this.recordObj.CusId.ToString();
                    CusPersonId = this.recordObj.CusPersonId.ToString();
                    ContactDate = this.recordObj.ContactDate;
                    TalkNotes = this.recordObj.TalkNotes;
                    // Items is indexed by position, which acts as a lookup by Id because InitData
                    // adds Ids 0 to 6 in order. For example, ContactType 2 selects the item whose
                    // Id is 2, and a value outside 0 to 6 throws into the catch.
                    ContactType = this.Items[this.recordObj.ContactType];
                }
                catch (Exception)
                {

                }
               
            }
        }
        public string CusId
        {
            get => cusId;
            set => SetProperty(ref cusId, value);
        }
        public string CusPersonId
        {
            get => cusPsnId;
            set => SetProperty(ref cusPsnId, value);
        }

        /// <summary>
        /// 联系日期
        /// </summary>
        public DateTime ContactDate
        {
            get => contactDate;
            set => SetProperty(ref contactDate, value);
        }

        public Item ContactType
        {
            get => contactType;
            set => SetProperty(ref contactType, value);
        }

        public string TalkNotes
        {
            get => talkNotes;
            set => SetProperty(ref talkNotes, value);
        }

        public List<Item> Items { get; set; }

        public CreateContactRecordViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Re-evaluating on every property change keeps the Save button in step with the notes
            // and the chosen contact type.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            this.Items = new List<Item>();
            this.InitData();
        }

        private void InitData()
        {
            // The date defaults to the current time, so a new record starts at today.
            this.ContactDate = DateTime.Now;
            // Each Id equals the item's position in the list and is cast to short as the stored
            // contact type, so adding or reordering entries changes both the lookup and the saved
            // values.
            this.Items.Add(new Item { Id = 0, Text = "电话" });
            this.Items.Add(new Item { Id = 1, Text = "短信" });
            this.Items.Add(new Item { Id = 2, Text = "微信" });
            this.Items.Add(new Item { Id = 3, Text = "邮件" });
            this.Items.Add(new Item { Id = 4, Text = "营销短信" });
            this.Items.Add(new Item { Id = 5, Text = "营销邮件" });
            this.Items.Add(new Item { Id = 6, Text = "上门拜访" });

            if(this.recordObj != null)
                this.ContactType = this.Items[this.recordObj.ContactType];

        }

        private bool ValidateSave()
        {
            return !string.IsNullOrWhiteSpace(talkNotes)
                && this.contactType != null
                && this.contactDate != null;
        }
        public Command SaveCommand { get; }

        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // ".." pops one Shell navigation level and discards unsaved edits.
            await Shell.Current.GoToAsync("..");
        }

        private string message;

        /// <summary>
        /// 保存时提示当前消息
        /// </summary>
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        /// <summary>
        /// 保存联系记录
        /// </summary>
        private async void OnSave()
        {
            try
            {
                // A non-null recordObj, which only the RecordObj setter assigns, selects Update on
                // that record. Otherwise Create makes a new record from the same field values.
                if (this.recordObj != null)
                    await new ContactRecordDataStore().Update(
                        this.recordObj,
                        this.cusId,
                        this.cusPsnId,
                        this.contactDate,
                        (short)this.contactType.Id,
                        this.talkNotes);
                else
                    await new ContactRecordDataStore().Create(
                        this.cusId,
                        this.cusPsnId,
                        this.contactDate,
                        (short)this.contactType.Id,
                        this.talkNotes);

                // Success is confirmed with a modal alert, and only after the user dismisses it
                // does the page navigate back.
                await Shell.Current.DisplayAlert("销售助手", "保存成功！", "知道了");
                await Shell.Current.GoToAsync("..");
            }
            catch(Exception ex)
            {
                // On failure, the alert appends the exception text and the page stays open so the
                // user can retry.
                await Shell.Current.DisplayAlert("销售助手", "保存失败！"+ex.Message, "知道了");

            }

        } 
    }
}
