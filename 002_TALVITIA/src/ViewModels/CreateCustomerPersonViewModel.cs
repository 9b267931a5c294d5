/*
 * Backs a form that adds a contact person to a customer whose id arrives through the CusId
 * navigation query parameter. Every property change re-runs ValidateSave through SaveCommand.
 * OnSave builds a CustomerPerson with a new id from the bound fields, posts it through
 * TALVITIAClient and navigates back one Shell level on success. Results appear in Message.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// CusId arrives as a string from the query and is parsed into a Guid only when saving.
    /// </summary>
    [QueryPropertyAttribute(nameof(CusId), nameof(CusId))]
    [QueryPropertyAttribute(nameof(FuncId), nameof(FuncId))]

    public class CreateCustomerPersonViewModel : BaseViewModel
    {
        private string cusId;
        private string personName;
        private string rank;
        private string mailBox;
        private string weChat;
        private string mobile;
        private string cusName;

        /// <summary>
        /// 客户Id
        /// </summary>
        public string CusId
        {
            get => cusId;
            set => SetProperty(ref cusId, value);
        }
        /// <summary>
        /// 客户联系人
        /// </summary>
        public string PersonName
        {
            get => personName;
            set => SetProperty(ref personName, value);
        }

        public string Rank
        {
            get => rank;
            set => SetProperty(ref rank, value);
        }

        public string MailBox
        {
            get => mailBox;
            set => SetProperty(ref mailBox, value);
        }
        public string WeChat
        {
            get => weChat;
            set => SetProperty(ref weChat, value);
        }

        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }
        public string CusName
        {
            get => cusName;
            set => SetProperty(ref cusName, value);
        }

        public CreateCustomerPersonViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Re-evaluating on every property change keeps the Save button in step with the typed
            // name and mobile.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Only a non-blank name and a mobile of exactly 11 characters are required; rank, mailbox,
        /// WeChat and customer name are optional. The length check does not look at the characters,
        /// so an 11-character value containing letters still passes.
        /// </summary>
        private bool ValidateSave()
        {
            return !string.IsNullOrWhiteSpace(this.personName)
                && !string.IsNullOrWhiteSpace(this.mobile) && this.mobile.Length == 11;
        }
        public Command SaveCommand { get; }

        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // ".." returns one Shell navigation level without creating the person.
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
        /// 保存客户联系人
        /// </summary>
        private async void OnSave()
        {
            // Guid.Parse sits outside the try block, so an invalid or missing CusId throws out of
            // this async void method instead of being reported through Message.
            CustomerPerson cus = new CustomerPerson()
            {
                CusId = Guid.Parse(this.CusId),
                CusPersonId = Guid.NewGuid(),
                PersonName = this.personName,
                PersonDisplay = this.personName,
                Rank = this.rank,
                Mobile = this.mobile,
                MobileDisplay = this.mobile,
                MailBox = this.mailBox,
                WeChat = this.weChat,
                CusName = this.cusName,
                IsAuthorize = true,
                IsManualEntry = true,
                CreateDate = DateTime.Now,
                UpdateDate = System.DateTime.Now,
                IsDefine1 = false,
                IsDefine2 = false,
                IsDefine3 = false
            };

            try
            {
                var client = new TALVITIA.Services.TALVITIAClient<CustomerPerson>("CustomerPerson");
                // When CreateAsync returns false, the form stays open with a failure message. Only
                // a true result navigates back.
                if (!await client.CreateAsync(cus))
                {
                    Message = "保存失败！";
                    return;
                }
                this.Message = "保存成功！";
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                // An exception thrown inside the try, whether from the client call or from
                // navigation, is reported here with its text instead of propagating.
                Message = "保存失败:" + ex.Message;
            }



        }



    }
}
