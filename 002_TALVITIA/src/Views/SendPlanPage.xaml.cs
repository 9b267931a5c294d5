/*
 * Builds the send-plan list page entirely in code. A pull-to-refresh view wraps a no-data
 * placeholder and an incrementally loaded list whose rows are swipeable cards. The page's
 * BindingContext is a SendPlanViewModel that receives the page itself and supplies the title, busy
 * flag, items, load threshold and the row commands. The refresh and load-more events disable both
 * views, then hand loading to the view model. Each row binds its tap and swipe commands to that
 * ancestor view model and passes the row's item as the parameter.
 */
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using INameScope = Xamarin.Forms.Internals.INameScope;
using NameScope = Xamarin.Forms.Internals.NameScope;

namespace TALVITIA.Views
{
	/// <summary>
	/// 发行计划界面
	/// </summary>
	public partial class SendPlanPage : ContentPage
	{
		SendPlanViewModel _viewModel;
		TALVITIAClient<SendPlan> _client;

		RefreshView refView;
		CollectionView ItemsListView;

		public SendPlanPage()
		{
			InitializeComponent();

			_client = new TALVITIAClient<SendPlan>("SendPlan");
			// One view model instance serves as the bindings' source and as the target of the
			// event handlers below, so the two share its state.
			BindingContext = _viewModel = new SendPlanViewModel(this);

			// Only on iOS, the Shell back button is replaced by an icon whose command navigates
			// one level up with "..".
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
				{
					Command = new Command(async () => await Shell.Current.GoToAsync("..")),
					IconOverride = "back.png"
				});
			}
		}

		/// <summary>
		/// Builds the visual tree without XAML. IsRefreshing is bound two-way to IsBusy, so a pull
		/// gesture sets IsBusy, and the view model clearing IsBusy stops the spinner. Names are
		/// registered last, after both views exist.
		/// </summary>
		private void InitializeComponent()
		{
			SetBinding(TitleProperty, new Binding("Title"));
			BackgroundColor = Color.White;
			Shell.SetTabBarIsVisible(this, false);

			refView = new RefreshView
			{
				Padding = new Thickness(0, 5, 0, 5)
			};
			refView.Refreshing += refView_Refreshing;
			refView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));

			var layout = new StackLayout();

			var noDataLayout = new StackLayout();
			noDataLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowNoData"));
			noDataLayout.Children.Add(new Image
			{
				Source = "nodata.png",
				Aspect = Aspect.AspectFit
			});
			noDataLayout.Children.Add(new Label
			{
				Text = "无查询结果",
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.Center
			});
			layout.Children.Add(noDataLayout);

			ItemsListView = new CollectionView
			{
				SelectionMode = SelectionMode.None
			};
			ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items"));
			ItemsListView.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding("RemainingItemsThreshold"));
			ItemsListView.RemainingItemsThresholdReached += ItemsListView_RemainingItemsThresholdReached;

			var templateLoader = new ItemTemplateLoader();
			var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
			templateLoader.parentValues = new object[] { itemTemplate, ItemsListView, layout, refView, this };
			templateLoader.root = this;
			ItemsListView.ItemTemplate = itemTemplate;
			layout.Children.Add(ItemsListView);

			refView.Content = layout;
			Content = refView;

			// SendPlanViewModel.LoadData looks both views up by name.
			var ns = new NameScope();
			NameScope.SetNameScope(this, ns);
			((INameScope)ns).RegisterName("refView", refView);
			((INameScope)ns).RegisterName("ItemsListView", ItemsListView);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs after the base handler, so the view model acts once the page has started
			// appearing.
			_viewModel.OnAppearing();
		}

		private void refView_Refreshing(object sender, System.EventArgs e)
		{
			// Disabling both views first keeps the user from starting another refresh or scroll
			// load while this one is pending.
			refView.IsEnabled = false;
			ItemsListView.IsEnabled = false;
			_viewModel.ExecuteLoadItemsCommand();
		}

		private void ItemsListView_RemainingItemsThresholdReached(object sender, System.EventArgs e)
		{
			refView.IsEnabled = false;
			ItemsListView.IsEnabled = false;


			// In Xamarin.Forms a threshold of -1 turns the RemainingItemsThresholdReached event
			// off, so it cannot fire again while this page of data loads. The view model must set
			// a non-negative value for loading on scroll to resume.
			_viewModel.RemainingItemsThreshold = -1;
			_viewModel.LoadData();

		}

		/// <summary>
		/// 发行计划列表项模板
		/// </summary>
		private sealed partial class ItemTemplateLoader
		{
			/// <summary>
			/// Holds, in order, the template, the list, the layout, the refresh view and the page.
			/// </summary>
			internal object[] parentValues;
			internal SendPlanPage root;

			/// <summary>
			/// The DataTemplate calls this for each row it realizes. It returns a SwipeView whose
			/// content is a tappable three-row card and whose right swipe reveals the action
			/// buttons.
			/// </summary>
			internal object LoadDataTemplate()
			{
				//右滑操作：暂停、继续、作废、删除
				var swipeItems = new SwipeItems
				{
					CreateSwipeItem("btnStop", "IsDefine1", Color.LightYellow, "暂停", Color.Black),
					CreateSwipeItem("btnContinue", "IsDefine2", Color.LightGreen, "继续", Color.Black),
					CreateSwipeItem("btnNullify", "IsDefine3", Color.LightBlue, "作废", Color.Black),
					CreateSwipeItem("btnDelete", "IsDefine4", Color.Red, "删除", Color.White)
				};

				// Four equal columns of 0.25 star each, and three auto-height rows holding the
				// title, the counts and the message.
				var grid = new Grid
				{
					StyleId = "gvComType",
					Padding = new Thickness(10),
					Margin = new Thickness(0, 0, 0, 1),
					BackgroundColor = Color.White,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};

				//标题行：图标、名称、日期
				var titleLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(titleLayout, 0);
				Grid.SetRow(titleLayout, 0);
				Grid.SetColumnSpan(titleLayout, 4);

				var icon = new Image
				{
					Aspect = Aspect.AspectFit,
					HeightRequest = 20,
					WidthRequest = 20
				};
				icon.SetBinding(Image.SourceProperty, "Define3");
				titleLayout.Children.Add(icon);

				var nameLabel = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					FontSize = 13
				};
				Grid.SetColumn(nameLabel, 0);
				Grid.SetRow(nameLabel, 1);
				nameLabel.SetBinding(Label.TextProperty, "Define2");
				nameLabel.SetBinding(Label.TextColorProperty, "Define5");
				titleLayout.Children.Add(nameLabel);

				var dateLabel = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					FontSize = 13
				};
				// "{0:d}" renders CreateDate as a short date in the current culture.
				dateLabel.SetBinding(Label.TextProperty, "CreateDate", stringFormat: "{0:d}");
				// A dynamic resource updates the colour whenever the "LabelTextColor" resource
				// changes.
				dateLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
				titleLayout.Children.Add(dateLabel);

				grid.Children.Add(titleLayout);

				//统计行：共、待发、已发、送达、失败、点击
				var countLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(countLayout, 0);
				Grid.SetRow(countLayout, 1);
				Grid.SetColumnSpan(countLayout, 4);

				countLayout.Children.Add(CreateCaption("共", LayoutOptions.Start));
				countLayout.Children.Add(CreateCount("PlanCount", Color.Black, LayoutOptions.Start));
				countLayout.Children.Add(CreateCaption("待发", LayoutOptions.Start));
				countLayout.Children.Add(CreateCount("WaitCount", Color.Black, LayoutOptions.Start));
				countLayout.Children.Add(CreateCaption("已发", LayoutOptions.Start));
				countLayout.Children.Add(CreateCount("SendCount", Color.Black, LayoutOptions.Start));
				countLayout.Children.Add(CreateCaption("送达", LayoutOptions.Start));
				countLayout.Children.Add(CreateCount("ArriveCount", Color.Green, LayoutOptions.Start));
				countLayout.Children.Add(CreateCaption("失败", LayoutOptions.Start));
				countLayout.Children.Add(CreateCount("FailCount", Color.Orange, LayoutOptions.Start));
				// EndAndExpand takes up the leftover width, so this caption and the clicked count
				// sit at the right end of the row.
				countLayout.Children.Add(CreateCaption("点击", LayoutOptions.EndAndExpand));
				countLayout.Children.Add(CreateCount("ClickedCount", Color.Green, LayoutOptions.End));

				grid.Children.Add(countLayout);

				//消息行
				var messageLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 15
				};
				Grid.SetColumn(messageLabel, 0);
				Grid.SetRow(messageLabel, 2);
				Grid.SetColumnSpan(messageLabel, 4);
				messageLabel.SetBinding(Label.TextProperty, "MessageText");
				grid.Children.Add(messageLabel);

				var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, CreateViewModelBinding("ItemTapped"));
				// "." binds the parameter to the row's own item, so the command receives the
				// tapped SendPlan.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

				var content = new StackLayout();
				content.GestureRecognizers.Add(tapGesture);
				content.Children.Add(grid);

				return new SwipeView
				{
					BackgroundColor = Color.FromRgb(238, 238, 238),
					RightItems = swipeItems,
					Content = content
				};
			}

			private static Binding CreateViewModelBinding(string path)
			{
				// A row's BindingContext is its item, so commands are looked up on the nearest
				// ancestor whose BindingContext is a SendPlanViewModel.
				return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanViewModel)));
			}

			/// <summary>
			/// The command comes from the view model through commandPath, while visibility comes
			/// from the item through visiblePath. For example, "btnStop" with "IsDefine1" gives a
			/// pause button that shows only while the item's IsDefine1 is true.
			/// </summary>
			private static SwipeItemView CreateSwipeItem(string commandPath, string visiblePath, Color backgroundColor, string text, Color textColor)
			{
				var label = new Label
				{
					Text = text,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					TextColor = textColor,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};

				var item = new SwipeItemView
				{
					BackgroundColor = backgroundColor,
					WidthRequest = 50,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Content = label
				};
				item.SetBinding(SwipeItemView.CommandProperty, CreateViewModelBinding(commandPath));
				item.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
				item.SetBinding(SwipeItemView.CommandParameterProperty, ".");
				return item;
			}

			private static Label CreateCaption(string text, LayoutOptions horizontalOptions)
			{
				var label = new Label
				{
					Text = text,
					FontSize = 11,
					HorizontalOptions = horizontalOptions,
					VerticalOptions = LayoutOptions.Center
				};
				label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
				return label;
			}

			/// <summary>
			/// Binds the label text to the named count property on the row's item. Only the colour
			/// and alignment differ between counts.
			/// </summary>
			private static Label CreateCount(string path, Color textColor, LayoutOptions horizontalOptions)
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
		}
	}
}
