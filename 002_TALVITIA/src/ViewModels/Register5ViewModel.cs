/*
 * Runs the last registration step: the user picks the kinds of company to look for, and an account
 * is registered on the server. Values from earlier steps arrive as Shell query parameters. Tag
 * checkboxes are built in code from Constants.Tags into the page's grid. On Register, the checked
 * tag ids and the carried values are sent through the client. After the server accepts the
 * registration, the shared global login info is replaced and a password login is run. Success
 * hands over to Constants.AppLogin; a failed login shows the server's message.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Shell fills these from the query built by Register4ViewModel. LikeCitys and ProvinceName
    /// feed straight into the RegisterInfo.
    /// </summary>
    [QueryProperty(nameof(LikeCitys), "LikeCitys")]
    [QueryProperty(nameof(Mobile), "Mobile")]
    [QueryProperty(nameof(Password), "Password")]
    [QueryProperty(nameof(ProvinceName), "ProvinceName")]
    [QueryProperty(nameof(UserName), "UserName")]
    [QueryProperty(nameof(CompanyName), "CompanyName")]
    public class Register5ViewModel : BaseViewModel
    {
        private string likeCitys;
        private string mobile;
        private string password;
        private string message;
        private TALVITIAClient<Object> _client = null;
        private string provinceName;
        private string userName;
        private string companyName;
        /// <summary>
        /// Only written through LikeTags, whose setter rebuilds the grid; nothing in this class
        /// reads the stored value.
        /// </summary>
        private string likeTags;
        /// <summary>
        /// Tag checkboxes in grid order, rebuilt by each LoadTags call and read by
        /// OnRegisterClicked.
        /// </summary>
        List<CheckBox> checklist;

        public Command RegisterCommand { get; }

        public Register5Page regPage { get; set; }
        public string LikeCitys
        {
            get => likeCitys;
            set => SetProperty(ref likeCitys, value);
        }
        public string ProvinceName
        {
            get => provinceName;
            set => SetProperty(ref provinceName, value);
        }
        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }
        public string CompanyName
        {
            get => companyName;
            set => SetProperty(ref companyName, value);
        }
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        private bool buttonIsEnabled = true;
        public bool ButtonIsEnabled
        {
            get => buttonIsEnabled;
            set => SetProperty(ref buttonIsEnabled, value);
        }

        public Register5ViewModel(Register5Page page)
        {
            // Set first, since LoadTags, called below, finds the grid through this page.
            this.regPage = page;
            Title = "智联通";
            this.password = "";
            _client = new TALVITIAClient<object>("Login");
            RegisterCommand = new Command(OnRegisterClicked);
            // Must be set before LoadTags, because each tile's tap recognizer copies this command
            // when it is created.
            this.ItemTapped = new Command<Frame>(OnItemSelected);
            this.LoadTags();
        }
        public string LikeTags
        {
            get => likeTags;
            set
            {
                SetProperty(ref likeTags, value);
                this.LoadTags();
            }
        }
        /// <summary>
        /// Creates an unchecked tile for every tag with TagTypeId 1 and lays the tiles out two per
        /// row, as LoadCity does for cities. It starts a fresh checklist, so only tiles from the
        /// latest call are read on Register.
        /// </summary>
        private void LoadTags()
        {
            List<Tag> tagitems = Constants.Tags.Values.Where(m => m.TagTypeId == 1).ToList();
            checklist = new List<CheckBox>();
            Grid grid = regPage.FindByName("gvSelectProduct") as Grid;
            int col = 0;
            int row = 0;
            foreach (var item in tagitems)
            {
                CreateButton(grid, item, false, col, row);
                col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                    grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
            }
        }
        /// <summary>
        /// Same tile structure as in Register4ViewModel: Frame, then StackLayout, then the checkbox
        /// and label. Here the checkbox is bound to a Tag.
        /// </summary>
        private void CreateButton(Grid grid, Tag item, bool ischecked, int col, int row)
        {
            CheckBox cb = new CheckBox
            {
                BindingContext = item,
                IsChecked = ischecked,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            cb.CheckedChanged += CheckBox_CheckedChanged;
            this.checklist.Add(cb);
            Label label = new Label
            {
                Text = item.TagName,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            stackLayout.Children.Add(cb);
            stackLayout.Children.Add(label);
            Frame frame = new Frame
            {
                Padding = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5),
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = ischecked ? Color.FromHex("#fff4e1") : Color.FromHex("#eeeeee"),
                Content = stackLayout
            };
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = ItemTapped,
                CommandParameter = frame,
            };
            frame.GestureRecognizers.Add(tapGestureRecognizer);
            grid.Children.Add(frame, col, row);
        }
        public Command<Frame> ItemTapped { get; }
        /// <summary>
        /// Tapping the tile toggles its checkbox, and CheckBox_CheckedChanged then recolours it.
        /// </summary>
        private void OnItemSelected(Frame frame)
        {
            var cb = (frame.Content as StackLayout).Children[0] as CheckBox;
            cb.IsChecked = !cb.IsChecked;
        }
        /// <summary>
        /// Only recolours the tile; tags have no all-entry, so there is no cascading between
        /// checkboxes here.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var frame = (sender as CheckBox).Parent.Parent as Frame;
            if (e.Value)
            {
                frame.BackgroundColor = Color.FromHex("#fff4e1");
            }
            else
            {
                frame.BackgroundColor = Color.FromHex("#eeeeee");
            }
        }
        /// <summary>
        /// Builds the tag list, registers, then logs in with the same mobile and password.
        /// </summary>
        private async void OnRegisterClicked()
        {
            try
            {
                StringBuilder likeTypes = new StringBuilder();
                foreach (CheckBox p in this.checklist)
                {
                    var pi = p.BindingContext as Tag;
                    if (p.IsChecked)
                    {
                        if (likeTypes.Length > 0)
                        {
                            likeTypes.Append(",");
                        }
                        // Tag ids, not names, are sent; checked tags with ids 3 and 7 give "3,7".
                        likeTypes.Append(pi.TagId.ToString());
                    }
                }
                // Returns before the button is disabled, so a missing choice leaves the button
                // usable.
                if (likeTypes.Length == 0)
                {
                    Message = "请选择您想找的公司类型！";
                    return;
                }
                ButtonIsEnabled = false;
                Message = "";
                var regInfo = new RegisterInfo
                {
                    UserName = this.UserName,
                    CompanyName = this.CompanyName,
                    Mobile = this.mobile,
                    Password = this.password,
                    WeChat = "",
                    Email = "",
                    CompanyType = 109,
                    Province = this.ProvinceName,
                    LikeCitys = this.likeCitys.ToString(),
                    LikeComTypes = likeTypes.ToString(),
                    Command = "",
                    CommandResult = -1,
                    CommandResultMessage = DeviceInfo.Manufacturer + "#" + Constants.AppVersion
                };
                // When registration is refused, no message is set here, and only the button is
                // re-enabled below.
                if (await _client.DoRegisterAsync(regInfo))
                {
                    if (Constants.CurrentAppInfo.RegGiveYundou)
                    {
                        await Shell.Current.DisplayAlert("注册成功！", "送您50云豆，用于联系客户使用。", "开始找客户");
                    }
                    // 登录
                    RefreshLoginInfo();
                    Constants.CurrentLoginInfo.Command = "CheckPassword";
                    await _client.DoLoginAsync();
                    ButtonIsEnabled = true;
                    // Any result other than -1 counts as a successful login and hands control to
                    // AppLogin. The button was re-enabled just before.
                    if (Constants.CurrentLoginInfo.CommandResult != -1)
                    {
                        Constants.AppLogin();
                        return;
                    }
                    else
                    {
                        Message = Constants.CurrentLoginInfo.CommandResultMessage;
                    }
                }
                ButtonIsEnabled = true;
            }
            catch (Exception ex)
            {
                // Errors from the client or the alert end up in Message, and the button is freed
                // again.
                Message = ex.Message;
                ButtonIsEnabled = true;
            }
        }

        /// <summary>
        /// Replaces the global Constants.CurrentLoginInfo with the credentials just registered.
        /// IsLogin is marked true before the server has checked the password.
        /// </summary>
        void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo
            {
                Token = "",
                Mobile = mobile,
                VerifCode = "",
                Password = password,
                IsLogin = true,
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion,
            };
        }
    }
}
