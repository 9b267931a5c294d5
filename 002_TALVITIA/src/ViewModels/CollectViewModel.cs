/*
 * Backs a page where the user picks a company-type tag and then any number of its child tags for a
 * resource, and submits them to collect that resource. The constructor fills ComTypes with tags of
 * TagTypeId 1 from Constants.Tags and preselects the one matching res.TagId. LoadTags rebuilds the
 * page's gvSelectTag grid with one tappable checkbox frame per child tag of the selected type.
 * Tapping a frame toggles its checkbox, which recolors the frame. DoSave reads the checkbox list
 * that LoadTags builds, so LoadTags must run for the chosen type before saving.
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
    public class CollectViewModel : BaseViewModel
    {
        /// <summary>
        /// The page whose gvSelectTag grid LoadTags looks up by name and fills.
        /// </summary>
        public CollectPage _page
        {
            get;
            set;
        }
        /// <summary>
        /// Text set by DoSave when validation fails or an exception is caught.
        /// </summary>
        private string message;

        private Resource res;

        /// <summary>
        /// Follow button on the owning page, restyled by DoSave after a successful save; it is
        /// separate from the button passed to DoSave.
        /// </summary>
        private Button collectButton;

        /// <summary>
        /// Selected company-type tag; its TagId is the ParentId filter LoadTags uses for child
        /// tags.
        /// </summary>
        private Tag comType;
        /// <summary>
        /// Recreated on every LoadTags call; DoSave sends the tags of the checked boxes in this
        /// list.
        /// </summary>
        private List<CheckBox> tagchecklist;

        public CollectViewModel(CollectPage page, Resource res, Button collectButton)
        {
            this._page = page;
            TagTapped = new Command<Frame>(OnTagSelected);
            // Res is set before LoadComTypes because LoadComTypes matches against res.TagId.
            Res = res;
            CollectButton = collectButton;
            LoadComTypes();
        }

        public String Message
        {
            get { return this.message; }
            set
            {
                SetProperty(ref this.message, value);
            }
        }

        public Resource Res
        {
            get
            {
                return this.res;
            }
            set
            {
                SetProperty(ref this.res, value);
            }
        }

        public Button CollectButton
        {
            get
            {
                return this.collectButton;
            }
            set
            {
                SetProperty(ref this.collectButton, value);
            }
        }
        /// <summary>
        /// Validation failures return false before btn is touched; once btn is disabled, every exit
        /// path enables it again.
        /// </summary>
        public async Task<bool> DoSave(Button btn)
        {
            try
            {
                if (comType == null)
                {
                    this.Message = "请选择公司类型";
                    return false; 
                }
                var selectedtags = new List<Tag>();
                foreach (var chk in tagchecklist)
                {
                    if (chk.IsChecked)
                    {
                        var tag = chk.BindingContext as Tag;
                        selectedtags.Add(tag);
                    }
                }
                if (selectedtags.Count == 0)
                {
                    this.Message = "请选择标签";
                    return false; 
                }
                // Keeps btn from being pressed again while the request is awaited.
                btn.IsEnabled = false;
                var client = new TALVITIAClient<Resource>("Resource");
                // Record, follow button and popup are only updated after CollectAndLabeling
                // succeeds; a failure leaves them unchanged.
                if (await client.CollectAndLabeling(res.ResId, selectedtags) == null)
                {
                    btn.IsEnabled = true;
                    return false;
                }
                res.IsCollect = true;
                CollectButton.Text = "已关注";
                CollectButton.TextColor = Color.Gray;
                CollectButton.BorderColor = Color.Gray;
                CollectButton.BackgroundColor = Color.White;
                // The popup is closed before btn is re-enabled and true is returned.
                await PopupNavigation.Instance.PopAsync(true);
                btn.IsEnabled = true;
                return true;
            }
            catch (Exception e)
            {
                // Catches any exception, including one thrown by PopAsync after res.IsCollect has
                // already been set to true.
                this.Message = "保存出错：" + e.Message;
                btn.IsEnabled = true;
                return false;
            }
        }

        public ObservableCollection<Tag> ComTypes { get; set; }

        public Tag ComType
        {
            get
            {
                return comType;
            }
            set
            {
                SetProperty(ref comType, value);
            }
        }

        /// <summary>
        /// Replaces ComTypes with a new collection instead of clearing the old one; an exception is
        /// swallowed and leaves ComType as it was.
        /// </summary>
        public void LoadComTypes()
        {
            try
            {
                ComTypes = new ObservableCollection<Tag>();
                var comtypes = Constants.Tags.Values.Where(
                       m => m.TagTypeId == 1).ToList();
                if (comtypes != null)
                {
                    foreach (var t in comtypes)
                    {
                        ComTypes.Add(t);
                    }
                }
                // If res.TagId is 3 and a type tag has TagId 3, that tag is selected; with no
                // match ComType becomes null.
                ComType = comtypes.Where(m => m.TagId == res.TagId).FirstOrDefault();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Tags go two per row, filling left then right: five tags land at (col,row) (0,0), (1,0),
        /// (0,1), (1,1), (0,2).
        /// </summary>
        public void LoadTags()
        {
            int col = 0;
            int row = 0;

            var tags = Constants.Tags.Values.Where(
                m => m.ParentId == comType.TagId).ToList();
            Grid grid = _page.FindByName("gvSelectTag") as Grid;

            tagchecklist = new List<CheckBox>();

            // Clearing drops the previous type's frames, and with tagchecklist rebuilt above,
            // earlier selections no longer count.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            foreach (var item in tags)
            {
                CreateTagButton(grid, item,false, col, row);
                col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                    // A row definition is added only when a pair fills, so five tags add two.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
            }
        }

        private void CreateTagButton(Grid grid, Tag item,bool ischecked, int col, int row)
        {
            // The tag is stored as BindingContext so DoSave can read it back from a checked box.
            var chk = new CheckBox()
            {
                BindingContext = item,
                IsChecked=ischecked,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest=25
            };
            chk.CheckedChanged += CheckBox_CheckedChanged;
            tagchecklist.Add(chk);
            var label = new Label()
            {
                Text = item.TagName,
                TextColor=Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize=13
            };
            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions=LayoutOptions.Start
            };
            stack.Children.Add(chk);
            stack.Children.Add(label);

            var frame = new Frame()
            {
                Padding = new Thickness(8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5),
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = ischecked ? Color.FromHex("#fff4e1") : Color.FromHex("#eeeeee"),
            };
            frame.Content = stack;
            // Passing the frame itself lets OnTagSelected find the checkbox inside it.
            var tap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = TagTapped,
                CommandParameter = frame
            };
            frame.GestureRecognizers.Add(tap);
            grid.Children.Add(frame, col, row);
        }
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Relies on the nesting built in CreateTagButton: checkbox inside StackLayout inside
            // Frame.
            var frame = (sender as CheckBox).Parent.Parent as Frame;
            if (e.Value)
                frame.BackgroundColor = Color.FromHex("#fff4e1");
            else
                frame.BackgroundColor = Color.FromHex("#eeeeee");
        }
        public Command<Frame> TagTapped { get; }

        private void OnTagSelected(Frame frame)
        {
            // Children[0] is the checkbox because CreateTagButton adds it before the label;
            // toggling it raises CheckedChanged, which recolors the frame.
            CheckBox chk = ((frame.Content as StackLayout).Children[0] as CheckBox);
            chk.IsChecked = !chk.IsChecked;
        }
    }
}
