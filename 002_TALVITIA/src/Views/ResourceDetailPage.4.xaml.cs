using TALVITIA.Models;
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourceDetailPage : ContentPage
    {
        public ResourceDetailPage()
        {
            InitializeComponent();
        }

        private sealed partial class PersonTemplate
        {
            /// <summary>
            /// Read on every access from the application resources. Without a "Primary" entry the
            /// lookup throws, so the template cannot be built.
            /// </summary>
            private static Color PrimaryColor => (Color)Application.Current.Resources["Primary"];

            /// <summary>
            /// Builds one contact card: row 0 holds the icon, name, rank and mobile number, and row
            /// 1 holds the call and text message buttons. Bindings resolve against the person item
            /// that the list sets as context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    StyleId = "gvComType",
                    RowSpacing = 5,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Two Auto rows let each row size to its content, so the buttons fall below the
                // info line however tall it gets.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(infoLayout, 0);
                Grid.SetRow(infoLayout, 0);

                infoLayout.Children.Add(new Image
                {
                    Source = "user.png",
                    Aspect = Aspect.Fill,
                    HeightRequest = 18,
                    WidthRequest = 18,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                });

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "PersonDisplay");
                infoLayout.Children.Add(nameLabel);

                var rankLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                rankLabel.SetBinding(Label.TextProperty, "Rank");
                infoLayout.Children.Add(rankLabel);

                var mobileLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                mobileLabel.SetBinding(Label.TextProperty, "MobileDisplay");
                infoLayout.Children.Add(mobileLabel);

                grid.Children.Add(infoLayout);

                var actionsLayout = new StackLayout
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(actionsLayout, 0);
                Grid.SetRow(actionsLayout, 1);

                // EndAndExpand takes up the leftover width in the row, which pushes both buttons
                // to the right edge.
                var callButton = new Button
                {
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    Text = "打电话",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    CornerRadius = 15,
                    BorderColor = PrimaryColor,
                    TextColor = PrimaryColor,
                    Padding = new Thickness(2),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    IsEnabled = true,
                    BackgroundColor = Color.White
                };
                // Only the call button depends on IsShowCall. The text message button has no
                // visibility binding, so it shows even when calling is hidden.
                callButton.SetBinding(VisualElement.IsVisibleProperty, "IsShowCall");
                callButton.SetBinding(BindableObject.BindingContextProperty, ".");
                // Passes the person item bound to this card, so the view model's command learns
                // which contact was tapped.
                callButton.SetBinding(Button.CommandParameterProperty, ".");
                // The command is looked up on the nearest ancestor whose BindingContext is a
                // ResourceDetailViewModel, because the card's own context is the person item,
                // which has no btnCall. If the page is not bound to that view model type, the
                // command stays null and the button does nothing.
                callButton.SetBinding(Button.CommandProperty, new Binding("btnCall",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResourceDetailViewModel))));
                actionsLayout.Children.Add(callButton);

                var smsButton = new Button
                {
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    Text = "发短信",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    CornerRadius = 15,
                    BorderColor = PrimaryColor,
                    TextColor = PrimaryColor,
                    Padding = new Thickness(2),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    IsEnabled = true,
                    BackgroundColor = Color.White
                };
                smsButton.SetBinding(BindableObject.BindingContextProperty, ".");
                smsButton.SetBinding(Button.CommandParameterProperty, ".");
                // Resolved the same way as the call command, so btnSendSms must also be exposed by
                // ResourceDetailViewModel.
                smsButton.SetBinding(Button.CommandProperty, new Binding("btnSendSms",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResourceDetailViewModel))));
                // Added after the call button so it sits as the rightmost button.
                actionsLayout.Children.Add(smsButton);

                grid.Children.Add(actionsLayout);

                var frame = new Frame
                {
                    Margin = new Thickness(5, 5, 5, 0),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 8,
                    Padding = new Thickness(16),
                    HasShadow = false,
                    Content = grid
                };

                var root = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                root.Children.Add(frame);
                return root;
            }
        }
    }
}
