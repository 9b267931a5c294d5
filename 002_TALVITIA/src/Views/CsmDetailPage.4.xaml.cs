using TALVITIA.ViewModels;
using Xamarin.Forms;

namespace TALVITIA.Views
{
	public partial class CsmDetailPage : TabbedPage
	{
		private sealed partial class ay
		{
			/// <summary>
			/// Builds one contact card for the list. Each call returns a new tree, so every item
			/// gets its own controls and bindings. All paths ("PersonDisplay", "Rank",
			/// "MobileDisplay", "IsManualEntry", "IsAuthorize") resolve against the contact item.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// Sets a binding and returns the same object, so the binding can be written inline
				// inside a collection initializer.
				T Bind<T>(T target, BindableProperty property, BindingBase binding) where T : BindableObject
				{
					target.SetBinding(property, binding);
					return target;
				}

				// Wires a button to the named command on the page view model. The command path
				// must match a command property on CsmDetailViewModel, otherwise tapping does
				// nothing.
				Button BindCommand(Button button, string commandPath)
				{
					// The "." binding pins the button's context to the item explicitly, so the "."
					// parameter below always resolves to the contact this card shows.
					button.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
					button.SetBinding(Button.CommandParameterProperty, new Binding("."));
					// The command is looked up on the nearest ancestor whose binding context is a
					// CsmDetailViewModel, because the card's own context is the contact item,
					// which has no such command. Only the command comes from the page view model;
					// the parameter stays the item.
					button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
					return button;
				}

				var grid = new Grid
				{
					StyleId = "gvComType",
					RowSpacing = 5,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					ColumnDefinitions =
					{
						new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
					},
					RowDefinitions =
					{
						new RowDefinition{ Height = GridLength.Auto},
						new RowDefinition{ Height = GridLength.Auto},
					},
					Children =
					{
						{
							new StackLayout
							{
								// The mobile label uses EndAndExpand to take the leftover width,
								// which pushes the number to the right edge while the icon, name
								// and title stay on the left.
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children =
								{
									new Image{ Source = "user.png", Aspect = Aspect.Fill, HeightRequest = 18, WidthRequest = 18, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start},
									//名称
									Bind(new Label{ TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start},
										Label.TextProperty, new Binding("PersonDisplay")),
									//职称
									Bind(new Label{ FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start},
										Label.TextProperty, new Binding("Rank")),
									//手机
									Bind(new Label
										{
											TextColor = Color.Black,
											FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
											VerticalOptions = LayoutOptions.Center,
											HorizontalOptions = LayoutOptions.EndAndExpand,
										},
										Label.TextProperty, new Binding("MobileDisplay"))
								}
							}, 0, 0
						},
						{
							Bind(new StackLayout
								{
									Spacing = 10,
									Margin = new Thickness(0, 5, 0, 0),
									Orientation = StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Children =
									{
										BindCommand(Bind(new Button{ WidthRequest = 50, HeightRequest = 30, BorderWidth = 1 , Text = "删除", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), CornerRadius = 15, BorderColor = (Color)Application.Current.Resources["Primary"], TextColor = (Color)Application.Current.Resources["Primary"], Padding = new Thickness(2), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, IsEnabled = true, BackgroundColor = Color.White},
												VisualElement.IsVisibleProperty, new Binding("IsManualEntry")),
											"btnDeletePerson"),

										BindCommand(new Button{ WidthRequest = 50, HeightRequest = 30, BorderWidth = 1 , Text = "投诉", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), CornerRadius = 15, BorderColor = (Color)Application.Current.Resources["Primary"], TextColor = (Color)Application.Current.Resources["Primary"], Padding = new Thickness(2), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand, IsEnabled = true, BackgroundColor = Color.White},
											"btnComplaint"),

										BindCommand(new Button{ WidthRequest = 60, HeightRequest = 30, BorderWidth = 1 , Text = "添加记录", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), CornerRadius = 15, BorderColor = (Color)Application.Current.Resources["Primary"], TextColor = (Color)Application.Current.Resources["Primary"], Padding = new Thickness(2), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsEnabled = true, BackgroundColor = Color.White},
											"btnCreateContactRecord"),

										BindCommand(new Button{ WidthRequest = 60, HeightRequest = 30, BorderWidth = 1 , Text = "打电话", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), CornerRadius = 15, BorderColor = (Color)Application.Current.Resources["Primary"], TextColor = (Color)Application.Current.Resources["Primary"], Padding = new Thickness(2), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsEnabled = true, BackgroundColor = Color.White},
											"btnCall"),

										BindCommand(new Button{ WidthRequest = 60, HeightRequest = 30, BorderWidth = 1 , Text = "发短信", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), CornerRadius = 15, BorderColor = (Color)Application.Current.Resources["Primary"], TextColor = (Color)Application.Current.Resources["Primary"], Padding = new Thickness(2), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsEnabled = true, BackgroundColor = Color.White},
											"btnMsg"),
									}
								},
								VisualElement.IsVisibleProperty, new Binding("IsAuthorize")), 0, 1
						}
					}
				};

				// The grey outer layout with a 5-unit margin on the frame shows as a gap between
				// white cards; there is no bottom margin, so the next card's top margin gives the
				// spacing.
				return new StackLayout
				{
					BackgroundColor = Color.FromRgb(238, 238, 238),
					Children =
					{
						new Frame{ Margin = new Thickness(5, 5 ,5 , 0), BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, CornerRadius = 8, Padding = new Thickness(16), HasShadow = false, Content = grid}
					}
				};
			}
		}
	}
}
