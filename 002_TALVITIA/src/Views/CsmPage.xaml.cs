using TALVITIA.Models;
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    /// <summary>
    /// 所有客户
    /// </summary>
    public partial class CsmPage : ContentPage
    {
        CsmViewModel _viewModel;

        private ContentPage BrowseCsmPage;
        private RefreshView refView;
        private CollectionView ItemsListView;

        public CsmPage()
        {
            InitializeComponent();

            // The view model gets this page as well as being its BindingContext, so the toolbar
            // and list bindings resolve against it.
            BindingContext = _viewModel = new CsmViewModel(this);
        }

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
        }

        protected override void OnAppearing()
        {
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
            // Both views are disabled while loading so a pull or scroll cannot start an
            // overlapping load.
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
            // Setting the threshold to -1 turns off RemainingItemsThresholdReached, so scrolling
            // cannot start a second load while this one runs; the view model is expected to
            // restore it.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private sealed partial class ItemTemplateLoader
        {
            /// <summary>
            /// Holds the template, list, layout, refresh view and page handed over when the
            /// template is built.
            /// </summary>
            internal object[] parentValues;
            internal CsmPage root;
        }
    }
}
