/*
 * Backs a popup where the user picks cities of one province and company-type tags, then saves them
 * as UserCity and UserTag records. The constructor starts two async void loads and returns before
 * either finishes: LoadProvinces fetches saved cities and preselects a province, and LoadData
 * fetches saved tags and fills a two-column grid of checkbox frames. LoadCity builds the city grid
 * for the chosen province. Every checkbox created is kept in citychecklist or tagchecklist, which
 * DoSave reads to build the records. Tapping a frame toggles its box, and the change handlers
 * recolour the frame and keep the "全部" city box in step with the other cities, using the checking
 * flag.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    public class FilterViewModel : BaseViewModel
    {
        #region 内部变量

        /// <summary>
        /// The page this model drives. Its grids are looked up by name here, and its _resvm is
        /// refreshed after a successful save.
        /// </summary>
        public FilterPage _page { get; set; }
        string message;
        District province;
        /// <summary>
        /// Saved city rows fetched in LoadProvinces. LoadCity pre-checks any city whose name
        /// appears here.
        /// </summary>
        List<UserCity> userCitys;
        /// <summary>
        /// One checkbox per city of the current province, filled by CreateCityButton in grid order.
        /// LoadCity replaces it; DoSave and the city change handler read it.
        /// </summary>
        List<CheckBox> citychecklist;
        /// <summary>
        /// True while a handler sets other boxes itself, so the nested CheckedChanged events only
        /// recolour and do not cascade again.
        /// </summary>
        bool checking;
        /// <summary>
        /// Checkboxes of every tag frame on the page. DoSave turns the checked ones into UserTag
        /// rows.
        /// </summary>
        List<CheckBox> tagchecklist;
        #endregion
        #region 属性

        /// <summary>
        /// 显示消息处理
        /// </summary>
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        #endregion
        #region 构造函数
        public FilterViewModel(FilterPage page)
        {
            this._page = page;
            // Both commands must exist before any grid is built, because CreateCityButton and
            // CreateTagButton bind their tap recognizers to them.
            this.CityTapped = new Command<Frame>(OnCitySelected);
            this.TagTapped = new Command<Frame>(OnTagSelected);
            LoadProvinces();
            LoadData();
        }
        /// <summary>
        /// Disables the button while saving and re-enables it on every return path. Returns true
        /// only when both create calls succeed and the popup has been closed; every failure sets
        /// Message instead.
        /// </summary>
        public async Task<bool> DoSave(Button btn)
        {
            try
            {
                btn.IsEnabled = false;
                List<UserCity> cities = new List<UserCity>();
                // If LoadCity has not built the list, citychecklist is null and this loop throws
                // into the catch below, which reports the exception text.
                foreach (CheckBox c in citychecklist)
                {
                    if (c.IsChecked)
                    {
                        var city = c.BindingContext as District;
                        UserCity uc = new UserCity()
                        {
                            UserCityId = Guid.NewGuid(),
                            UserId = Constants.CurrentLoginInfo.UserID,
                            Province = this.Province.DistName,
                            City = city.DistName
                        };
                        cities.Add(uc);
                        // Boxes are walked in the order LoadCity added them, so once a checked
                        // "全部" box is reached, later cities are skipped. For example, with A, 全部
                        // and B checked, only A and 全部 are saved.
                        if (city.DistName == "全部")
                        {
                            break;
                        }
                    }

                }
                // At least one city and at least one tag must be chosen before anything is sent.
                if (cities.Count == 0)
                {
                    Message = "请选择城市";
                    btn.IsEnabled = true;
                    return false;
                }
                List<UserTag> tags = new List<UserTag>();
                foreach (CheckBox c in tagchecklist)
                {
                    if (c.IsChecked)
                    {
                        var tag = c.BindingContext as Tag;
                        UserTag ut = new UserTag()
                        {
                            UserTagId = Guid.NewGuid(),
                            TagId = tag.TagId,
                            UserId = Constants.CurrentLoginInfo.UserID

                        };
                        tags.Add(ut);
                    }

                }
                if (tags.Count == 0)
                {
                    Message = "请选择公司类型";
                    btn.IsEnabled = true;
                    return false;
                }
                // Cities are sent before tags. If the tag request fails, the city records have
                // already been created and the popup stays open.
                var cityclient = new TALVITIAClient<UserCity>($"UserCity");
                var tagclient = new TALVITIAClient<UserTag>($"UserTag");
                // The || short-circuits, so the tag request is only sent after the city request
                // has succeeded.
                if (!await cityclient.CreateAsync(cities) || !await tagclient.CreateAsync(tags))
                {
                    Message = "保存出错！";
                    btn.IsEnabled = true;
                    return false;
                }
                // Refreshes the results view model before the popup is popped.
                _page._resvm.OnAppearing();
                await PopupNavigation.Instance.PopAsync();
                btn.IsEnabled = true;
                return true;
            }
            catch (Exception ex)
            {
                //显示信息
                Message = "保存出错：" + ex.Message;
                btn.IsEnabled = true;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Loads the user's saved tags and then builds the company-type grid; a failed load goes to
        /// the shared handler.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                // Any failure, including a failed fetch, leaves the company-type grid unbuilt and
                // goes to the shared handler.
                var client = new TALVITIAClient<UserTag>($"UserTag");
                var usertags = await client.GetListAsync();
                LoadComTypes(usertags);
            }
            catch (Exception ex)
            {
                Core.ExceptionHelper.HandlingExceptions(ex);
            }
        }

        #region 省市处理
        /// <summary>
        /// 可选省份
        /// </summary>
        public ObservableCollection<District> Provinces { get; set; }
        /// <summary>
        /// 选中的省份
        /// </summary>
        public District Province
        {
            get => province;
            set
            {
                SetProperty(ref province, value);
            }
        }
        /// <summary>
        /// 加载省份
        /// </summary>
        public async void LoadProvinces()
        {
            try
            {
                // Provinces is assigned before the first await, so it already exists when the
                // constructor returns. The property raises no change notification of its own.
                Provinces = new ObservableCollection<District>();
                // Provinces are the districts at level 0.
                var lst = Constants.Districts.Where(m => m.DistLevel == 0);
                var usrclient = new TALVITIAClient<UserCity>($"UserCity");
                userCitys = (await usrclient.GetListAsync()).ToList();
                if (lst != null)
                {
                    foreach (var item in lst)
                    {
                        Provinces.Add(item);
                    }
                }
                // Preselects the province named by the first saved city. Province stays null if no
                // level-0 district has that name. Any exception is swallowed by the empty catch,
                // leaving the list and selection as far as they got.
                if (userCitys != null && userCitys.Count() > 0)
                    Province = lst.Where(m => m.DistName == userCitys.First().Province).FirstOrDefault();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 加载城市
        /// </summary>
        public void LoadCity()
        {
            try
            {
                // Needs province set and userCitys loaded by LoadProvinces. If userCitys is still
                // null, the lookup throws and the catch leaves the list empty.
                if (province == null)
                {
                    return;
                }
                citychecklist = new List<CheckBox>();
                // Cities are level-1 districts whose code starts with the province's whole
                // DistCode. For example, a province code of "44" selects a city coded "4401" but
                // not one coded "4501". A code shorter than two characters throws into the empty
                // catch.
                var lst = Constants.Districts.Where(m => m.DistLevel == 1 && m.DistCode.Substring(0, 2) == province.DistCode);
                if (lst != null)
                {
                    int col = 0;
                    int row = 0;
                    var grd = _page.FindByName("gvSelectCity") as Grid;
                    grd.Children.Clear();
                    // Set once the saved "全部" city is reached. Every city drawn after it then
                    // starts checked, even if it was not saved.
                    bool allhaschecked = false;
                    foreach (var item in lst)
                    {
                        // Saved cities are matched by name only, not by province.
                        if (userCitys.Where(m => m.City == item.DistName).Count() > 0)
                        {
                            CreateCityButton(grd, item, true, col, row);
                            if (item.DistName == "全部")
                            {
                                allhaschecked = true;
                            }

                        }
                        else
                        {
                            CreateCityButton(grd, item, allhaschecked, col, row);
                        }

                        // Fills two columns and adds an auto-height row each time a row fills. For
                        // example, five cities land at (0,0), (1,0), (0,1), (1,1) and (0,2).
                        col++;
                        if (col == 2)
                        {
                            col = 0;
                            row++;
                            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Builds a Frame holding a horizontal StackLayout of a CheckBox and a Label. The handlers
        /// depend on this nesting: the frame is the checkbox's Parent.Parent, and the checkbox is
        /// Children[0] of the frame's content.
        /// </summary>
        private void CreateCityButton(Grid grid, District item, bool ischecked, int col, int row)
        {
            CheckBox chk = new CheckBox()
            {

                BindingContext = item,
                IsChecked = ischecked,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            chk.CheckedChanged += CityCheckBox_CheckedChanged;
            citychecklist.Add(chk);
            Label lbl = new Label
            {
                Text = item.DistName,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };

            // 水平布局
            StackLayout horizontalLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    chk,
                    lbl
                }
            };

            Frame btn = new Frame()
            {
                Padding = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 5,
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = ischecked ? Color.FromHex("#fff4e1") : Color.FromHex("#eeeeee"),
                Content = horizontalLayout,

            };
            // A single tap anywhere on the frame passes the frame itself to CityTapped.
            var tgr = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = this.CityTapped,
                CommandParameter = btn
            };
            btn.GestureRecognizers.Add(tgr);
            grid.Children.Add(btn, col, row);

        }
        /// <summary>
        /// Runs on every change, including ones made in code. It first recolours the frame, then
        /// applies the "全部" rules unless another handler call is already cascading.
        /// </summary>
        private void CityCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var pnl = (sender as CheckBox).Parent.Parent as Frame;
            if (e.Value)
            {
                pnl.BackgroundColor = Color.FromHex("#fff4e1");
            }
            else
            {
                pnl.BackgroundColor = Color.FromHex("#eeeeee");
            }
            if (!checking)
            {
                // Toggling "全部" sets every other city box to the same value. Each of those sets
                // raises this handler again with checking true, so those calls only recolour.
                if ((sender as CheckBox).BindingContext is District city && city.DistName == "全部")
                {
                    foreach (CheckBox item in citychecklist)
                    {
                        if ((item.BindingContext as District).DistName != "全部")
                        {
                            checking = true;
                            item.IsChecked = e.Value;
                        }

                    }

                }
                else
                {
                    // Unchecking any single city also unchecks "全部"; checking a single city leaves
                    // "全部" as it is.
                    if (!e.Value)
                    {
                        foreach (CheckBox item in citychecklist)
                        {
                            if ((item.BindingContext as District).DistName == "全部")
                            {
                                checking = true;
                                item.IsChecked = e.Value;
                            }

                        }
                    }
                }
                // Cleared after the cascade so the next user change cascades again.
                checking = false;

            }
        }
        public Command<Frame> CityTapped { get; }
        /// <summary>
        /// Toggling the box also raises CityCheckBox_CheckedChanged, which sets the same colour;
        /// the colour set here matches it.
        /// </summary>
        private void OnCitySelected(Frame frame)
        {

            var chk = ((frame.Content as StackLayout)).Children[0] as CheckBox;
            chk.IsChecked = !chk.IsChecked;

            if (chk.IsChecked)
                frame.BackgroundColor = Color.FromHex("#fff4e1");
            else
            {
                frame.BackgroundColor = Color.FromHex("#eeeeee");

            }
        }
        #endregion
        #region 行业处理
        /// <summary>
        /// Lists the company types (TagTypeId 1) in the same two-column layout as the cities,
        /// checking a type when a saved UserTag has its TagId. It starts a new tagchecklist but
        /// does not clear the grid.
        /// </summary>
        private void LoadComTypes(IEnumerable<UserTag> tags)
        {
            int col = 0;
            int row = 0;
            var grd = _page.FindByName("gvSelectComType") as Grid;
            var lst = Constants.Tags.Values.Where(m => m.TagTypeId == 1).ToList();
            tagchecklist = new List<CheckBox>();
            foreach (var tag in lst)
            {
                if (tags.Where(m => m.TagId == tag.TagId).Count() > 0)
                {
                    CreateTagButton(grd, tag, true, col, row);
                }
                else
                {
                    CreateTagButton(grd, tag, false, col, row);
                }
                col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                    grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
            }
        }
        /// <summary>
        /// Rebuilds the sub-tag grid (TagTypeId 2) from a list of user tags. First it clears the
        /// grid, its rows and any type-2 boxes from tagchecklist, so DoSave never sees boxes from
        /// an earlier build.
        /// </summary>
        private void LoadTags(IEnumerable<UserTag> tags)
        {
            int col = 0;
            int row = 0;
            // Keeps ids whose decimal text has exactly three digits. For example, 101 is kept,
            // while 12 and 1001 are dropped.
            var typs = tags.Where(m => m.TagId.ToString().Length == 3).Select(s => s.TagId).ToList();
            var grd = _page.FindByName("gvSelectTag") as Grid;
            grd.Children.Clear();
            grd.RowDefinitions.Clear();
            List<CheckBox> rms = new List<CheckBox>();
            foreach (var item in tagchecklist)
            {
                var tag = item.BindingContext as Tag;
                if (tag.TagTypeId == 2)
                {
                    rms.Add(item);
                }
            }
            foreach (var item in rms)
            {
                tagchecklist.Remove(item);
            }
            // Parses as (type 2 and ParentId present) ? parent in typs : false, so a tag without a
            // parent is never listed.
            var lst = Constants.Tags.Values.Where(m => m.TagTypeId == 2 && m.ParentId != null ? typs.Contains(m.ParentId.Value) : false).ToList();
            foreach (var tag in lst)
            {
                if (tags.Where(m => m.TagId == tag.TagId).Count() > 0)
                {
                    CreateTagButton(grd, tag, true, col, row);
                }
                else
                {
                    CreateTagButton(grd, tag, false, col, row);
                }
                col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                    grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
            }
        }
        /// <summary>
        /// Same frame structure as CreateCityButton, but the box goes into tagchecklist and taps go
        /// to TagTapped.
        /// </summary>
        private void CreateTagButton(Grid grid, Tag item, bool ischecked, int col, int row)
        {
            CheckBox chk = new CheckBox()
            {

                BindingContext = item,
                IsChecked = ischecked,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            chk.CheckedChanged += TagCheckBox_CheckedChanged;
            tagchecklist.Add(chk);

            Label lbl = new Label
            {
                Text = item.TagName,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };

            // 水平布局
            StackLayout horizontalLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    chk,
                    lbl
                }
            };

            Frame btn = new Frame()
            {
                Padding = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 5,
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = ischecked ? Color.FromHex("#fff4e1") : Color.FromHex("#eeeeee"),
                Content = horizontalLayout,

            };
            var tgr = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = this.TagTapped,
                CommandParameter = btn
            };
            btn.GestureRecognizers.Add(tgr);
            grid.Children.Add(btn, col, row);

        }
        private void TagCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Recolours the enclosing frame to match the new state, whether the change came from a
            // tap or from code.
            var pnl = (sender as CheckBox).Parent.Parent as Frame;
            if (e.Value)
            {
                pnl.BackgroundColor = Color.FromHex("#fff4e1");
            }
            else
            {
                pnl.BackgroundColor = Color.FromHex("#eeeeee");
            }
            if ((sender as CheckBox).BindingContext is Tag tag)
            {
                if (tag.TagTypeId == 1)
                {
                    var lst = new List<UserTag>();
                    foreach (var item in tagchecklist)
                    {
                        if (item.IsChecked)
                        {
                            var tg = item.BindingContext as Tag;
                            var usr = new UserTag()
                            {
                                UserTagId = Guid.NewGuid(),
                                TagId = tg.TagId,
                                UserId = Constants.CurrentLoginInfo.UserID
                            };
                            lst.Add(usr);
                        }
                    }

                }
            }
        }
        public Command<Frame> TagTapped { get; }
        /// <summary>
        /// The parameter is the tapped frame, set as CommandParameter in CreateTagButton.
        /// </summary>
        private void OnTagSelected(Frame frame)
        {

            var chk = ((frame.Content as StackLayout)).Children[0] as CheckBox;
            // Toggling the box raises TagCheckBox_CheckedChanged, which recolours the frame, so no
            // colour change is needed here.
            chk.IsChecked = !chk.IsChecked;

        }
        #endregion


    }
}
