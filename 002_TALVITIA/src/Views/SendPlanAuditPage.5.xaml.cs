using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
	public partial class SendPlanAuditPage : TabbedPage
	{
		private sealed partial class SendPlanItemTemplate
		{
			/// <summary>
			/// Builds one card per send plan; each call returns a new tree, so cards never share
			/// controls, bindings or a name scope.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var root = new StackLayout();
				var grid = new Grid();
				INameScope nameScope = new NameScope();
				// The scope is attached to the root so "gvComType" resolves within this card only,
				// letting every card register the same name without a clash.
				NameScope.SetNameScope(root, nameScope);
				nameScope.RegisterName("gvComType", grid);
				if (grid.StyleId == null)
					grid.StyleId = "gvComType";

				// The gesture sits on the outer StackLayout, so a tap anywhere on the card,
				// padding included, fires it.
				var tap = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1
				};
				// The card's own binding context is the plan, so the command is found by walking
				// up to the nearest ancestor whose binding context is a SendPlanAuditViewModel;
				// without that ancestor the tap does nothing.
				tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanAuditViewModel))));
				// Passes the whole plan item as the command parameter, which is how the view model
				// learns which card was tapped.
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				root.GestureRecognizers.Add(tap);

				grid.Padding = new Thickness(10d);
				grid.Margin = new Thickness(0d, 2d, 0d, 0d);
				grid.BackgroundColor = Color.White;
				// Four equal star columns; every row spans all four, so the columns only matter if
				// a child is later placed in a single cell.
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
				// The grid position set here has no effect, because the label is added to
				// headerRow, a StackLayout, not to the grid.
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
				// As with the title, this row and span are ignored inside infoRow; only the row
				// placed on infoRow itself counts.
				Grid.SetColumn(dateLabel, 0);
				Grid.SetRow(dateLabel, 1);
				Grid.SetColumnSpan(dateLabel, 2);
				// "{0:d}" is the short date pattern of the current culture, so the text differs by
				// device locale.
				dateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "日期：{0:d}"));
				dateLabel.LineBreakMode = LineBreakMode.NoWrap;
				dateLabel.HorizontalOptions = LayoutOptions.Start;
				dateLabel.TextColor = (Color)FindResource("LabelTextColor");
				dateLabel.FontSize = 13;
				infoRow.Children.Add(dateLabel);

				var userLabel = new Label();
				userLabel.SetBinding(Label.TextProperty, new Binding("Define1", stringFormat: "用户：{0}"));
				userLabel.LineBreakMode = LineBreakMode.NoWrap;
				userLabel.TextColor = Color.Black;
				userLabel.VerticalOptions = LayoutOptions.Center;
				// EndAndExpand takes the spare width, pushing the user and the note to the right
				// edge while the date stays left.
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
				// The first EndAndExpand caption absorbs the free space, so clicked and authorised
				// counts group at the right and the other counts stay at the left.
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
			/// Static because it needs no resource lookup; count colours are passed in rather than
			/// read from resources.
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
			/// Searches the parent chain in order, then the application's resources; the first
			/// match wins, so a nearer dictionary overrides the app-level key.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (object parent in parentValues)
				{
					ResourceDictionary resources = (parent as VisualElement)?.Resources ?? (parent as Application)?.Resources;
					if (resources != null && resources.TryGetValue(key, out object value))
						return value;
				}
				ResourceDictionary appResources = Application.Current?.Resources;
				if (appResources != null && appResources.TryGetValue(key, out object appValue))
					return appValue;
				// Throws rather than returning null, so a missing key fails while the card is
				// being built instead of an invalid cast later.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
