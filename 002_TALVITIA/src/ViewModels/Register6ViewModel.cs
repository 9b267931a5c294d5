/*
 * Backs the last registration page. Shell hands over the earlier answers as query properties.
 * Setting LikeTags builds a two-column grid of tag checkboxes for the chosen parent tags; tapping
 * a frame toggles its checkbox, and the checkbox handler recolours the frame. OnRegisterClicked
 * gathers the checked tag ids and needs at least one. It then posts a RegisterInfo, replaces the
 * global login info, logs in with "CheckPassword" and enters the app on success. LikeTags must be
 * set before registering, because that is what creates the checkbox list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Each attribute maps the query parameter of the same name onto the property. Shell applies
    /// them after the constructor, so regPage is already set when LikeTags triggers LoadTags.
    /// </summary>
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    [QueryProperty(nameof(Password), nameof(Password))]
    [QueryProperty(nameof(UserName), nameof(UserName))]
    [QueryProperty(nameof(CompanyName), nameof(CompanyName))]
    [QueryProperty(nameof(LikeCitys), nameof(LikeCitys))]
    [QueryProperty(nameof(LikeTags), nameof(LikeTags))]
    [QueryProperty(nameof(ProvinceName), nameof(ProvinceName))]
    public class Register6ViewModel : BaseViewModel
    {
        protected String likeCitys = null;
        protected String mobile = null;
        protected String password = null;
        protected String message = null;
        protected bool buttonIsEnabled = true;
        /// <summary>
        /// A single client for the "Login" resource serves both the registration call and the login
        /// that follows it.
        /// </summary>
        private TALVITIAClient<Object> _client = null;
        private String provinceName = null;
        private String userName = null;
        private String companyName = null;
        private String likeTags = null;
        /// <summary>
        /// Holds the checkboxes in creation order. OnRegisterClicked reads the selected tags only
        /// from this list, not from the grid.
        /// </summary>
        private List<CheckBox> checklist = null;

        public Command RegisterCommand { get; }

        public Views.Register6Page regPage { get; set; }

        public Register6ViewModel(Views.Register6Page page)
        {
            regPage = page;
            Title = "集客云";
            password = "";

            _client = new TALVITIAClient<Object>("Login");
            RegisterCommand = new Command(OnRegisterClicked);
            // Must be assigned here, because CreateButton attaches ItemTapped to every frame it
            // builds.
            this.ItemTapped = new Command<Frame>(OnItemSelected);
        }
        public String LikeCitys
        {
            get => likeCitys;
            set => SetProperty(ref likeCitys, value);
        }
        public String ProvinceName
        {
            get => provinceName;
            set => SetProperty(ref provinceName, value);
        }
        /// <summary>
        /// LoadTags runs on every assignment, even an unchanged one, because the result of
        /// SetProperty is ignored.
        /// </summary>
        public String LikeTags
        {
            get => likeTags;
            set
            {
                SetProperty(ref likeTags, value);
                LoadTags();
            }
        }
        /// <summary>
        /// Parses the comma-separated parent ids and keeps the tags whose TagTypeId is 2 and whose
        /// ParentId is in that list. For example, "3,7" gives the parents [3,7]. A type-2 tag with
        /// ParentId 7 is kept; a type-2 tag with no ParentId is not.
        /// </summary>
        private void LoadTags()
        {
            var strList = likeTags.Split(',');
            List<int> parentIds = new List<int>();
            foreach (var item in strList)
            {
                parentIds.Add(item.ToInt());
            }
            var comList = Constants.Tags.Values.Where(m => {
                if (m.TagTypeId == 2)
                {
                    if (m.ParentId.HasValue)
                    {
                        return parentIds.Contains(m.ParentId.Value);
                    }
                }
                return false;

            }).ToList();

            // The list is replaced on each call, so registration reads only the checkboxes from
            // the latest call.
            checklist = new List<CheckBox>();
            var grid = regPage.FindByName("gvSelectProduct") as Grid;
            // Places two items per row. After every second item the row advances and an
            // Auto-height row is added. For example, five tags land at (0,0), (1,0), (0,1), (1,1)
            // and (0,2).
            int col = 0, row = 0;
            foreach (var item in comList)
            {
                CreateButton(grid, item, false, col, row);
                col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
            }
        }
        /// <summary>
        /// Builds a Frame that holds a horizontal StackLayout of a CheckBox and a Label. Other
        /// methods depend on this nesting: OnItemSelected takes Children[0], and
        /// CheckBox_CheckedChanged walks up through Parent.Parent. The tag is stored as the
        /// checkbox's BindingContext so registration can read its TagId back.
        /// </summary>
        private void CreateButton(Grid grid, TALVITIA.Models.Tag item, bool ischecked, int col
            , int row)
        {
            CheckBox checkBox = new CheckBox
            {
                BindingContext = item,
                IsChecked = ischecked,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            checkBox.CheckedChanged += CheckBox_CheckedChanged;
            checklist.Add(checkBox);
            Label label = new Label { Text = item.TagName, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start

            };
            stackLayout.Children.Add(checkBox);
            stackLayout.Children.Add(label);
            Frame frame = new Frame
            {
                Padding = new Thickness(8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5),
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = ischecked ? Color.FromHex("#fff4e1") : Color.FromHex("#eeeeee"),
                Content = stackLayout
            };

            // Passes the frame itself as the command parameter, so the tap handler can reach the
            // checkbox inside it.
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
        /// Only flips IsChecked. The CheckedChanged handler then sets the colour, so a tap and a
        /// direct checkbox click look the same.
        /// </summary>
        void OnItemSelected(Frame frame)
        {

            var checkBox = (frame.Content as StackLayout).Children[0] as CheckBox;
            checkBox.IsChecked = !checkBox.IsChecked;
        }
        /// <summary>
        /// The sender's parent is the StackLayout, and its parent is the Frame. The two colours
        /// match the ones CreateButton uses for checked and unchecked.
        /// </summary>
        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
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
        public String UserName
        {
            get { return userName; }
            set
            {
                SetProperty(ref userName, value);
            }
        }
        public String CompanyName
        {
            get { return companyName; }
            set
            {
                SetProperty(ref companyName, value);
            }
        }
        public String Mobile
        {
            get { return mobile; }
            set
            {
                SetProperty(ref mobile, value);
            }
        }

        public String Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value);
            }
        }
        public String Message
        {
            get { return message; }
            set
            {
               SetProperty(ref message, value);
            }
        }
        public bool ButtonIsEnabled
        { 
            get { return buttonIsEnabled; }
            set
            {
                SetProperty(ref buttonIsEnabled, value);
            } 
        }

        /// <summary>
        /// Joins the TagIds of the checked boxes with commas, for example 12 and 15 into "12,15".
        /// With no selection it sets a message and returns, leaving the button enabled.
        /// </summary>
        private async void OnRegisterClicked()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in checklist)
                {
                    if (item.IsChecked)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(((item.BindingContext as Tag).TagId).ToString());
                    }
                }
                if (sb.Length == 0)
                {
                    Message = "请选择您想找的公司类型！";
                    return;
                }
                // Disabled before the network calls so the command cannot be started twice. Every
                // path below turns it back on, except a successful AppLogin.
                ButtonIsEnabled = false;
                Message = "";
                // LikeComTypes puts the parent ids ahead of the chosen tags, so "3,7" and "12,15"
                // give "3,7,12,15". CommandResultMessage carries the device manufacturer and app
                // version joined by "#".
                RegisterInfo info = new RegisterInfo
                {
                    UserName = UserName,
                    CompanyName = CompanyName,
                    Mobile = mobile,
                    Password = password,
                    WeChat="",
                    Email="",
                    CompanyType=109,
                    Province=ProvinceName,
                    LikeCitys=likeCitys.ToString()
                    ,
                    LikeComTypes=likeTags +","+sb.ToString(),
                    Command = "",
                    CommandResult = -1,
                    CommandResultMessage = DeviceInfo.Manufacturer + "#" + Constants.AppVersion
                };

                if (await _client.DoRegisterAsync(info))
                {
                    // The gift alert appears only when the server app info enables it. Either way,
                    // the code then logs in.
                    if(Constants.CurrentAppInfo.RegGiveYundou)
                    {
                        await Shell.Current.DisplayAlert("注册成功！", "送您50云豆，用于联系客户使用。", "开始找客户");
                    } 
                    // The new login info must be in place before DoLoginAsync, because Command is
                    // set on that global object and the login call takes no arguments.
                    RefreshLoginInfo();
                    Constants.CurrentLoginInfo.Command = "CheckPassword";
                    await _client.DoLoginAsync();
                    ButtonIsEnabled = true;
                    // A CommandResult of -1 keeps the user on this page with the server's message.
                    // Any other value enters the app.
                    if (Constants.CurrentLoginInfo.CommandResult == -1)
                    {
                        this.Message = Constants.CurrentLoginInfo.CommandResultMessage;
                        return;
                    }
                    else
                    {
                        Constants.AppLogin();
                        return;
                    }
                }
                else
                {
                    ButtonIsEnabled = true;
                }
            }
            catch (Exception ex)
            {

                // The exception text is shown to the user as it is.
                Message = ex.Message;
                ButtonIsEnabled = true;
            }
        }

        /// <summary>
        /// Replaces the whole global login info with this registration's mobile and password, an
        /// empty token and IsLogin set to true, which drops any earlier login state.
        /// </summary>
        private void RefreshLoginInfo()
        {
            Constants.CurrentLoginInfo = new LoginInfo
            {
                Token = "",
                Mobile = mobile,
                VerifCode = "",
                Password = password,
                IsLogin = true,//确认已登录
                MobileOS = DeviceInfo.Manufacturer,
                AppVersion = Constants.AppVersion
            };

        }
    }

}
