/*
 * Code-behind for the page that adds or edits an SMS send plan, whose BindingContext is a
 * CreateSendPlanViewModel that the constructor creates and hands this page to. The constructor
 * loads the XAML, then gives ItemsListView an item template built in code by the nested
 * CustomerCardTemplate. Each card is a SwipeView that wraps a Frame around a Grid, which
 * FillCustomerCard fills with labels whose visibility and text are bound to Customer properties.
 * The card's swipe "移除" item and its double-tap gesture find their commands through ancestor
 * binding contexts. The page's own handlers forward appearance to the view model, open the
 * selected product's detail page and fill in a sample product description.
 */
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using INameScope = Xamarin.Forms.Internals.INameScope;
using NameScope = Xamarin.Forms.Internals.NameScope;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TALVITIA.Views
{
    /// <summary>
    /// 添加、编辑短信页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSendPlanPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read by the click handlers and OnAppearing, so none of
        /// them may run before construction finishes.
        /// </summary>
        CreateSendPlanViewModel _viewModel;

        /// <summary> 搜索到客户数据 </summary>
        private ObservableCollection<Customer> _customers;
        /// <summary> 下拉刷新标志 </summary>
        private bool _isRefreshing;
        /// <summary> 客户列表 </summary>
        private Command _loadMoreCustomerCommand;
        /// <summary> 是否滚到底 </summary>
        private bool _isBottom;
        /// <summary> 当前下标 </summary>
        private int _currentPage;

        #region Settings
        /// <summary>
        /// Shared key-value store from Plugin.Settings, read through CrossSettings.Current on every
        /// access.
        /// </summary>
        public static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }
        private static string _customerToken = null;
        private static string _productToken = null;

        /// <summary>
        /// The setter stores the value under the "products_token" key in AppSettings, and the
        /// getter returns the static field _productToken without reading that setting.
        /// </summary>
        public static string ProductToken
        {
            get { return _productToken; }
            set { AppSettings.AddOrUpdateValue("products_token", value); }
        }

        /// <summary>
        /// The setter stores the value under the "customers_token" key, and the getter returns the
        /// static field _customerToken.
        /// </summary>
        public static string CustomerToken
        {
            get { return _customerToken; }
            set { AppSettings.AddOrUpdateValue("customers_token", value); }
        }
        #endregion

        /// <summary>
        /// 添加短信页面
        /// </summary>
        public CreateSendPlanPage()
        {
            // Must run first, because ItemsListView is declared in the XAML and only exists once
            // the component has been initialized.
            InitializeComponent();
            // CustomerCardTemplate builds the recipient card, whose swipe "移除" calls the view
            // model's btnDelete.
            ItemsListView.ItemTemplate = new DataTemplate(new CustomerCardTemplate().LoadDataTemplate);
            // The view model becomes the BindingContext so that the XAML bindings and the card's
            // FindAncestorBindingContext lookup for CreateSendPlanViewModel can find it.
            BindingContext = _viewModel = new CreateSendPlanViewModel(this);
            // 仅IOS平台需要添加
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
            // On iOS the back button is replaced by a command that goes up one Shell route level
            // ("..") and shows the back.png icon.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        /// <summary>
        /// 查看产品信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            // The route query passes the selected product's ProductId and the fixed FuncId
            // MA030102, so SelectedProduct must be set before this button is tapped.
            await Shell.Current.GoToAsync($"{nameof(ProductDetailPage)}?ProductId={_viewModel.SelectedProduct.ProductId}&FuncId=MA030102");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called after base.OnAppearing, so the view model runs its own appearance logic each
            // time the page is shown.
            _viewModel.OnAppearing();
        }

        private void btnCreateDemo_Clicked(object sender, EventArgs e)
        {
            // Replaces the current ProductDesc with a sample invitation text that takes the
            // company name and mobile number from the current login info.
            _viewModel.ProductDesc = $"{Constants.CurrentLoginInfo.CompanyName}诚邀合作伙伴！核心优势：①畅销产品，利润丰厚；②区域保护政策保障权益；③运营培训+动销支持。立即致电：{Constants.CurrentLoginInfo.Mobile}（微信同号），抢占商机！";
        }

        /// <summary>
        /// As an async void method, this cannot be awaited by callers, who continue before the
        /// alert is dismissed.
        /// </summary>
        private async void displayAlert(string title,string content,string button)
        {
            await this.DisplayAlert(title, content, button);

        }

        /// <summary> 客户列表项模板 </summary>
        private static DataTemplate CreateCustomerItemTemplate()
        {
            // Each cell is built fresh from a vertical stack: the name, a row of six tag labels, a
            // row of four count labels, the contacts text, the mobile text, and a row holding
            // province and city.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                nameLabel.SetBinding(Label.TextProperty, nameof(Customer.CusName));

                var tagLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag1), nameof(Customer.Tag1)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag2), nameof(Customer.Tag2)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag3), nameof(Customer.Tag3)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag4), nameof(Customer.Tag4)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag5), nameof(Customer.Tag5)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag6), nameof(Customer.Tag6)));

                var countLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasBoss), nameof(Customer.BossCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasBuyer), nameof(Customer.BuyerCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasSales), nameof(Customer.SalesCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasOther), nameof(Customer.OtherCount)));

                var contactsLabel = new Label();
                contactsLabel.SetBinding(Label.TextProperty, nameof(Customer.ContactsDisplay));
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, nameof(Customer.MobileDisplay));

                var provinceLabel = new Label();
                provinceLabel.SetBinding(Label.TextProperty, nameof(Customer.Province));
                var cityLabel = new Label();
                cityLabel.SetBinding(Label.TextProperty, nameof(Customer.City));
                var addressLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                addressLayout.Children.Add(provinceLabel);
                addressLayout.Children.Add(cityLabel);

                var layout = new StackLayout { Padding = new Thickness(10, 5) };
                layout.Children.Add(nameLabel);
                layout.Children.Add(tagLayout);
                layout.Children.Add(countLayout);
                layout.Children.Add(contactsLabel);
                layout.Children.Add(mobileLabel);
                layout.Children.Add(addressLayout);

                return new ViewCell { View = layout };
            });
        }

        /// <summary> 按标志显示的标签 </summary>
        private static Label CreateFlagLabel(string visiblePath, string textPath)
        {
            // Visibility and text are bound separately, so a label stays hidden while its flag is
            // false even if its text property has a value.
            var label = new Label();
            label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            label.SetBinding(Label.TextProperty, textPath);
            return label;
        }

        internal sealed partial class CustomerCardTemplate
        {
            /// <summary>
            /// Returns object so it can be passed as the Func&lt;object&gt; that the DataTemplate
            /// constructor takes. It builds a SwipeView holding a StackLayout, which holds a Frame,
            /// which holds the Grid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView();
                var outerStack = new StackLayout();
                var frame = new Frame();
                var grid = new Grid();

                // The name scope is attached to the SwipeView and holds the grid under
                // "gvComType", so the name can be looked up inside each card. StyleId gets the
                // same name only when it has not been set yet.
                var nameScope = new NameScope();
                NameScope.SetNameScope(swipeView, nameScope);
                ((INameScope)nameScope).RegisterName("gvComType", grid);
                if (grid.StyleId == null)
                    grid.StyleId = "gvComType";

                // The light grey (238, 238, 238) is also used on the outer stack and on the tag
                // labels, so the margin around the white frame matches the swipe background.
                swipeView.BackgroundColor = Color.FromRgba(238, 238, 238, 255);

                var deleteItem = new SwipeItemView
                {
                    BackgroundColor = Color.Red,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = new Label
                    {
                        Text = "移除",
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }
                };
                // The command comes from the nearest ancestor whose BindingContext is a
                // CreateSendPlanViewModel, which is this page's view model. The "." parameter
                // passes the card's own bound item to btnDelete.
                deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnDelete",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CreateSendPlanViewModel))));
                deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");
                // As a right item, the red "移除" button appears when the card is swiped toward the
                // left.
                swipeView.RightItems = new SwipeItems { deleteItem };

                // The margin has no bottom value, so each card's top margin of 5 provides the gap
                // between cards.
                outerStack.Margin = new Thickness(5, 5, 5, 0);
                outerStack.BackgroundColor = Color.FromRgba(238, 238, 238, 255);

                frame.BackgroundColor = Color.White;
                frame.CornerRadius = 8f;
                frame.Padding = new Thickness(16);
                frame.HasShadow = false;

                // The tap needs a double tap. Its ItemTapped command resolves only through an
                // ancestor whose BindingContext is a ClueViewModel, and the tapped item is passed
                // as the parameter.
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ClueViewModel))));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                frame.GestureRecognizers.Add(tapGesture);

                // The grid is filled before it is placed in the frame, and the swipe view returned
                // here becomes the cell's content.
                FillCustomerCard(grid);

                frame.Content = grid;
                outerStack.Children.Add(frame);
                swipeView.Content = outerStack;
                return swipeView;
            }

            /// <summary>
            /// The customer card's grid: logo, name, tags and counts, contact, mobile, province and city.
            /// </summary>
            internal static void FillCustomerCard(Grid grid)
            {
                // The grid has a fixed 32-unit logo column and a star column that takes the
                // remaining width, over three rows sized to their content.
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.RowSpacing = 5d;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var companyImage = new Image
                {
                    Source = "company.png",
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 32
                };
                Grid.SetColumn(companyImage, 0);
                Grid.SetRow(companyImage, 0);
                // The logo spans rows 0 and 1, so the name (row 0) and the tags (row 1) sit beside
                // it in column 1.
                Grid.SetRowSpan(companyImage, 2);
                grid.Children.Add(companyImage);

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                nameLabel.SetBinding(Label.TextProperty, "CusName");
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var tagStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(tagStack, 1);
                Grid.SetRow(tagStack, 1);
                tagStack.Children.Add(CreateTagLabel("IsHasTag1", "Tag1"));
                tagStack.Children.Add(CreateTagLabel("IsHasTag2", "Tag2"));
                tagStack.Children.Add(CreateTagLabel("IsHasTag3", "Tag3"));
                tagStack.Children.Add(CreateTagLabel("IsHasTag4", "Tag4"));
                tagStack.Children.Add(CreateTagLabel("IsHasTag5", "Tag5"));
                tagStack.Children.Add(CreateTagLabel("IsHasTag6", "Tag6"));
                // The count labels use a format string. For example, a BossCount of 3 is shown as
                // "负责人3人", and the label is only visible when IsHasBoss is true.
                tagStack.Children.Add(CreateTagLabel("IsHasBoss", "BossCount", "负责人{0}人"));
                tagStack.Children.Add(CreateTagLabel("IsHasBuyer", "BuyerCount", "采购{0}人"));
                tagStack.Children.Add(CreateTagLabel("IsHasSales", "SalesCount", "销售{0}人"));
                tagStack.Children.Add(CreateTagLabel("IsHasOther", "OtherCount", "其他{0}人"));
                grid.Children.Add(tagStack);

                var infoStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(infoStack, 0);
                // The info row starts at column 0 and spans both columns, so it runs under the
                // logo across the full card width.
                Grid.SetColumnSpan(infoStack, 2);
                Grid.SetRow(infoStack, 2);
                infoStack.Children.Add(CreateInfoLabel("ContactsDisplay", LayoutOptions.Start));
                infoStack.Children.Add(CreateInfoLabel("MobileDisplay", LayoutOptions.Start));
                // EndAndExpand on Province takes up the spare width and pushes Province and City
                // to the right edge, while contacts and mobile stay on the left.
                infoStack.Children.Add(CreateInfoLabel("Province", LayoutOptions.EndAndExpand));
                infoStack.Children.Add(CreateInfoLabel("City", LayoutOptions.End));
                grid.Children.Add(infoStack);
            }

            /// <summary>
            /// With no stringFormat, the bound value is shown as it is. A format such as "采购{0}人"
            /// wraps the value in text.
            /// </summary>
            private static Label CreateTagLabel(string visiblePath, string textPath, string stringFormat = null)
            {
                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    BackgroundColor = Color.FromRgba(238, 238, 238, 255),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                label.SetBinding(Label.TextProperty, textPath, stringFormat: stringFormat);
                // A dynamic resource is used, so the text color follows changes to the
                // LabelTextColor resource after the label has been created.
                label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                return label;
            }

            /// <summary>
            /// Info labels use a fixed size of 13 and never wrap, so long values are cut off by the
            /// layout instead of adding lines.
            /// </summary>
            internal static Label CreateInfoLabel(string textPath, LayoutOptions horizontalOptions)
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = horizontalOptions,
                    FontSize = 13
                };
                label.SetBinding(Label.TextProperty, textPath);
                label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                return label;
            }
        }
    }
}
