/*
 * Collects the registration step where the user picks a province and then any number of its
 * cities. Cities are shown as two-column checkbox tiles that are built in code inside the page's
 * grid. A tile whose checkbox is named 全部 is kept in step with the others. On Next, the checked
 * city names are joined and sent to Register5Page as query parameters, together with the mobile,
 * password, user and company names received from the previous step.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    /// <summary>
    /// Shell copies the query parameters of the same names into these properties on arrival; in
    /// this class they are only read when building the query for Register5Page.
    /// </summary>
    [QueryProperty(nameof(Mobile), "Mobile")]
    [QueryProperty(nameof(Password), "Password")]
    [QueryProperty(nameof(UserName), "UserName")]
    [QueryProperty(nameof(CompanyName), "CompanyName")]
    public class Register4ViewModel : BaseViewModel
    {
        private string mobile;
        private string password;
        private string message;
        private TALVITIAClient<Object> _client = null;
        private string userName;
        private string companyName;
        private District province;
        /// <summary>
        /// Every city checkbox in grid order. LoadCity replaces it each time it runs, and it is
        /// null until LoadCity has built a grid at least once.
        /// </summary>
        List<CheckBox> checklist;
        /// <summary>
        /// Re-entrancy guard: set while the checked-changed handler changes other checkboxes
        /// itself, so the events those changes raise only recolour their tiles and do not cascade
        /// again.
        /// </summary>
        private bool checking = false;

        public Command Next1Command { get; }
        private Register4Page regPage { get; set; }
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

        public Register4ViewModel(Register4Page page)
        {
            // Must be set before LoadCity runs, because the city grid is looked up by name on this
            // page.
            this.regPage = page;
            Title = "智联通";
            this.password = "";
            _client = new TALVITIAClient<object>("Login");
            Next1Command = new Command(OnNext1Clicked);
            // Assigned before any tile is built, because CreateButton copies ItemTapped into each
            // tap recognizer at creation.
            this.ItemTapped = new Command<Frame>(OnItemSelected);
            this.LoadProvinces();
        }

        public ObservableCollection<District> Provinces { get; set; }
        public District Province
        {
            get => province;
            set => SetProperty(ref province, value);
        }
        public void LoadProvinces()
        {
            try
            {
                Provinces = new ObservableCollection<District>();
                // Entries at level 0 are the provinces offered for selection.
                var pros = Constants.Districts.Where(m => m.DistLevel == 0);
                if (pros != null)
                {
                    foreach (var p in pros)
                    {
                        Provinces.Add(p);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds the city tiles for the current Province, with every tile checked. With no
        /// province selected, it returns and leaves the grid as it was. Any exception is swallowed,
        /// which can leave a partly built grid.
        /// </summary>
        public void LoadCity()
        {
            try
            {
                if (this.province == null)
                    return;
                // A city belongs to the province when the first two characters of its code equal
                // the province code, e.g. city "4401" under province "44".
                var citys = Constants.Districts.Where(m => m.DistLevel == 1 && m.DistCode.Substring(0, 2) == this.province.DistCode);
                if (citys != null)
                {
                    int col = 0;
                    int row = 0;
                    Grid grid = regPage.FindByName("gvSelectCity") as Grid;
                    grid.Children.Clear();
                    checklist = new List<CheckBox>();
                    foreach (var p in citys)
                    {
                        // Fills two columns and starts a new row after each pair. With 5 cities
                        // the tiles land at (0,0), (1,0), (0,1), (1,1), (0,2), and an Auto row is
                        // added after the 2nd and the 4th.
                        CreateButton(grid, p, true, col, row);
                        col++;
                        if (col == 2)
                        {
                            col = 0;
                            row++;
                            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds one tile: a Frame holding a horizontal StackLayout of the checkbox and its label.
        /// The checkbox carries the District as BindingContext. The handlers depend on this
        /// nesting.
        /// </summary>
        private void CreateButton(Grid grid, District item, bool ischecked, int col, int row)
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
                Text = item.DistName,
                TextColor=Color.Black,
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
        /// A tap anywhere on the tile flips its checkbox; the resulting CheckedChanged event does
        /// the recolouring.
        /// </summary>
        private void OnItemSelected(Frame frame)
        {
            var cb = (frame.Content as StackLayout).Children[0] as CheckBox;
            cb.IsChecked = !cb.IsChecked;
        }
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox sits inside the StackLayout, which sits inside the Frame, so two Parent
            // steps reach the tile.
            var frame = (sender as CheckBox).Parent.Parent as Frame;
            if (e.Value)
            {
                frame.BackgroundColor = Color.FromHex("#fff4e1");
            }
            else
            {
                frame.BackgroundColor = Color.FromHex("#eeeeee");
            }
            if (!checking)
            {
                // Checking or unchecking the 全部 tile sets every other tile to the same state.
                if ((sender as CheckBox).BindingContext is District item && item.DistName == "全部")
                {
                    foreach (CheckBox p in this.checklist)
                    {
                        var pi = p.BindingContext as District;
                        if (pi.DistName != "全部")
                        {
                            checking = true;
                            p.IsChecked = e.Value;
                        }
                    }
                }
                else if (!e.Value)
                {
                    // Unchecking any ordinary city also unchecks 全部, so 全部 stays checked only
                    // while nothing has been removed.
                    foreach (CheckBox p in this.checklist)
                    {
                        var pi = p.BindingContext as District;
                        if (pi.DistName == "全部")
                        {
                            checking = true;
                            p.IsChecked = e.Value;
                        }
                    }
                }
                // Cleared only here, so nested events raised by the loops above never reset the
                // guard early.
                checking = false;
            }
        }
        /// <summary>
        /// Joins the checked city names with commas, in grid order. If none are checked it shows a
        /// prompt instead of navigating.
        /// </summary>
        private async void OnNext1Clicked(object obj)
        {
            try
            {
                Message = "";
                StringBuilder likeCitys = new StringBuilder();
                foreach (CheckBox p in this.checklist)
                {
                    var pi = p.BindingContext as District;
                    if (p.IsChecked)
                    {
                        if (likeCitys.Length > 0)
                        {
                            likeCitys.Append(",");
                        }
                        likeCitys.Append(pi.DistName);
                        // Scanning stops at a checked 全部; checked A, 全部, B yields "A,全部".
                        if (pi.DistName == "全部")
                            break;
                    }
                }
                if (likeCitys.Length == 0)
                {
                    Message = "请选择城市！";
                    return;
                }
                // Passes every collected value forward; Register5ViewModel's QueryProperty
                // attributes read them back under the same keys.
                await Shell.Current.GoToAsync($"Register5Page?Mobile={Mobile}&Password={System.Text.Encodings.Web.UrlEncoder.Default.Encode(Password)}&UserName={System.Text.Encodings.Web.UrlEncoder.Default.Encode(UserName)}&CompanyName={System.Text.Encodings.Web.UrlEncoder.Default.Encode(CompanyName)}&LikeCitys={System.Text.Encodings.Web.UrlEncoder.Default.Encode(likeCitys.ToString())}&ProvinceName={Province.DistName}");
            }
            catch (Exception ex)
            {
                // Any failure, including navigation, is only reported through Message.
                Message = ex.Message;
            }
        }
    }
}
