using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
	public partial class CreateSendPlanPage : ContentPage
	{
		private sealed partial class fo
		{
			/// <summary>
			/// Builds one customer card for the send-plan list: a SwipeView whose right swipe
			/// exposes a remove button, wrapping a white rounded frame that opens the item on
			/// double tap.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var swipeView = new SwipeView();
				var outerStack = new StackLayout();
				var frame = new Frame();
				var grid = new Grid();

				// The name scope is attached to the template root so "gvComType" resolves within
				// this card only, letting every generated card register the same name without
				// clashing.
				var nameScope = new NameScope();
				NameScope.SetNameScope(swipeView, nameScope);
				((INameScope)nameScope).RegisterName("gvComType", grid);
				if (grid.StyleId == null)
					grid.StyleId = "gvComType";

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
				// The remove command is looked up on the nearest ancestor whose BindingContext is
				// a CreateSendPlanViewModel, because the card's own BindingContext is the customer
				// item; the item itself is passed as the parameter.
				deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnDelete",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CreateSendPlanViewModel))));
				deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");
				swipeView.RightItems = new SwipeItems { deleteItem };

				outerStack.Margin = new Thickness(5, 5, 5, 0);
				outerStack.BackgroundColor = Color.FromRgba(238, 238, 238, 255);

				frame.BackgroundColor = Color.White;
				frame.CornerRadius = 8f;
				frame.Padding = new Thickness(16);
				frame.HasShadow = false;

				// Two taps are required so a single tap or the start of a swipe does not open the
				// item.
				var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
				// The open command binds to an ancestor ClueViewModel, not
				// CreateSendPlanViewModel; if no ancestor context has that type, the binding finds
				// no source and double taps run no command.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ClueViewModel))));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				frame.GestureRecognizers.Add(tapGesture);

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
				// The logo spans rows 0 and 1, beside both the name and the tag row, inside the
				// fixed 32-unit column.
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
				// Count tags format their number into text, e.g. BossCount 3 shows "负责人3人"; each
				// tag is shown only while its IsHas flag is true.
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
				// The info row spans both columns so contact details start under the logo rather
				// than under the name.
				Grid.SetColumnSpan(infoStack, 2);
				Grid.SetRow(infoStack, 2);
				infoStack.Children.Add(CreateInfoLabel("ContactsDisplay", LayoutOptions.Start));
				infoStack.Children.Add(CreateInfoLabel("MobileDisplay", LayoutOptions.Start));
				// EndAndExpand on Province takes up the spare width, pushing Province and City to
				// the right edge while contacts and mobile stay left.
				infoStack.Children.Add(CreateInfoLabel("Province", LayoutOptions.EndAndExpand));
				infoStack.Children.Add(CreateInfoLabel("City", LayoutOptions.End));
				grid.Children.Add(infoStack);

				frame.Content = grid;
				outerStack.Children.Add(frame);
				swipeView.Content = outerStack;
				return swipeView;
			}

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
				// A dynamic resource is used so the text colour follows later changes to
				// "LabelTextColor" rather than being fixed when the card is built.
				label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
				return label;
			}

			private static Label CreateInfoLabel(string textPath, LayoutOptions horizontalOptions)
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
