using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanAuditPage : TabbedPage
    {
        public SendPlanAuditPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateSendPlanTemplate()
        {
            // The factory runs once per item, so every row gets its own controls and its own tap
            // recognizer instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command is looked up on the nearest ancestor whose BindingContext is a
                // SendPlanAuditViewModel, not on the item, because each row's own BindingContext
                // is the plan.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanAuditViewModel))));
                // Binding "." passes the tapped plan itself as the command parameter, so
                // ItemTapped gets the whole item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var grid = new Grid
                {
                    StyleId = "gvComType",
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 2, 0, 0),
                    BackgroundColor = Color.White
                };
                for (int i = 0; i < 4; i++)
                {
                    // All four columns use the same star weight, so they split the width equally.
                    // Only the relative weight matters, not the value 0.25 itself.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                }
                for (int i = 0; i < 4; i++)
                {
                    // Auto rows size to their content, so a long message makes its card taller
                    // instead of clipping the text.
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
                // The four arguments are left, right, top and bottom. A range of 0 to 4 spans all
                // four columns, and 0 to 1 places the header in the first row only.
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

                // EndAndExpand takes the space between date and status, so user and status end up
                // on the right.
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
                grid.Children.Add(infoRow, 0, 4, 1, 2);

                var countRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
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
                // EndAndExpand on this caption takes up the spare width, which pushes the clicked
                // and authorized counts to the right edge while the earlier counts stay packed on
                // the left.
                countRow.Children.Add(CreateCaptionLabel("点击", LayoutOptions.EndAndExpand));
                countRow.Children.Add(CreateCountLabel("ClickedCount", Color.Green, LayoutOptions.End));
                countRow.Children.Add(CreateCaptionLabel("授权", LayoutOptions.End));
                countRow.Children.Add(CreateCountLabel("AgreeCount", Color.Green, LayoutOptions.End));
                grid.Children.Add(countRow, 0, 4, 2, 3);

                var message = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15
                };
                message.SetBinding(Label.TextProperty, "MessageText");
                grid.Children.Add(message, 0, 4, 3, 4);

                var root = new StackLayout();
                // The recognizer sits on the outer wrapper so a tap anywhere on the card,
                // including the padding, fires the command.
                root.GestureRecognizers.Add(tapGesture);
                root.Children.Add(grid);
                return root;
            });
        }

        /// <summary>
        /// This is an instance method because it reads the page's resources through FindColor.
        /// CreateCountLabel needs no resources, so it can be static.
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
        /// The page's own resources take precedence over the application's resources. If the key is
        /// in neither, the indexer throws. If the stored value is not a Color, the cast throws.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources.TryGetValue(key, out object value))
            {
                return (Color)value;
            }
            return (Color)Application.Current.Resources[key];
        }
    }
}
