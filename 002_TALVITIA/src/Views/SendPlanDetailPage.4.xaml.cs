using Xamarin.Forms;
using TALVITIA.ViewModels;
namespace TALVITIA.Views
{
    public class SendPlanDetailPage : ContentPage
    {
        private sealed class ChildItemTemplate
        {
            /// <summary>
            /// Builds one row: a header with icon and customer name, then caption/count pairs for
            /// total, pending, sent, delivered, failed and clicked.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The grey root shows through the card's 1-unit bottom margin as a divider line
                // between rows.
                var root = new StackLayout
                {
                    BackgroundColor = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1)
                };

                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command comes from the nearest ancestor whose BindingContext is a
                // SendPlanDetailViewModel, because this row's own BindingContext is the entry, not
                // the page model.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ItemTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanDetailViewModel))));
                // Binding "." passes the whole row entry as the command parameter, so the model
                // receives the tapped item itself.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGestureRecognizer);

                var card = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(10)
                };

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                header.Children.Add(new Image
                {
                    Source = "customer.png",
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 20,
                    WidthRequest = 20
                });

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                // These Grid attached properties take effect only inside a Grid; in this
                // horizontal StackLayout they are ignored.
                Grid.SetColumn(nameLabel, 0);
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 3);
                nameLabel.SetBinding(Label.TextProperty, "CusName");
                header.Children.Add(nameLabel);
                card.Children.Add(header);

                var counts = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                counts.Children.Add(CreateCaption("共", LayoutOptions.Start));
                counts.Children.Add(CreateCount("PersonCount", Color.Black, LayoutOptions.Start));
                counts.Children.Add(CreateCaption("待发", LayoutOptions.Start));
                counts.Children.Add(CreateCount("WaitCount", Color.Black, LayoutOptions.Start));
                counts.Children.Add(CreateCaption("已发", LayoutOptions.Start));
                counts.Children.Add(CreateCount("SendCount", Color.Black, LayoutOptions.Start));
                counts.Children.Add(CreateCaption("送达", LayoutOptions.Start));
                counts.Children.Add(CreateCount("ArriveCount", Color.Green, LayoutOptions.Start));
                counts.Children.Add(CreateCaption("失败", LayoutOptions.Start));
                counts.Children.Add(CreateCount("FailCount", Color.Orange, LayoutOptions.Start));
                // EndAndExpand lets the click caption take the leftover width, pushing it and its
                // count to the right edge while the other pairs stay packed at the start.
                counts.Children.Add(CreateCaption("点击", LayoutOptions.EndAndExpand));
                counts.Children.Add(CreateCount("ClickedCount", Color.Green, LayoutOptions.End));
                card.Children.Add(counts);

                root.Children.Add(card);
                return root;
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
                // A dynamic resource keeps captions following the "LabelTextColor" resource if it
                // changes at runtime.
                label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                return label;
            }

            private static Label CreateCount(string path, Color textColor, LayoutOptions horizontalOptions)
            {
                var label = new Label
                {
                    TextColor = textColor,
                    FontSize = 13,
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center
                };
                // Path names a property on the row entry; a missing property leaves the label
                // empty rather than throwing.
                label.SetBinding(Label.TextProperty, path);
                return label;
            }
        }
    }
}
