/*
 * Shows a searchable list of resources (each with a company name, tags, staff counts, contacts and
 * region) and lets the user follow or unfollow them through TALVITIAClient calls. The constructor
 * builds the row template in code, binds the page to a ResourceViewModel and starts loading saved
 * query keys as tappable history buttons that rerun the search. Search, refresh and scroll-to-end
 * handlers lock the list and hand loading to the view model. Follow actions update the tapped row
 * in place and record each followed resource in cusidDic; reaching five entries offers to pass
 * their ids through Constants.CusIDList to the send-plan page. A second, simpler static row
 * template is built by CreateResourceItem and its helpers.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using NameScope = Xamarin.Forms.Internals.NameScope;
using INameScope = Xamarin.Forms.Internals.INameScope;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and also used as the page's BindingContext, so the
        /// handlers and the template's ancestor bindings share this one instance.
        /// </summary>
        ResourceViewModel _viewModel;
        /// <summary>
        /// Maps a followed resource's ResId to the first Guid that NewCollect returned for it. Only
        /// the per-row follow button adds entries, unfollow removes them and a confirmed send
        /// clears them. The map lives only as long as this page instance.
        /// </summary>
        private Dictionary<Guid, Guid> cusidDic = new Dictionary<Guid, Guid>();
        public ResourcePage()
        {
            InitializeComponent();
            // The template is assigned before the view model becomes the BindingContext, so every
            // row is built by CreateResourceTemplate from the start.
            ItemsListView.ItemTemplate = CreateResourceTemplate();
            // Only one of the two search areas is made visible. QueryKeyButton_Clicked repeats the
            // same platform test to focus the matching search bar.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                androidView.IsVisible = true;
            }
            else
            {
                iosView.IsVisible = true;
            }
            // The view model receives this page. The same assignment makes it the BindingContext,
            // which the rows' FindAncestorBindingContext bindings look up by the ResourceViewModel
            // type.
            BindingContext = _viewModel = new ResourceViewModel(this);
            // This is async void and is not awaited, so the constructor returns while the query
            // keys are still loading.
            LoadQueryKey();
        }
        public async void LoadQueryKey()
        {
            // Fetches the saved query keys; each one becomes a button in the slQueryKey row.
            var client = new TALVITIAClient<UserQueryKey>("UserQueryKey");
            var listQueryKey = await client.GetListAsync();
            // On a null list the row is left as it was. Otherwise the row is cleared first, so
            // calling this again rebuilds it instead of appending duplicate buttons.
            if (listQueryKey != null)
            {
                slQueryKey.Children.Clear();
                // A small caption placed in front of the history buttons.
                var label = new Xamarin.Forms.Label { Text = "历史:" };
                label.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
                label.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                label.FontSize = 10;
                label.TextColor = Xamarin.Forms.Color.FromHex("#595857");
                slQueryKey.Children.Add(label);
                foreach (var item in listQueryKey)
                {
                    var btn = new Button
                    {
                        Text = item.QueryKey,
                        Padding = new Xamarin.Forms.Thickness(0)
                    };
                    btn.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                    btn.BackgroundColor = Xamarin.Forms.Color.FromHex("#eeeeee");
                    btn.TextColor = Xamarin.Forms.Color.FromHex("#595857");
                    btn.HeightRequest = 25;
                    // The width is estimated from the text length at 13 units per character plus
                    // 20 of padding; a 4-character key gives 4 * 13 + 20 = 72.
                    btn.WidthRequest = item.QueryKey.Length * 13 + 20;
                    btn.CornerRadius = 6;
                    btn.FontSize = 10;
                    // The UserQueryKey item is stored on the button, but the click handler reads
                    // the button's Text instead.
                    btn.BindingContext = item;
                    btn.Clicked += QueryKeyButton_Clicked;
                    slQueryKey.Children.Add(btn);
                }
            }
        }
        private void QueryKeyButton_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The clicked key becomes the view model's search Key. The platform's search bar is
            // focused, then the view model's OnAppearing runs with the new Key in place, as the
            // iOS clear handler also does.
            _viewModel.Key = btn.Text;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                androidSearchBar.Focus();
            }
            else
            {
                iosSearchBar.Focus();
            }
            _viewModel.OnAppearing();
        }
        private async void btnCollectAll_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                // The prompt counts every shown item, including ones already followed. For
                // example, with 10 shown and 3 already followed, it asks about 10 but sends 7.
                if (await DisplayAlert("", $"是否将当前展示的{_viewModel.Items.Count}家企业全部加关注？", "确定", "取消"))
                {
                    var list = new List<Guid>();
                    foreach (var item in _viewModel.Items)
                    {
                        // Only resources not yet followed are sent, so already-followed ones are
                        // not collected twice.
                        if (!item.IsCollect)
                            list.Add(item.ResId);
                    }
                    // If every shown item is already followed, it returns before the button is
                    // disabled, so there is nothing to re-enable.
                    if (list.Count == 0)
                        return;
                    // The button stays disabled while the request runs to block repeat taps. The
                    // catch block re-enables it if the call throws.
                    btn.IsEnabled = false;
                    var client = new TALVITIAClient<string>("Resource");
                    var result = await client.NewCollect(list);
                    btn.IsEnabled = true;
                    // The background is changed only after the request completes.
                    btn.BackgroundColor = Color.FromHex("#fff4e1");
                    // A non-null result reloads the whole list through the refresh path instead of
                    // restyling rows, and cusidDic is not updated here.
                    if (result != null)
                    {
                        refView_Refreshing(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        private async void btnFollow_Clicked(object sender, EventArgs e)
        {
            // Each row's follow button is bound to that row's Resource (binding "."), so the
            // tapped item comes from the button's BindingContext.
            var btn = sender as Button;
            try
            {
                var client = new TALVITIAClient<string>("Resource");
                var resource = btn.BindingContext as Resource;
                // The action depends on the current state: a followed resource is unfollowed after
                // confirmation, any other is followed at once.
                if (resource.IsCollect)
                {
                    if (await DisplayAlert("是否取消关注？", "取消后该客户相关信息将被删除且不可恢复。", "确定", "取消"))
                    {
                        //调用取消关注接口
                        var list = new List<System.Guid>();
                        // UnCollect takes a list, so a single ResId is wrapped in one.
                        list.Add(resource.ResId);
                        btn.IsEnabled = false;
                        var result = await client.UnCollect(list);
                        btn.IsEnabled = true;
                        // A true result means the unfollow succeeded. Any other result leaves the
                        // model and button unchanged and shows an error prompt.
                        if (result)
                        {
                            // Update the model and restyle in place instead of reloading the list;
                            // the styles must match btnFollow_BindingContextChanged.
                            resource.IsCollect = false;
                            btn.Text = "+关注";
                            btn.TextColor = Color.FromHex("#DD492B");
                            btn.BorderColor = Color.FromHex("#DD492B");
                            btn.BackgroundColor = Color.White;
                            // Removing the entry keeps the count in step with resources followed
                            // from this page, so the five-item prompt reflects unfollows.
                            if (cusidDic.ContainsKey(resource.ResId))
                            {
                                cusidDic.Remove(resource.ResId);
                            }
                        }
                        else
                        {
                            await DisplayAlert("", "取消关注出错，请刷新重试", "知道了");
                        }
                    }
                }
                else
                {
                    //调用关注接口
                    var list = new List<System.Guid>();
                    list.Add(resource.ResId);
                    btn.IsEnabled = false;
                    // NewCollect returns a non-null collection on success; its first element is
                    // the id kept in cusidDic.
                    var result = await client.NewCollect(list);
                    btn.IsEnabled = true;
                    if (result != null)
                    {
                        // The model and button are updated in place with the same followed style
                        // that btnFollow_BindingContextChanged applies.
                        resource.IsCollect = true;
                        btn.Text = "已关注";
                        btn.TextColor = Color.Gray;
                        btn.BorderColor = Color.Gray;
                        btn.BackgroundColor = Color.White;
                        // Adding or overwriting means a repeat follow of the same ResId cannot hit
                        // a duplicate key, and the latest returned id is kept.
                        if (!cusidDic.ContainsKey(resource.ResId))
                        {
                            cusidDic.Add(resource.ResId, result.First());
                        }
                        else
                        {
                            cusidDic[resource.ResId] = result.First();
                        }
                        // The prompt fires only when the count is exactly 5. If the user cancels,
                        // the entries stay, so a sixth follow gives 6 and no prompt. Unfollowing
                        // back to 4 and following again gives 5 and prompts again.
                        if (cusidDic.Count == 5)
                        {
                            var isSend = await DisplayAlert("", $"已经关注了{cusidDic.Count}个潜在客户，是否给他们发广告？", "立即发送", "取消");
                            if (isSend)
                            {
                                // ToList copies the ids into a new list in the static
                                // Constants.CusIDList before navigating. Clearing cusidDic
                                // afterwards therefore does not empty the list the next page
                                // reads.
                                Constants.CusIDList = cusidDic.Values.ToList();
                                await Shell.Current.GoToAsync("CreateSendPlanPage?FuncId=MA030402");
                                cusidDic.Clear();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// Pull-to-refresh and the list are disabled before loading so no second load can start
        /// over this one. This page never re-enables them itself.
        /// </summary>
        private void refView_Refreshing(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // Setting the threshold to -1 stops RemainingItemsThresholdReached from firing while
            // the next page loads. This page does not restore it.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private async void btnFilter_Clicked(object sender, EventArgs e)
        {
            // The filter popup gets this same view model, so the filters it sets apply to the list
            // shown here.
            await PopupNavigation.Instance.PushAsync(new FilterPage(_viewModel));
        }
        private async void btnMyCollected_Clicked(object sender, EventArgs e)
        {
            // Opens the followed-items route with its FuncId query parameter.
            await Shell.Current.GoToAsync("CluePage?FuncId=MA0302");
        }

        private void iosSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //在IOS手动清空搜索框时，没有触发Searched事件，检测到文本变化后，如果为空，就执行查询
            _viewModel.Key = e.NewTextValue;
            // The search runs only when the box goes from some text to empty. Ordinary typing just
            // updates Key and waits for the search button.
            if (!string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length > 0 && string.IsNullOrEmpty(e.NewTextValue))
            {
                _viewModel.OnAppearing();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The tab bar is turned back on each time the page appears.
            Shell.SetTabBarIsVisible(this, true);
            // Recomputes the no-data state whenever the page appears again.
            NoDataShow();
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Same sequence as refView_Refreshing: lock both views, then let the view model load
            // with its current Key.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Rows are recycled, and the follow button's look is set in code rather than bound. This
        /// handler restyles the button each time a new Resource is bound to it.
        /// </summary>
        private void btnFollow_BindingContextChanged(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var data = btn.BindingContext as Resource;
            // A recycled cell's context can be cleared to null before the next lead arrives.
            if (data == null)
                return;
            // These two styles must match the ones btnFollow_Clicked sets after a follow or
            // unfollow.
            if (data.IsCollect)
            {
                btn.Text = "已关注";
                btn.TextColor = Color.Gray;
                btn.BorderColor = Color.Gray;
                btn.BackgroundColor = Color.White;
            }
            else
            {
                btn.Text = "+关注";
                btn.TextColor = Color.FromHex("#DD492B");
                btn.BorderColor = Color.FromHex("#DD492B");
                btn.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// Posted to the main thread. While the view model is not waiting, ShowNoData becomes true
        /// only for an empty Items list; for example, 0 items gives true and 3 items gives false.
        /// </summary>
        private async void NoDataShow()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!_viewModel.IsWaiting)
                {
                    _viewModel.ShowNoData = _viewModel.Items.Count == 0;
                    _viewModel.IsWaiting = false;
                }

            });
        }

        #region 搜索操作分类查询
        /// <summary>
        /// 搜索分类选择
        /// </summary>
        void PickerClicked(object sender, EventArgs e)
        {
        }
        #endregion

        #region 分类查询操作
        /// <summary>
        /// 点击分类项操作
        /// </summary>
        void GroupItemClicked(object sender, EventArgs e)
        {
        }

        void Lbl_BindingContextChanged(object sender, EventArgs e)
        {
        }

        void lbl_EnableChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region 转发操作
        /// <summary>
        /// 检查是否正在操作
        /// </summary>
        bool IsIdle(ContentView view)
        {
            // With no ResourceViewModel as BindingContext this counts as idle. Otherwise it is
            // idle only when the view model is neither busy nor waiting.
            var vm = BindingContext as ResourceViewModel;
            if (vm == null)
                return true;

            return (!vm.IsBusy && !vm.IsWaiting);
        }
        #endregion

        async void NewButtonClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The DataTemplate factory runs once per created row, so each row gets its own controls
        /// and handlers. The handlers are instance methods, so they reach this page's _viewModel
        /// and cusidDic.
        /// </summary>
        private DataTemplate CreateResourceTemplate()
        {
            // 添加DataTemplate
            return new DataTemplate(() =>
            {
                // The StyleId matches the name under which this grid is registered in the row's
                // name scope further down.
                var gridLayout = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 5,
                    StyleId = "gvComType"
                };
                // A fixed 36-unit icon column and a star column for the text. The four auto-height
                // rows hold the name, the tags and counts, the contacts, and the buttons.
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var imgCompany = new Image()
                {
                    Source = "company.png",
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest =32
                };
                Grid.SetColumn(imgCompany, 0);
                Grid.SetRow(imgCompany, 0);
                // The 32-wide icon spans rows 0 and 1, so it sits beside both the company name and
                // the tag line.
                Grid.SetRowSpan(imgCompany, 2);
                gridLayout.Children.Add(imgCompany);

                var lblCompanyName = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))  //小号字体
                };
                Grid.SetColumn(lblCompanyName, 1);
                Grid.SetRow(lblCompanyName, 0);
                lblCompanyName.SetBinding(Label.TextProperty, "CompanyName");
                gridLayout.Children.Add(lblCompanyName);

                //视图-标签
                var stackLayoutTags = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Row 1, text column: the tag labels followed by the staff-count labels.
                Grid.SetColumn(stackLayoutTags, 1);
                Grid.SetRow(stackLayoutTags, 1);
                var lblTag1 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag1.SetBinding(Label.TextProperty, "Tag1");
                // Each tag label is visible only while its IsHasTagN flag is true, so empty tags
                // take no space.
                lblTag1.SetBinding(Label.IsVisibleProperty, "IsHasTag1");
                stackLayoutTags.Children.Add(lblTag1);

                var lblTag2 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag2.SetBinding(Label.TextProperty, "Tag2");
                lblTag2.SetBinding(Label.IsVisibleProperty, "IsHasTag2");
                stackLayoutTags.Children.Add(lblTag2);

                var lblTag3 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag3.SetBinding(Label.TextProperty, "Tag3");
                lblTag3.SetBinding(Label.IsVisibleProperty, "IsHasTag3");
                stackLayoutTags.Children.Add(lblTag3);

                var lblTag4 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag4.SetBinding(Label.TextProperty, "Tag4");
                lblTag4.SetBinding(Label.IsVisibleProperty, "IsHasTag4");
                stackLayoutTags.Children.Add(lblTag4);

                var lblTag5 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag5.SetBinding(Label.TextProperty, "Tag5");
                lblTag5.SetBinding(Label.IsVisibleProperty, "IsHasTag5");
                stackLayoutTags.Children.Add(lblTag5);

                var lblTag6 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lblTag6.SetBinding(Label.TextProperty, "Tag6");
                lblTag6.SetBinding(Label.IsVisibleProperty, "IsHasTag6");
                stackLayoutTags.Children.Add(lblTag6);
                gridLayout.Children.Add(stackLayoutTags);

                //负责人
                var lblBossCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblBossCount.SetBinding(Label.IsVisibleProperty, "IsHasBoss");
                // The count is formatted into the label's text; for example, BossCount 3 shows as
                // 负责人3人.
                lblBossCount.SetBinding(Label.TextProperty, new Binding("BossCount", stringFormat: "负责人{0}人"));
                //采购
                var lblBuyerCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblBuyerCount.SetBinding(Label.IsVisibleProperty, "IsHasBuyer");
                lblBuyerCount.SetBinding(Label.TextProperty, new Binding("BuyerCount", stringFormat: "采购{0}人"));
                //销售
                var lblSalesCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblSalesCount.SetBinding(Label.IsVisibleProperty, "IsHasSales");
                lblSalesCount.SetBinding(Label.TextProperty, new Binding("SalesCount", stringFormat: "销售{0}人"));
                //其他
                var lblOtherCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblOtherCount.SetBinding(Label.IsVisibleProperty, "IsHasOther");
                lblOtherCount.SetBinding(Label.TextProperty, new Binding("OtherCount", stringFormat: "其他{0}人"));
                // The four count labels join the same horizontal stack after the six tags, so they
                // appear on the same line.
                stackLayoutTags.Children.Add(lblBossCount);
                stackLayoutTags.Children.Add(lblBuyerCount);
                stackLayoutTags.Children.Add(lblSalesCount);
                stackLayoutTags.Children.Add(lblOtherCount);

                #region 联系人
                var lblContacts = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13
                };
                lblContacts.SetBinding(Label.TextProperty, "ContactsDisplay");

                //把联系人的名字、职位和手机号都装到一个StackLayout中
                var stackLayoutContacts = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The contacts line spans both columns of row 2, starting under the icon.
                Grid.SetRow(stackLayoutContacts, 2);
                Grid.SetColumn(stackLayoutContacts, 0);
                Grid.SetColumnSpan(stackLayoutContacts, 2);
                //phone
                var lblMobile = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13
                };
                lblMobile.SetBinding(Label.TextProperty, "MobileDisplay");
                //province
                var lblProvince = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13,
                };
                lblProvince.SetBinding(Label.TextProperty, "Province");
                //city
                var lblCity = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13,
                };
                lblCity.SetBinding(Label.TextProperty, "City");
                stackLayoutContacts.Children.Add(lblContacts);
                stackLayoutContacts.Children.Add(lblMobile);
                stackLayoutContacts.Children.Add(lblProvince);
                stackLayoutContacts.Children.Add(lblCity);

                gridLayout.Children.Add(stackLayoutContacts);
                #endregion


                /* 操作按钮 */
                var stackLayoutButtons = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.Center,
                    Margin =new Thickness(0,5,0,0)
                };
                // The buttons sit in row 3 across both columns. The grid placements set on each
                // button are ignored because their parent is a StackLayout.
                Grid.SetRow(stackLayoutButtons, 3);
                Grid.SetColumn(stackLayoutButtons, 0);
                Grid.SetColumnSpan(stackLayoutButtons, 2);

                //关注
                var btnFollow = new Button()
                {
                    Text = "+关注",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                Grid.SetColumn(btnFollow, 0);
                Grid.SetRow(btnFollow, 3);
                Grid.SetColumnSpan(btnFollow, 2);
                // The handler is attached before the BindingContext binding, so the first context
                // change already restyles the new button.
                btnFollow.BindingContextChanged += btnFollow_BindingContextChanged;
                btnFollow.SetBinding(Button.BindingContextProperty, ".");
                btnFollow.IsEnabled = true;// 设置为可用状态
                btnFollow.BackgroundColor = Color.White;
                // Follow and unfollow run in btnFollow_Clicked on this page, not through a view
                // model command.
                btnFollow.Clicked += btnFollow_Clicked;
                stackLayoutButtons.Children.Add(btnFollow);

                //打电话
                var btnPhone = new Button()
                {
                    Text = "打电话",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                Grid.SetColumn(btnPhone, 0);
                Grid.SetRow(btnPhone, 3);
                Grid.SetColumnSpan(btnPhone, 2);
                btnPhone.SetBinding(Button.BindingContextProperty, ".");
                btnPhone.IsEnabled = true;// 设置为可用状态
                btnPhone.BackgroundColor = Color.White;
                // The command is found on the nearest ancestor whose BindingContext is a
                // ResourceViewModel. The parameter is the row's own item.
                btnPhone.SetBinding(Button.CommandProperty, new Binding("btnCall", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestorBindingContext,
                    ancestorType: typeof(ResourceViewModel))));
                // Visibility also comes from the view model's IsShowCall, so the call buttons on
                // all rows are shown or hidden together.
                btnPhone.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowCall", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestorBindingContext,
                    ancestorType: typeof(ResourceViewModel))));
                btnPhone.SetBinding(Button.CommandParameterProperty, new Binding(path: "."));
                stackLayoutButtons.Children.Add(btnPhone);

                /* 发短信 */
                var btnSms = new Button()
                {
                    Text = "发短信",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                Grid.SetColumn(btnSms, 0);
                Grid.SetRow(btnSms, 3);
                Grid.SetColumnSpan(btnSms, 2);
                btnSms.SetBinding(Button.BindingContextProperty, new Binding(path: "."));
                btnSms.IsEnabled = true;// 设置为可用状态
                btnSms.BackgroundColor = Color.White;
                btnSms.SetBinding(Button.CommandParameterProperty, new Binding(path: "."));
                // SMS uses the same ancestor lookup as the call button but has no visibility
                // binding, so it always shows.
                btnSms.SetBinding(Button.CommandProperty, new Binding("btnSendSms", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestorBindingContext,
                    ancestorType: typeof(ResourceViewModel))));
                stackLayoutButtons.Children.Add(btnSms);

                // 添加相应的视图元素到Grid中
                gridLayout.Children.Add(stackLayoutButtons);

                var tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // Tapping anywhere on the card runs the view model's ItemTapped with the row's
                // item as parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestorBindingContext,
                    ancestorType: typeof(ResourceViewModel)))); // 绑定ViewModel中的Command
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".")); // 绑定当前项数据

                // 创建一个Frame来包裹Grid
                var frame = new Frame
                {
                    Margin = new Thickness(6, 6, 6, 0),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 8,
                    Padding = new Thickness(16),
                    HasShadow = false,
                    GestureRecognizers =
                    {
                        tapGesture
                    }
                };
                frame.Content = gridLayout;

                // 创建一个独立的StackLayout来包装Grid和Frame
                var stack = new StackLayout();

                // The grid is registered as gvComType in a name scope owned by the row's root
                // stack, so a name lookup on that row finds the grid.
                var nameScope = new NameScope();
                NameScope.SetNameScope(stack, nameScope);
                ((INameScope)nameScope).RegisterName("gvComType", gridLayout);

                // 将Frame添加到StackLayout中
                stack.Children.Add(frame);

                // 为StackLayout设置背景颜色
                stack.BackgroundColor = Color.FromRgb(238, 238, 238);

                // 返回包装了Grid的StackLayout
                return stack;
            });
        }

        #region 列表模板
        /// <summary>
        /// A static template shared by every page instance. Its rows can reach the view model only
        /// through bindings, not through this page's handlers.
        /// </summary>
        public static DataTemplate ResourceItemTemplate { get; } = new DataTemplate(CreateResourceItem);

        /// <summary>
        /// Builds a plainer row: bold name, tags, raw counts, contacts, region and a strip of
        /// action views, all as stacked lines inside a Frame.
        /// </summary>
        private static View CreateResourceItem()
        {
            var root = new Frame { HasShadow = false, Padding = new Thickness(10) };
            var tapItem = new TapGestureRecognizer();
            // The tap runs the view model's ItemTapped, as the card's tap does; binding "." passes
            // the whole row item as the tap's command parameter.
            tapItem.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped", source: new RelativeBindingSource(
                mode: RelativeBindingSourceMode.FindAncestorBindingContext,
                ancestorType: typeof(ResourceViewModel))));
            // Binding "." makes the whole row item the tap command's parameter.
            tapItem.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            root.GestureRecognizers.Add(tapItem);

            var layout = new StackLayout { Spacing = 5 };

            //企业名称
            var lblCompany = new Label { FontAttributes = FontAttributes.Bold };
            lblCompany.SetBinding(Label.TextProperty, "CompanyName");
            layout.Children.Add(lblCompany);

            //标签
            var tags = new StackLayout { Orientation = StackOrientation.Horizontal };
            AddTag(tags, "IsHasTag1", "Tag1");
            AddTag(tags, "IsHasTag2", "Tag2");
            AddTag(tags, "IsHasTag3", "Tag3");
            AddTag(tags, "IsHasTag4", "Tag4");
            AddTag(tags, "IsHasTag5", "Tag5");
            AddTag(tags, "IsHasTag6", "Tag6");
            layout.Children.Add(tags);

            //人员数量
            var counts = new StackLayout { Orientation = StackOrientation.Horizontal };
            AddCount(counts, "IsHasBoss", "BossCount");
            AddCount(counts, "IsHasBuyer", "BuyerCount");
            AddCount(counts, "IsHasSales", "SalesCount");
            AddCount(counts, "IsHasOther", "OtherCount");
            layout.Children.Add(counts);

            //联系方式
            var contact = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lblContacts = new Label();
            lblContacts.SetBinding(Label.TextProperty, "ContactsDisplay");
            contact.Children.Add(lblContacts);
            var lblMobile = new Label();
            lblMobile.SetBinding(Label.TextProperty, "MobileDisplay");
            contact.Children.Add(lblMobile);
            layout.Children.Add(contact);

            //地区
            var region = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lblProvince = new Label();
            lblProvince.SetBinding(Label.TextProperty, "Province");
            region.Children.Add(lblProvince);
            var lblCity = new Label();
            lblCity.SetBinding(Label.TextProperty, "City");
            region.Children.Add(lblCity);
            layout.Children.Add(region);

            //操作
            var actions = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Appends five identical empty ContentViews to the action strip, one per call.
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            layout.Children.Add(actions);

            root.Content = layout;
            return root;
        }

        /// <summary>
        /// Adds one tag label whose visibility and text are both bound to the row item by the given
        /// paths. It applies none of the card template's styling.
        /// </summary>
        private static void AddTag(StackLayout parent, string visiblePath, string textPath)
        {
            var lblTag = new Label();
            lblTag.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            lblTag.SetBinding(Label.TextProperty, textPath);
            parent.Children.Add(lblTag);
        }

        /// <summary>
        /// Unlike the card template, no string format is used, so a BossCount of 3 shows as just 3.
        /// </summary>
        private static void AddCount(StackLayout parent, string visiblePath, string countPath)
        {
            var lblCount = new Label();
            lblCount.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            lblCount.SetBinding(Label.TextProperty, countPath);
            parent.Children.Add(lblCount);
        }

        /// <summary>
        /// Adds an empty ContentView with a tap recognizer whose command parameter is the row item.
        /// </summary>
        private static void AddAction(StackLayout parent)
        {
            var action = new ContentView();
            var tapAction = new TapGestureRecognizer();
            tapAction.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            action.GestureRecognizers.Add(tapAction);
            parent.Children.Add(action);
        }
        #endregion
    }
}
