/*
 * Shows and edits the current user's profile and company details, including a cascading province,
 * city and district selection. The constructor starts in read-only mode through OnCancel, then
 * InitData fetches the user and the company, copies their fields into bindable properties and
 * loads the provinces. While IsReadOnly is true, each Load method selects the entry whose name
 * matches the stored company value. Cities come from Constants.Districts, while districts are
 * fetched from the server. OnEdit and OnCancel switch the editing flags and colour names. OnSave
 * writes the fields back to both records and, if both updates succeed, updates
 * Constants.CurrentLoginInfo.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Plugin.ImageEdit;
using System;
using System.Linq;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class MyInfoViewModel : BaseViewModel
    {
        private string message;
        public Command SaveCommand { get; }
        public Command CancelCommand { get; }
        public Command EditCommand { get; }

        private string userName;
        private string nickname;
        private string mobile;
        private string mailBox;
        private string weChat;
        private string companyName;
        private District province;
        private District city;
        private District dist;
        private string companyAddress;
        private User user;
        private Company company;

        /// <summary>
        /// The colour properties hold colour names as strings for the view to bind to, and they are
        /// set only by OnEdit and OnCancel.
        /// </summary>
        public string Message { get => message; set => SetProperty(ref message, value); }
        public bool MsgIsVisible { get => msgIsVisible; set => SetProperty(ref msgIsVisible, value); }
        public bool IsReadOnly { get => isReadOnly; set => SetProperty(ref isReadOnly, value); }
        public bool IsEditState { get => isEditState; set => SetProperty(ref isEditState, value); }
        public string TextColor { get => textColor; set => SetProperty(ref textColor, value); }
        public string TitleColor { get => titleColor; set => SetProperty(ref titleColor, value); }
        public string MustTitleColor { get => musttitleColor; set => SetProperty(ref musttitleColor, value); }
        public string CaptionColor { get => captionColor; set => SetProperty(ref captionColor, value); }

        private MyInfoPage _page;
        private bool msgIsVisible;
        private bool isReadOnly;
        private bool isEditState;
        private string textColor;
        private string titleColor;
        private string musttitleColor;
        private string captionColor;

        public MyInfoViewModel(MyInfoPage page)
        {
            _page = page;
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Every property change re-evaluates ValidateSave, so the Save command becomes
            // available as soon as the required fields are filled and is disabled again when they
            // are cleared.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            EditCommand = new Command(OnEdit);
            Provinces = new System.Collections.ObjectModel.ObservableCollection<District>();
            Citys = new System.Collections.ObjectModel.ObservableCollection<District>();
            Districts = new System.Collections.ObjectModel.ObservableCollection<District>();
            // OnCancel must run before InitData, because LoadProvinces and the other Load methods
            // only restore the saved selection while IsReadOnly is true.
            OnCancel();
            InitData();
        }

        public string UserName { get => userName; set => SetProperty(ref userName, value); }
        public string Nickname { get => nickname; set => SetProperty(ref nickname, value); }
        public string Mobile { get => mobile; set => SetProperty(ref mobile, value); }
        public string MailBox { get => mailBox; set => SetProperty(ref mailBox, value); }
        public string WeChat { get => weChat; set => SetProperty(ref weChat, value); }
        public string CompanyName { get => companyName; set => SetProperty(ref companyName, value); }
        public District Province { get => province; set => SetProperty(ref province, value); }
        public District City { get => city; set => SetProperty(ref city, value); }
        public District Dist { get => dist; set => SetProperty(ref dist, value); }
        public string CompanyAddress { get => companyAddress; set => SetProperty(ref companyAddress, value); }
        public System.Collections.ObjectModel.ObservableCollection<District> Provinces { get; }
        public System.Collections.ObjectModel.ObservableCollection<District> Citys { get; }
        public System.Collections.ObjectModel.ObservableCollection<District> Districts { get; }

        private void LoadProvinces()
        {
            try
            {
                Provinces.Clear();
                // Provinces are the entries of Constants.Districts whose DistLevel is 0.
                var mod = Constants.Districts.Where(m => m.DistLevel == 0);
                if (mod != null)
                {
                    foreach (var item in mod)
                    {
                        Provinces.Add(item);
                    }
                }
                if (IsReadOnly)
                {
                    // The match is by name. If the company's stored province is not in the list,
                    // FirstOrDefault leaves Province null, which blocks saving.
                    Province = Provinces.Where(m => m.DistName == company.Province).FirstOrDefault();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The province check reads the backing field, so the city list stays empty until a
        /// province has been selected.
        /// </summary>
        public void LoadCity()
        {
            try
            {
                Citys.Clear();
                if (province == null) return;
                // A city belongs to a province when the first two characters of the city code
                // equal the province code. For example, a city code "3201" matches a province code
                // "32". A code shorter than two characters throws, and the empty catch then leaves
                // the list as it was filled up to that point.
                var mod = Constants.Districts.Where(m => m.DistLevel == 1 && m.DistCode.Substring(0, 2) == province.DistCode);
                if (mod != null)
                {
                    foreach (var item in mod)
                    {
                        Citys.Add(item);
                    }
                }
                if (IsReadOnly)
                {
                    City = Citys.Where(m => m.DistName == company.City).FirstOrDefault();
                }
            }
            catch
            {
            }
        }

        public async void LoadDistrict()
        {
            try
            {
                Districts.Clear();
                if (city == null) return;
                TALVITIAClient<District> client = new TALVITIAClient<District>("District");
                // Requests level-2 entries under the city code, using page 1 with a page size of
                // 100, so at most 100 districts are loaded.
                var mod = await client.GetListByTypeAsync(2, city.DistCode, 1, 100);
                if (mod != null)
                {
                    foreach (var item in mod)
                    {
                        Districts.Add(item);
                    }
                }
                if (IsReadOnly)
                {
                    // Restores the stored district by name, in the same way as province and city,
                    // and only in read-only mode.
                    Dist = Districts.Where(m => m.DistName == company.District).FirstOrDefault();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The user and the company are fetched one after the other. If either comes back null,
        /// none of the fields is filled, so the required fields stay empty and ValidateSave keeps
        /// Save disabled.
        /// </summary>
        private async void InitData()
        {
            try
            {
                TALVITIAClient<User> clientUser = new TALVITIAClient<User>("User");
                TALVITIAClient<Company> clientCompany = new TALVITIAClient<Company>("Company");
                user = await clientUser.GetAsync(Constants.CurrentLoginInfo.UserID);
                company = await clientCompany.GetAsync(Constants.CurrentLoginInfo.CompanyID);
                if ((user != null) && (company != null))
                {
                    UserName = user.UserName;
                    Nickname = user.Nickname;
                    Mobile = user.Mobile;
                    MailBox = user.MailBox;
                    WeChat = user.WeChat;
                    CompanyName = company.CompanyName;
                    // LoadProvinces needs company to be assigned already, because in read-only
                    // mode it reads company.Province. Cities and districts are not loaded by this
                    // method.
                    LoadProvinces();
                    CompanyAddress = company.CompanyAddress;                    
                }

            }
            catch (Exception e)
            {
                ExceptionHelper.HandlingExceptions(e);
            }
        }

        /// <summary>
        /// The district is optional. The mobile number must have exactly 11 characters.
        /// </summary>
        private bool ValidateSave()
        {
            // The province, city and mobile checks read the backing fields. A null mobile makes
            // mobile?.Length null, which does not equal 11 and so fails. A 10-character number
            // fails as well.
            return !String.IsNullOrWhiteSpace(UserName)
                && !String.IsNullOrWhiteSpace(Nickname)
                && !String.IsNullOrWhiteSpace(CompanyName)
                && province != null
                && city != null
                && mobile?.Length == 11;
        }

        /// <summary>
        /// Only the editing flags and colours change here; no field values are copied or saved.
        /// </summary>
        private void OnEdit()
        {
            IsEditState = true;            
            IsReadOnly = false;
            TextColor = "Black";
            TitleColor = "Gray";
            MustTitleColor = "Blue";
            CaptionColor = "Gray";
        }

        /// <summary>
        /// OnCancel resets only the flags and colours, so values typed during editing stay in the
        /// properties until InitData runs again.
        /// </summary>
        private void OnCancel()
        {
            IsEditState = false;
            IsReadOnly = true;
            TextColor = "Black";
            TitleColor = "White";
            MustTitleColor = "White";
            CaptionColor = "LightGray";
        }

        private async void OnSave()
        {
            try
            {
                user.UserName = UserName;
                user.Nickname = Nickname;
                user.MailBox = MailBox;
                user.WeChat = WeChat;
                user.CompanyName = CompanyName;
                company.CompanyName = CompanyName;
                company.CompanyAddress = CompanyAddress;
                // A cleared selection also clears the stored name on the company, so saving with
                // no district removes any previously stored district.
                if (Province != null)
                {
                    company.Province = Province.DistName;
                }
                else
                {
                    company.Province = null;
                }
                if (City != null)
                { 
                    company.City = City.DistName;
                }
                else
                {
                    company.City = null;
                }
                if (Dist != null)
                {
                    company.District = Dist.DistName;
                }
                else
                {
                    company.District = null;
                }

                TALVITIAClient<User> clientUser = new TALVITIAClient<User>("User");
                TALVITIAClient<Company> clientCompany = new TALVITIAClient<Company>("Company");
                // The user record is saved first. Because of the short-circuit `||`, the company
                // is not sent if the user update fails. Both calls use the user's id as the key.
                if (!await clientUser.ChangeAsync(user.UserId.ToString(), user)
                    || !await clientCompany.ChangeAsync(user.UserId.ToString(), company))
                {
                    await Shell.Current.DisplayAlert("", "保存失败！", "知道了");
                    return;
                }
                await Shell.Current.DisplayAlert("", "保存成功！", "知道了");
                // Read-only mode and the updated login info are applied only after both saves
                // succeed, so a failed save leaves the login info unchanged.
                OnCancel();
                Constants.CurrentLoginInfo.UserName = UserName;
                Constants.CurrentLoginInfo.Email = MailBox;
                Constants.CurrentLoginInfo.CompanyName = CompanyName;
            }
            catch (Exception exception)
            {
                // When an exception is thrown, the alert shows its message after the failure text.
                await Shell.Current.DisplayAlert("", "保存失败！" + exception.Message, "知道了");
            }
        }
    }
}
