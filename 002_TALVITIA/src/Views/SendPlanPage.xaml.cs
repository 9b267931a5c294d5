using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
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
			BindingContext = _viewModel = new SendPlanViewModel(this);

			// Only iOS gets this Shell back button, which navigates up one level with "..".
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
				{
					Command = new Command(async () => await Shell.Current.GoToAsync("..")),
					IconOverride = "back.png"
				});
			}
		}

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
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_viewModel.OnAppearing();
		}

		private void refView_Refreshing(object sender, System.EventArgs e)
		{
			// Both views stay disabled until the load finishes, so a refresh cannot overlap
			// scrolling or a second refresh.
			refView.IsEnabled = false;
			ItemsListView.IsEnabled = false;
			_viewModel.ExecuteLoadItemsCommand();
		}

		private void ItemsListView_RemainingItemsThresholdReached(object sender, System.EventArgs e)
		{
			refView.IsEnabled = false;
			ItemsListView.IsEnabled = false;


			// Setting the threshold to -1 turns off further RemainingItemsThresholdReached events,
			// so scrolling cannot queue a second page load while LoadData runs.
			_viewModel.RemainingItemsThreshold = -1;
			_viewModel.LoadData();

		}

		private sealed partial class ItemTemplateLoader
		{
			internal object[] parentValues;
			internal SendPlanPage root;
		}
	}
}
