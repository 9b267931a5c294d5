using TALVITIA.Models;
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    public partial class SendPlanAuditPage : TabbedPage
    {
        private RefreshView refView;
        private CollectionView ItemsListView;
        /// <summary>
        /// Fields ending in 1 belong to the reviewed tab; the others belong to the pending tab.
        /// </summary>
        private RefreshView refView1;
        private CollectionView ItemsListView1;

        public SendPlanAuditPage()
        {
            Shell.SetTabBarIsVisible(this, false);
            InitializeComponent();
        }

        /// <summary>
        /// Builds both tabs in code. Every binding resolves against the page's BindingContext.
        /// IsBusy and IsBusy1 are two-way, so a pull gesture writes true back to the view model.
        /// </summary>
        private void InitializeComponent()
        {
            Color pageBackground = Color.FromRgb(0xEE, 0xEE, 0xEE);

            Shell.SetTabBarIsVisible(this, false);
            SetBinding(TitleProperty, new Binding("Title"));

            // Pending tab
            var pendingPage = new ContentPage
            {
                Title = "待审",
                BackgroundColor = pageBackground,
                IconImageSource = "wait.png"
            };
            var pendingLayout = new StackLayout { BackgroundColor = pageBackground };

            var pendingNoData = new StackLayout();
            pendingNoData.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowNoData"));
            pendingNoData.Children.Add(new Image { Source = "nodata.png", Aspect = Aspect.AspectFit });
            pendingNoData.Children.Add(new Label
            {
                Text = "无查询结果",
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Center
            });
            pendingLayout.Children.Add(pendingNoData);

            refView = new RefreshView { StyleId = "refView", Padding = new Thickness(0, 5, 0, 5) };
            refView.Refreshing += refView_Refreshing;
            refView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));

            ItemsListView = new CollectionView { StyleId = "ItemsListView", SelectionMode = SelectionMode.None };
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items"));
            ItemsListView.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding("RemainingItemsThreshold"));
            ItemsListView.RemainingItemsThresholdReached += ItemsListView_RemainingItemsThresholdReached;

            var pendingTemplate = new DataTemplate();
            var pendingLoader = new PendingItemTemplate();
            pendingLoader.parentValues = new object[] { pendingTemplate, ItemsListView, refView, pendingLayout, pendingPage, this };
            pendingLoader.root = this;
            ((IDataTemplate)pendingTemplate).LoadTemplate = pendingLoader.LoadDataTemplate;
            ItemsListView.ItemTemplate = pendingTemplate;

            refView.Content = ItemsListView;
            pendingLayout.Children.Add(refView);
            pendingPage.Content = pendingLayout;
            Children.Add(pendingPage);

            // Audited tab
            var auditedPage = new ContentPage
            {
                Title = "已审",
                BackgroundColor = pageBackground,
                IconImageSource = "done.png"
            };
            var auditedLayout = new StackLayout { BackgroundColor = pageBackground };

            var auditedNoData = new StackLayout();
            auditedNoData.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowNoData1"));
            auditedNoData.Children.Add(new Image { Source = "nodata.png", Aspect = Aspect.AspectFit });
            auditedNoData.Children.Add(new Label
            {
                Text = "无查询结果",
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Center
            });
            auditedLayout.Children.Add(auditedNoData);

            refView1 = new RefreshView { StyleId = "refView1", Padding = new Thickness(0, 5, 0, 5) };
            refView1.Refreshing += refView1_Refreshing;
            refView1.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy1", BindingMode.TwoWay));

            ItemsListView1 = new CollectionView { StyleId = "ItemsListView1", SelectionMode = SelectionMode.None };
            ItemsListView1.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items1"));
            ItemsListView1.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding("RemainingItemsThreshold1"));
            ItemsListView1.RemainingItemsThresholdReached += ItemsListView1_RemainingItemsThresholdReached;

            var auditedTemplate = new DataTemplate();
            var auditedLoader = new AuditedItemTemplate();
            auditedLoader.parentValues = new object[] { auditedTemplate, ItemsListView1, refView1, auditedLayout, auditedPage, this };
            auditedLoader.root = this;
            ((IDataTemplate)auditedTemplate).LoadTemplate = auditedLoader.LoadDataTemplate;
            ItemsListView1.ItemTemplate = auditedTemplate;

            refView1.Content = ItemsListView1;
            auditedLayout.Children.Add(refView1);
            auditedPage.Content = auditedLayout;
            Children.Add(auditedPage);
        }

        private void refView_Refreshing(object sender, EventArgs e)
        {
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
        }

        private void refView1_Refreshing(object sender, EventArgs e)
        {
          
        }

        private void ItemsListView1_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
        }
    }
}
