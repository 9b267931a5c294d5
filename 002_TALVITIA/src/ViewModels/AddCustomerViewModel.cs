/*
 * Backs a form for entering a new customer. Bound properties hold the field values, customer types
 * come from Constants.Tags, and a cascading province, city and district picker is filled from
 * Constants.Districts. Choosing a Province reloads Citys, and choosing a City reloads Districts,
 * so each list follows the selection above it. Every property change re-runs ValidateSave through
 * SaveCommand. OnSave builds a Customer from the fields, posts it through TALVITIAClient,
 * navigates back one Shell level on success and reports the outcome in Message.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// StageCode is filled from the Shell navigation query string of the same name and copied
    /// unchanged into the saved Customer.
    /// </summary>
    [QueryPropertyAttribute(nameof(StageCode), nameof(StageCode))]
    [QueryPropertyAttribute(nameof(FuncId), nameof(FuncId))]

    public class AddCustomerViewModel : BaseViewModel
    {
        private string cusId;
        private string cusName;
        private string cusAlias;
        private Tag cusType;
        private string cusAddress;
        private string contacts;
        private string rank;
        private string mailBox;
        private string mobile;
        private string stageCode;
        private District province;
        private District city;
        private District dist;

        public string CusId
        {
            get => cusId;
            set => SetProperty(ref cusId, value);
        }
        public string CusName
        {
            get => cusName;
            set => SetProperty(ref cusName, value);
        }

        public string CusAlias
        {
            get => cusAlias;
            set => SetProperty(ref cusAlias, value);
        }

        public Tag CusType
        {
            get => cusType;
            set => SetProperty(ref cusType, value);
        }

        public string CusAddress
        {
            get => cusAddress;
            set => SetProperty(ref cusAddress, value);
        }

        public string Contacts
        {
            get => contacts;
            set => SetProperty(ref contacts, value);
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

        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }

        public string StageCode
        {
            get => stageCode;
            set => SetProperty(ref stageCode, value);
        }

        /// <summary>
        /// The setter calls LoadCity whether or not SetProperty saw a change, so Citys is cleared
        /// and rebuilt on every assignment. Assigning null leaves Citys empty.
        /// </summary>
        public District Province
        {
            get => province;
            set
            {
                SetProperty(ref province, value);
                LoadCity();
            }
        }
        /// <summary>
        /// Same pattern as Province: every assignment clears and rebuilds Districts from the new
        /// city, and null leaves it empty.
        /// </summary>
        public District City
        {
            get => city;
            set
            {
                SetProperty(ref city, value);
                LoadDistrict();
            }
        }
        public District Dist
        {
            get => dist;
            set => SetProperty(ref dist, value);
        }
        /// <summary>
        /// Picker sources are created once in the constructor and afterwards only cleared and
        /// refilled, so bound views keep the same collection instances.
        /// </summary>
        public ObservableCollection<District> Provinces { get; }
        public ObservableCollection<District> Citys { get; }
        public ObservableCollection<District> Districts { get; }
        public ObservableCollection<Tag> CusTypes { get; }


        public AddCustomerViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change, not only a required field, re-evaluates ValidateSave, so the
            // Save button enables as soon as the form is complete and disables again if a required
            // value is removed.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            this.Provinces = new ObservableCollection<District>();
            this.Citys = new ObservableCollection<District>();
            this.Districts = new ObservableCollection<District>();
            this.CusTypes = new ObservableCollection<Tag>();

            // Both loaders write into the collections, so they must run after the collections
            // above are created.
            LoadProvinces();
            LoadCusType();
        }

        private async void LoadCusType()
        {
            this.CusTypes.Clear();
            // Only tags whose TagTypeId is 1 are offered as customer types, in the order
            // Constants.Tags yields them.
            foreach (var item in Constants.Tags.Values.Where(m => m.TagTypeId == 1))
            {
                this.CusTypes.Add(item);
            }
        }
        private void LoadProvinces()
        {
            try
            {
                this.Provinces.Clear();

                // Provinces are the entries at DistLevel 0. An exception while loading is
                // swallowed, leaving whatever was added up to that point.
                var regions = Constants.Districts.Where(m => m.DistLevel == 0);
                if (regions != null)
                    foreach (var region in regions)
                    {
                        this.Provinces.Add(region);
                    }
            }
            catch
            {

            }
        }

        private void LoadCity()
        {
            try
            {
                this.Citys.Clear();
                // With no province selected, the city list stays empty.
                if (this.province == null) return;

                // A city matches when its DistCode contains the province code as a substring, so
                // province code "11" matches city "1101".
                var regions = Constants.Districts.Where(m => m.DistLevel == 1 && m.DistCode.Contains(this.province.DistCode));
                if (regions != null)
                    foreach (var region in regions)
                    {
                        this.Citys.Add(region);
                    }
            }
            catch
            {

            }

        }

        private void LoadDistrict()
        {
            try
            {
                this.Districts.Clear();
                // With no city selected, the district list stays empty.
                if (this.city == null) return;

                // A district matches when the first four characters of its DistCode equal the
                // city's whole DistCode, so district "110105" falls under city "1101". A code
                // shorter than four characters makes Substring throw, and the catch below swallows
                // that.
                var regions = Constants.Districts.Where(m => m.DistLevel == 2 && m.DistCode.Substring(0, 4) == this.city.DistCode);
                if (regions != null)
                    foreach (var region in regions)
                    {
                        this.Districts.Add(region);
                    }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Requires a non-blank name and contact, a province, a city and a customer type, plus a
        /// mobile of exactly 11 characters. District, alias, address, rank and mailbox are
        /// optional. The length check ignores which characters are used, so "12345678901" passes
        /// and a 10-character number does not.
        /// </summary>
        private bool ValidateSave()
        {
            return !string.IsNullOrWhiteSpace(this.cusName)
                && this.province != null
                && this.city != null
                && this.cusType != null
                && !string.IsNullOrWhiteSpace(this.contacts)
                && !string.IsNullOrWhiteSpace(this.mobile) && this.mobile.Length == 11;
        }
        public Command SaveCommand { get; }

        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // ".." pops one level of Shell navigation and returns to the opening page without
            // saving anything.
            await Shell.Current.GoToAsync("..");
        }

        private string message;

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        private async void OnSave()
        {
            // cusType, province and city are dereferenced without checks because SaveCommand runs
            // OnSave only after ValidateSave has confirmed they are set. Dist is optional and
            // becomes a null District name. A fresh Guid is generated as the customer id on every
            // save.
            Customer customer = new Customer()
            {
                CusId = System.Guid.NewGuid(),

                UserId = TALVITIA.Constants.CurrentLoginInfo.UserID,
                Sales = Constants.CurrentLoginInfo.UserName,
                CusName = this.cusName,
                CusAlias = this.cusAlias,
                CusState = 4,
                SendState = "自建",
                CusType = this.cusType.TagId,
                StageCode = this.stageCode,
                CusAddress = cusAddress,
                Province = this.province.DistName,
                City = this.city.DistName,
                District = this.dist == null ? null : this.dist.DistName,
                Contacts = this.contacts,
                ContactsDisplay = this.contacts,
                Rank = this.rank,
                Mobile = this.mobile,
                MobileDisplay = this.mobile,
                MailBox = this.mailBox,
                CusSource = 1,
                CreateDate = DateTime.Now,
                UpdateDate = DateTime.Now,
            };
            try
            {
                var client = new TALVITIA.Services.TALVITIAClient<Customer>("Customer");
                // When CreateAsync returns false, the page stays open and shows a failure message.
                // Only a true result leads to the success message and navigation back.
                if (!await client.CreateAsync(customer))
                {
                    this.Message = "保存失败！";
                    return;
                }
                this.Message = "保存成功！";
                await Shell.Current.GoToAsync("..");
            }
            catch(Exception ex)
            {

                // An exception from the client or from navigation is shown with its text appended
                // rather than propagated out of this async void handler.
                this.Message = "保存失败:"+ex.Message;
            }
         
        }
    }
}
