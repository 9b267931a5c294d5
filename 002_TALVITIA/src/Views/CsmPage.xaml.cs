/*
 * Builds a customer-management list page in code and gives control to CsmViewModel, which is
 * created with the page itself and becomes its binding context. The refresh view, list, toolbar
 * item and empty-state panel bind to view-model properties such as Items, IsBusy, ShowNoData and
 * RemainingItemsThreshold. Pull-to-refresh and reaching the end of the list both disable the views
 * and then call the view model to load data. Each row comes from ItemTemplateLoader as a swipeable
 * card whose tap and swipe actions bind to commands on that same view model.
 */
using TALVITIA.Models;
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    /// <summary>
    /// 所有客户
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmPage : ContentPage
    {
        CsmViewModel _viewModel;

        private ContentPage BrowseCsmPage;
        private RefreshView refView;
        private CollectionView ItemsListView;

        public CsmPage()
        {
            InitializeComponent();

            // InitializeComponent runs first, so the views and their name registrations already
            // exist when the view model is created with this page.
            BindingContext = _viewModel = new CsmViewModel(this);
        }

        /// <summary>
        /// No XAML backs this page; this hand-written method builds the whole visual tree, its
        /// bindings and its event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            BrowseCsmPage = this;
            Title = "管理客户";
            BackgroundColor = Color.White;
            Shell.SetTabBarIsVisible(this, true);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var addClueItem = new ToolbarItem { Text = "添加客户" };
            addClueItem.SetBinding(MenuItem.CommandProperty, "AddClueCommand");
            ToolbarItems.Add(addClueItem);

            refView = new RefreshView();
            refView.Refreshing += refView_Refreshing;
            refView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(238, 238, 238)
            };

            var noDataLayout = new StackLayout();
            noDataLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowNoData");
            noDataLayout.Children.Add(new Image
            {
                Source = ImageSource.FromFile("nodata.png"),
                Aspect = Aspect.AspectFit
            });
            noDataLayout.Children.Add(new Label
            {
                Text = "无查询结果",
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Center
            });
            contentLayout.Children.Add(noDataLayout);

            ItemsListView = new CollectionView();
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, "Items");
            ItemsListView.SetBinding(ItemsView.RemainingItemsThresholdProperty, "RemainingItemsThreshold");
            ItemsListView.RemainingItemsThresholdReached += ItemsListView_RemainingItemsThresholdReached;
            ItemsListView.SelectionMode = SelectionMode.None;

            var templateLoader = new ItemTemplateLoader();
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, ItemsListView, contentLayout, refView, this };
            templateLoader.root = this;
            ItemsListView.ItemTemplate = itemTemplate;
            contentLayout.Children.Add(ItemsListView);

            refView.Content = contentLayout;
            Content = refView;

            // CsmViewModel.LoadData looks both views up by name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            ((INameScope)nameScope).RegisterName("refView", refView);
            ((INameScope)nameScope).RegisterName("ItemsListView", ItemsListView);
        }

        protected override void OnAppearing()
        {
            // This runs each time the page becomes visible, so coming back to the page triggers
            // the view model again.
            base.OnAppearing();
            //重新加载数据
            _viewModel.OnAppearing();
        }

        /// <summary>
        /// 下拉刷新触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refView_Refreshing(object sender, EventArgs e)
        {
            // Both views are disabled before loading starts so another pull or tap cannot begin
            // while the request runs; nothing in this file turns them back on.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;

            _viewModel.ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// 上拉加载更多
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // -1 is the CollectionView value that switches the threshold event off; it reaches the
            // list through the RemainingItemsThreshold binding, so further scrolling does not
            // start another page load meanwhile.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private sealed partial class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal CsmPage root;

            /// <summary>
            /// 客户列表项：右滑发短信、删除，点击进入客户详情
            /// </summary>
            internal object LoadDataTemplate()
            {
                var swipeItems = new SwipeItems
                {
                    CreateSwipeItem("btnSendSms", Color.LightGreen, "发短信", Color.Black),
                    CreateSwipeItem("btnDelete", Color.Red, "删除", Color.White)
                };

                // The shared customer-card builder fills this grid, and then one Auto-sized row is
                // appended for the send state.
                var grid = new Grid { StyleId = "gvComType" };
                CreateSendPlanPage.CustomerCardTemplate.FillCustomerCard(grid);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                //发送状态
                var sendStateLabel = CreateSendPlanPage.CustomerCardTemplate.CreateInfoLabel("SendState", LayoutOptions.Start);
                Grid.SetColumn(sendStateLabel, 0);
                Grid.SetColumnSpan(sendStateLabel, 2);
                // The send-state label sits in row 3 and spans columns 0 and 1 of the card.
                Grid.SetRow(sendStateLabel, 3);
                grid.Children.Add(sendStateLabel);

                var frame = new Frame
                {
                    Margin = new Thickness(5, 5, 5, 0),
                    BackgroundColor = Color.White,
                    CornerRadius = 8,
                    Padding = new Thickness(16),
                    HasShadow = false,
                    Content = grid
                };

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Inside a row the binding context is the list item, so the command is looked up
                // on the nearest ancestor CsmViewModel, and "." passes the item itself as the
                // parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, CreateViewModelBinding("ItemTapped"));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var content = new StackLayout { BackgroundColor = Color.FromRgb(238, 238, 238) };
                content.GestureRecognizers.Add(tapGesture);
                content.Children.Add(frame);

                return new SwipeView
                {
                    BackgroundColor = Color.FromRgb(238, 238, 238),
                    RightItems = swipeItems,
                    Content = content
                };
            }

            private static Binding CreateViewModelBinding(string path)
            {
                // FindAncestorBindingContext walks up the visual tree to the first binding context
                // of type CsmViewModel.
                return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmViewModel)));
            }

            private static SwipeItemView CreateSwipeItem(string commandPath, Color backgroundColor, string text, Color textColor)
            {
                var item = new SwipeItemView
                {
                    BackgroundColor = backgroundColor,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = new Label
                    {
                        Text = text,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        TextColor = textColor,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }
                };
                // Each swipe button binds to the view-model command named by commandPath and
                // passes the row's item.
                item.SetBinding(SwipeItemView.CommandProperty, CreateViewModelBinding(commandPath));
                item.SetBinding(SwipeItemView.CommandParameterProperty, ".");
                return item;
            }
        }
    }
}
