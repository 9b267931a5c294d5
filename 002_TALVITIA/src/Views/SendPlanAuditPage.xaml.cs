/*
 * Builds a two-tab screen for auditing send plans in code: a pending tab and an audited tab. Each
 * tab has a no-data placeholder, a pull-to-refresh view and a list that loads more items as the
 * user scrolls. Every binding points at the SendPlanAuditViewModel set as BindingContext, and the
 * audited tab uses the same property names with a 1 suffix. Refresh and scroll-threshold events
 * disable that tab's controls and pass loading to the view model. Pending cards come from
 * PendingItemTemplate and audited cards from CreateSendPlanTemplate, and both produce the same
 * four-row card.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using TALVITIA.Models;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanAuditPage : TabbedPage
    {
        /// <summary>
        /// The view model is both the BindingContext for every binding on the page and the target
        /// of all load calls from the event handlers.
        /// </summary>
        private SendPlanAuditViewModel _viewModel;
        private TALVITIAClient<SendPlan> _client = null;
        /// <summary>
        /// This field and the three below are built in InitializeComponent rather than XAML, so
        /// they stay null until it runs; names without a suffix belong to the pending tab and names
        /// ending in 1 to the audited tab.
        /// </summary>
        private RefreshView refView;
        private CollectionView ItemsListView;
        private RefreshView refView1;
        private CollectionView ItemsListView1;

        public SendPlanAuditPage()
        {
            // Runs before the view model is created, so the controls, handlers and name scope
            // already exist when the view model receives this page.
            InitializeComponent();

            //  連線服務
            _client = new TALVITIAClient<SendPlan>("SendPlan");

            //切換DataContext
            BindingContext = _viewModel = new SendPlanAuditViewModel(this);

            //處理IOS的返回圖檔可能不見的問題,直接利用iOS的返回系統處理
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Only iOS gets a replacement back button; its command navigates to "..", which in
                // Shell routing pops one level, and other platforms keep Shell's default
                // behaviour.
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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called after the base so the page's own appearing work finishes before the view
            // model starts its work.
            _viewModel.OnAppearing();
        }

        private void refView_Refreshing(object sender, EventArgs e)
        {
            // Disabling both controls keeps a second refresh or a threshold load from starting
            // while this one runs; nothing in this page turns them back on.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // A threshold of -1 switches off RemainingItemsThresholdReached, so scrolling during
            // the load cannot fire it again; further pages arrive only after the bound value is
            // set back to zero or more.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private void refView1_Refreshing(object sender, EventArgs e)
        {
            // Same guard as the pending tab, applied to the audited tab's own controls.
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand1();
        }

        private void ItemsListView1_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            // Turns off the audited list's threshold event for the duration of LoadData1, as in
            // the pending handler.
            _viewModel.RemainingItemsThreshold1 = -1;
            _viewModel.LoadData1();
        }

        /// <summary>
        /// Builds the tree by hand. It hides Shell's tab bar but keeps the TabbedPage tabs, and
        /// binds the page title to the view model. IsRefreshing is bound TwoWay to IsBusy or
        /// IsBusy1, so a pull gesture and the view model's busy flag stay in step. The pending
        /// loader receives its ancestors nearest first (template, list, refresh view, layout, tab
        /// page, this page), so FindResource searches the closest resources first.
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

            // FindByName (SendPlanAuditViewModel.LoadData, LoadData1) needs the names in a scope.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("refView", refView);
            nameScope.RegisterName("ItemsListView", ItemsListView);
            nameScope.RegisterName("refView1", refView1);
            nameScope.RegisterName("ItemsListView1", ItemsListView1);
        }

        /// <summary>
        /// Returns a template whose factory builds a new card on each call, so views are never
        /// shared between items; AuditedItemTemplate calls this once per audited item.
        /// </summary>
        private DataTemplate CreateSendPlanTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // FindAncestorBindingContext walks up the visual tree to the first BindingContext
                // of type SendPlanAuditViewModel, which is this page's view model, because the
                // card's own context is the item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanAuditViewModel))));
                // The "." path passes the tapped item itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var grid = new Grid
                {
                    StyleId = "gvComType",
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 2, 0, 0),
                    BackgroundColor = Color.White
                };
                // Four columns at 0.25 star share the width equally; on a 400-unit card, the
                // 10-unit padding on each side leaves 380, so each column gets 95.
                for (int i = 0; i < 4; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                }
                for (int i = 0; i < 4; i++)
                {
                    // Auto rows size to their content, so an empty message row takes no space.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var icon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // The icon's image source comes from the item's Define3 value.
                icon.SetBinding(Image.SourceProperty, "Define3");

                var title = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 13
                };
                Grid.SetRow(title, 1);
                title.SetBinding(Label.TextProperty, "Define2");
                title.SetBinding(Label.TextColorProperty, "Define5");

                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                header.Children.Add(icon);
                header.Children.Add(title);
                // The arguments are left, right, top, bottom, so columns 0 to 4 and rows 0 to 1
                // place the header across all four columns of row 0.
                grid.Children.Add(header, 0, 4, 0, 1);

                var date = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = FindColor("LabelTextColor"),
                    FontSize = 13
                };
                Grid.SetRow(date, 1);
                Grid.SetColumnSpan(date, 2);
                // The "d" format gives the short date pattern of the current culture.
                date.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "日期：{0:d}"));

                var user = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontSize = 13
                };
                user.SetBinding(Label.TextProperty, new Binding("Define1", stringFormat: "用户：{0}"));

                var status = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.Black,
                    FontSize = 13
                };
                status.SetBinding(Label.TextProperty, "Define4");

                var infoRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                infoRow.Children.Add(date);
                infoRow.Children.Add(user);
                infoRow.Children.Add(status);
                // The info line fills row 1 across all columns.
                grid.Children.Add(infoRow, 0, 4, 1, 2);

                var countRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Each caption label is followed by the count it names; the counts bind to the
                // item's properties.
                countRow.Children.Add(CreateCaptionLabel("共", LayoutOptions.Start));
                countRow.Children.Add(CreateCountLabel("PlanCount", Color.Black, LayoutOptions.Start));
                countRow.Children.Add(CreateCaptionLabel("待发", LayoutOptions.Start));
                countRow.Children.Add(CreateCountLabel("WaitCount", Color.Black, LayoutOptions.Start));
                countRow.Children.Add(CreateCaptionLabel("已发", LayoutOptions.Start));
                countRow.Children.Add(CreateCountLabel("SendCount", Color.Black, LayoutOptions.Start));
                countRow.Children.Add(CreateCaptionLabel("送达", LayoutOptions.Start));
                countRow.Children.Add(CreateCountLabel("ArriveCount", Color.Green, LayoutOptions.Start));
                countRow.Children.Add(CreateCaptionLabel("失败", LayoutOptions.Start));
                countRow.Children.Add(CreateCountLabel("FailCount", Color.Orange, LayoutOptions.Start));
                // EndAndExpand on this caption absorbs the free space, splitting the row into a
                // left group (total to failed) and a right group (clicked and authorised).
                countRow.Children.Add(CreateCaptionLabel("点击", LayoutOptions.EndAndExpand));
                countRow.Children.Add(CreateCountLabel("ClickedCount", Color.Green, LayoutOptions.End));
                countRow.Children.Add(CreateCaptionLabel("授权", LayoutOptions.End));
                countRow.Children.Add(CreateCountLabel("AgreeCount", Color.Green, LayoutOptions.End));
                // The counts fill row 2, and the message below takes row 3.
                grid.Children.Add(countRow, 0, 4, 2, 3);

                var message = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15
                };
                message.SetBinding(Label.TextProperty, "MessageText");
                grid.Children.Add(message, 0, 4, 3, 4);

                var root = new StackLayout();
                // The gesture is on the outer layout, so a tap anywhere on the card, padding
                // included, runs ItemTapped.
                root.GestureRecognizers.Add(tapGesture);
                root.Children.Add(grid);
                return root;
            });
        }

        /// <summary>
        /// Looks up the colour through FindColor on every call, so each caption picks up whatever
        /// colour the page or application resources define at that moment.
        /// </summary>
        private Label CreateCaptionLabel(string text, LayoutOptions horizontalOptions)
        {
            return new Label
            {
                Text = text,
                TextColor = FindColor("LabelTextColor"),
                FontSize = 11,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Static because it needs no page resources; the text binding path is resolved against the
        /// card's item.
        /// </summary>
        private static Label CreateCountLabel(string path, Color textColor, LayoutOptions horizontalOptions)
        {
            var label = new Label
            {
                TextColor = textColor,
                FontSize = 13,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Page resources win over application resources. If the key is missing from both, the
        /// application dictionary's indexer throws rather than returning a default colour. The
        /// value must be a Color or the cast fails.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources.TryGetValue(key, out object value))
            {
                return (Color)value;
            }
            return (Color)Application.Current.Resources[key];
        }

		private sealed partial class PendingItemTemplate
		{
			/// <summary>
			/// Holds the pending tab's ancestors from nearest to farthest, which is the search
			/// order FindResource uses.
			/// </summary>
			internal object[] parentValues;
			internal SendPlanAuditPage root;

			/// <summary>
			/// Called by the pending DataTemplate once per card. It builds a new tree and gives the
			/// root its own name scope, so the name gvComType resolves to this card's grid within
			/// the scope.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var root = new StackLayout();
				var grid = new Grid();
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(root, nameScope);
				nameScope.RegisterName("gvComType", grid);
				if (grid.StyleId == null)
					grid.StyleId = "gvComType";

				var tap = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1
				};
				// Same ancestor lookup as CreateSendPlanTemplate, so a tap on a pending card runs
				// the view model's ItemTapped with the item as parameter.
				tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanAuditViewModel))));
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				root.GestureRecognizers.Add(tap);

				grid.Padding = new Thickness(10d);
				grid.Margin = new Thickness(0d, 2d, 0d, 0d);
				grid.BackgroundColor = Color.White;
				// Four equal star columns and four auto rows, the same layout
				// CreateSendPlanTemplate produces.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var headerRow = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetColumn(headerRow, 0);
				Grid.SetRow(headerRow, 0);
				// Spanning four columns stretches the header across the full card width in row 0.
				Grid.SetColumnSpan(headerRow, 4);

				var icon = new Image
				{
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = 20d,
					WidthRequest = 20d
				};
				icon.SetBinding(Image.SourceProperty, new Binding("Define3"));
				headerRow.Children.Add(icon);

				var titleLabel = new Label();
				Grid.SetColumn(titleLabel, 0);
				Grid.SetRow(titleLabel, 1);
				titleLabel.SetBinding(Label.TextProperty, new Binding("Define2"));
				titleLabel.LineBreakMode = LineBreakMode.NoWrap;
				titleLabel.SetBinding(Label.TextColorProperty, new Binding("Define5"));
				titleLabel.VerticalOptions = LayoutOptions.Center;
				titleLabel.HorizontalOptions = LayoutOptions.Start;
				titleLabel.FontSize = 13;
				headerRow.Children.Add(titleLabel);
				grid.Children.Add(headerRow);

				var infoRow = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetColumn(infoRow, 0);
				Grid.SetRow(infoRow, 1);
				Grid.SetColumnSpan(infoRow, 4);

				var dateLabel = new Label();
				Grid.SetColumn(dateLabel, 0);
				Grid.SetRow(dateLabel, 1);
				Grid.SetColumnSpan(dateLabel, 2);
				dateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "日期：{0:d}"));
				dateLabel.LineBreakMode = LineBreakMode.NoWrap;
				dateLabel.HorizontalOptions = LayoutOptions.Start;
				// The colour comes from the nearest ancestor resources, not only from the page, so
				// a list-level entry would override the application one.
				dateLabel.TextColor = (Color)FindResource("LabelTextColor");
				dateLabel.FontSize = 13;
				infoRow.Children.Add(dateLabel);

				var userLabel = new Label();
				userLabel.SetBinding(Label.TextProperty, new Binding("Define1", stringFormat: "用户：{0}"));
				userLabel.LineBreakMode = LineBreakMode.NoWrap;
				userLabel.TextColor = Color.Black;
				userLabel.VerticalOptions = LayoutOptions.Center;
				// EndAndExpand pushes the user and note labels to the right end of the info row.
				userLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
				userLabel.FontSize = 13;
				infoRow.Children.Add(userLabel);

				var noteLabel = new Label();
				noteLabel.SetBinding(Label.TextProperty, new Binding("Define4"));
				noteLabel.VerticalOptions = LayoutOptions.Center;
				noteLabel.HorizontalOptions = LayoutOptions.End;
				noteLabel.LineBreakMode = LineBreakMode.NoWrap;
				noteLabel.TextColor = Color.Black;
				noteLabel.FontSize = 13;
				infoRow.Children.Add(noteLabel);
				grid.Children.Add(infoRow);

				var countRow = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(countRow, 0);
				Grid.SetRow(countRow, 2);
				Grid.SetColumnSpan(countRow, 4);

				countRow.Children.Add(CreateCaption("共", LayoutOptions.Start));
				countRow.Children.Add(CreateCount("PlanCount", Color.Black, LayoutOptions.Start));
				countRow.Children.Add(CreateCaption("待发", LayoutOptions.Start));
				countRow.Children.Add(CreateCount("WaitCount", Color.Black, LayoutOptions.Start));
				countRow.Children.Add(CreateCaption("已发", LayoutOptions.Start));
				countRow.Children.Add(CreateCount("SendCount", Color.Black, LayoutOptions.Start));
				countRow.Children.Add(CreateCaption("送达", LayoutOptions.Start));
				countRow.Children.Add(CreateCount("ArriveCount", Color.Green, LayoutOptions.Start));
				countRow.Children.Add(CreateCaption("失败", LayoutOptions.Start));
				countRow.Children.Add(CreateCount("FailCount", Color.Orange, LayoutOptions.Start));
				// This caption soaks up the free space, giving the same left and right grouping of
				// counts as the audited card.
				countRow.Children.Add(CreateCaption("点击", LayoutOptions.EndAndExpand));
				countRow.Children.Add(CreateCount("ClickedCount", Color.Green, LayoutOptions.End));
				countRow.Children.Add(CreateCaption("授权", LayoutOptions.End));
				countRow.Children.Add(CreateCount("AgreeCount", Color.Green, LayoutOptions.End));
				grid.Children.Add(countRow);

				var messageLabel = new Label();
				Grid.SetColumn(messageLabel, 0);
				Grid.SetRow(messageLabel, 3);
				Grid.SetColumnSpan(messageLabel, 4);
				messageLabel.SetBinding(Label.TextProperty, new Binding("MessageText"));
				messageLabel.TextColor = Color.Black;
				messageLabel.FontSize = 15;
				grid.Children.Add(messageLabel);

				root.Children.Add(grid);
				return root;
			}

			/// <summary>
			/// An instance method because it reads resources through this loader's ancestors.
			/// </summary>
			private Label CreateCaption(string text, LayoutOptions horizontalOptions)
			{
				var label = new Label { Text = text };
				label.TextColor = (Color)FindResource("LabelTextColor");
				label.FontSize = 11;
				label.HorizontalOptions = horizontalOptions;
				label.VerticalOptions = LayoutOptions.Center;
				return label;
			}

			/// <summary>
			/// Only binds and styles, so it needs no instance state.
			/// </summary>
			private static Label CreateCount(string path, Color textColor, LayoutOptions horizontalOptions)
			{
				var label = new Label();
				label.SetBinding(Label.TextProperty, new Binding(path));
				label.TextColor = textColor;
				label.FontSize = 13;
				label.HorizontalOptions = horizontalOptions;
				label.VerticalOptions = LayoutOptions.Center;
				return label;
			}

			/// <summary>
			/// Checks each ancestor's resources in order and returns the first match; the
			/// DataTemplate entry is neither a VisualElement nor an Application, so it is skipped.
			/// If LabelTextColor is defined only in App resources, all five element checks miss and
			/// the application lookup returns it.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (object parent in parentValues)
				{
					ResourceDictionary resources = (parent as VisualElement)?.Resources ?? (parent as Application)?.Resources;
					if (resources != null && resources.TryGetValue(key, out object value))
						return value;
				}
				// The null-conditional keeps a missing current application from throwing here, so
				// control reaches the explicit exception below instead.
				ResourceDictionary appResources = Application.Current?.Resources;
				if (appResources != null && appResources.TryGetValue(key, out object appValue))
					return appValue;
				// Ends the search with a KeyNotFoundException that names the missing key.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}

        /// <summary>
        /// Loads audited cards by delegating to the page's shared card builder.
        /// </summary>
        private sealed class AuditedItemTemplate
        {
            internal object[] parentValues;
            internal SendPlanAuditPage root;

            internal object LoadDataTemplate()
            {
                // A new template is made on every call and CreateContent runs its factory once, so
                // each audited item gets its own card.
                return root.CreateSendPlanTemplate().CreateContent();
            }
        }
    }
}
