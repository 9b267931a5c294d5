using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.Models;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    /// <summary>
    /// 配送计划详情页（稽查主管）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\MIS\\SendPlanDetailAuditPage.xaml")]
    public partial class SendPlanDetailAuditPage : ContentPage
    {
        public SendPlanDetailAuditPage()
        {

            InitializeComponent();
        }

        /// <summary>
        /// 配送计划明细的列表项模板
        /// </summary>
        private static DataTemplate CreateSendPlanChildTemplate()
        {
            // DataTemplate calls this factory once per realized item, so every row gets its own
            // views and its own tap recognizer rather than sharing instances.
            return new DataTemplate(CreateSendPlanChildItem);
        }

        /// <summary>
        /// The row binds to CusName, PersonCount, WaitCount, SendCount, ArriveCount, FailCount,
        /// ClickedCount and AgreeCount on the item, so the entry model must expose these property
        /// names.
        /// </summary>
        private static object CreateSendPlanChildItem()
        {
            // The grey root shows through the 1-unit bottom margin of the white card, drawing a
            // separator line between rows.
            var root = new StackLayout
            {
                BackgroundColor = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1d)
            };

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The item's own BindingContext is the plan entry, so the command is looked up on the
            // nearest ancestor whose BindingContext is a SendPlanDetailAuditViewModel. Without
            // this source the binding would look for ItemTapped on the entry.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ItemTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanDetailAuditViewModel))));
            // "." passes the whole entry bound to this row as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // The recognizer sits on the root, so a tap anywhere in the row, including the
            // separator strip, raises the command.
            root.GestureRecognizers.Add(tap);

            var card = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0d, 0d, 0d, 1d),
                Padding = new Thickness(10d)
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
                Aspect = Aspect.AspectFill,
                HeightRequest = 20d,
                WidthRequest = 20d
            });

            var customerName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            Grid.SetColumn(customerName, 0);
            Grid.SetRow(customerName, 0);
            Grid.SetColumnSpan(customerName, 3);
            customerName.SetBinding(Label.TextProperty, "CusName");
            header.Children.Add(customerName);
            card.Children.Add(header);

            var counts = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label CreateCaption(string text, LayoutOptions horizontalOptions)
            {
                var caption = new Label
                {
                    Text = text,
                    FontSize = 11d,
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center
                };
                // A dynamic resource lets the caption colour follow a change to LabelTextColor at
                // runtime, while the counts keep their fixed colours.
                caption.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                return caption;
            }

            Label CreateCount(string path, Color textColor, LayoutOptions horizontalOptions)
            {
                var count = new Label
                {
                    TextColor = textColor,
                    FontSize = 13d,
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center
                };
                count.SetBinding(Label.TextProperty, path);
                return count;
            }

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
            // EndAndExpand takes the leftover width, so the clicked and authorized pairs sit at
            // the right edge and the other counts stay packed on the left.
            counts.Children.Add(CreateCaption("点击", LayoutOptions.EndAndExpand));
            counts.Children.Add(CreateCount("ClickedCount", Color.Green, LayoutOptions.End));
            counts.Children.Add(CreateCaption("授权", LayoutOptions.End));
            counts.Children.Add(CreateCount("AgreeCount", Color.Green, LayoutOptions.End));

            card.Children.Add(counts);
            root.Children.Add(card);
            return root;
        }
    }
}
