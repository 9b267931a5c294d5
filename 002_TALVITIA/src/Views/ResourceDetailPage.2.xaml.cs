using TALVITIA.Models;
using TALVITIA.ViewModels;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class ResourceDetailPage : ContentPage
    {
        /// <summary>
        /// Builds the page tree in code; btnCollect, gvComType and ItemsListView are assigned here,
        /// so use them only after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(Page.TitleProperty, "Title");
            BackgroundColor = Color.FromHex("#EEEEEE");
            Shell.SetTabBarIsVisible(this, false);

            var rootLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0
            };

            gvComType = new Grid
            {
                Padding = new Thickness(18),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowSpacing = 5
            };
            gvComType.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            gvComType.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gvComType.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gvComType.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gvComType.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gvComType.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var companyImage = new Image
            {
                Source = ImageSource.FromFile("company.png"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 32
            };
            Grid.SetColumn(companyImage, 0);
            Grid.SetRow(companyImage, 0);
            Grid.SetRowSpan(companyImage, 2);
            gvComType.Children.Add(companyImage);

            var companyNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black
            };
            Grid.SetColumn(companyNameLabel, 1);
            Grid.SetRow(companyNameLabel, 0);
            companyNameLabel.SetBinding(Label.TextProperty, "CompanyName");
            companyNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            companyNameLabel.FontSize = 15;
            gvComType.Children.Add(companyNameLabel);

            var tagLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(tagLayout, 1);
            Grid.SetRow(tagLayout, 1);
            tagLayout.Children.Add(CreateTagLabel("IsHasTag1", "Tag1", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasTag2", "Tag2", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasTag3", "Tag3", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasTag4", "Tag4", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasTag5", "Tag5", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasTag6", "Tag6", null));
            tagLayout.Children.Add(CreateTagLabel("IsHasBoss", "BossCount", "负责人{0}人"));
            tagLayout.Children.Add(CreateTagLabel("IsHasBuyer", "BuyerCount", "采购{0}人"));
            tagLayout.Children.Add(CreateTagLabel("IsHasSales", "SalesCount", "销售{0}人"));
            tagLayout.Children.Add(CreateTagLabel("IsHasOther", "OtherCount", "其他{0}人"));
            gvComType.Children.Add(tagLayout);

            var contactLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(contactLayout, 0);
            Grid.SetColumnSpan(contactLayout, 2);
            Grid.SetRow(contactLayout, 2);
            contactLayout.Children.Add(CreateInfoLabel("ContactsDisplay", LayoutOptions.Start));
            contactLayout.Children.Add(CreateInfoLabel("MobileDisplay", LayoutOptions.Start));
            contactLayout.Children.Add(CreateInfoLabel("Province", LayoutOptions.EndAndExpand));
            contactLayout.Children.Add(CreateInfoLabel("City", LayoutOptions.End));
            gvComType.Children.Add(contactLayout);

            var buttonLayout = new StackLayout
            {
                Spacing = 10,
                Margin = new Thickness(0, 5, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(buttonLayout, 0);
            Grid.SetColumnSpan(buttonLayout, 2);
            Grid.SetRow(buttonLayout, 3);

            var labelTextColor = (Color)Application.Current.Resources["LabelTextColor"];
            var primaryColor = (Color)Application.Current.Resources["Primary"];

            var complaintButton = new Button
            {
                WidthRequest = 50,
                HeightRequest = 25,
                BorderWidth = 1,
                Text = "投诉",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                CornerRadius = 13,
                BorderColor = labelTextColor,
                TextColor = labelTextColor,
                Padding = new Thickness(2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsEnabled = true,
                BackgroundColor = Color.White
            };
            Grid.SetColumn(complaintButton, 0);
            Grid.SetColumnSpan(complaintButton, 2);
            Grid.SetRow(complaintButton, 3);
            complaintButton.SetBinding(Button.CommandProperty, "btnComplaint");
            buttonLayout.Children.Add(complaintButton);

            btnCollect = new Button
            {
                WidthRequest = 50,
                HeightRequest = 25,
                BorderWidth = 1,
                Text = "+关注",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                CornerRadius = 13,
                BorderColor = primaryColor,
                TextColor = primaryColor,
                Padding = new Thickness(2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(btnCollect, 0);
            Grid.SetColumnSpan(btnCollect, 2);
            Grid.SetRow(btnCollect, 3);
            btnCollect.SetBinding(BindableObject.BindingContextProperty, ".");
            btnCollect.IsEnabled = true;
            btnCollect.BackgroundColor = Color.White;
            btnCollect.Clicked += Button_Clicked;
            buttonLayout.Children.Add(btnCollect);

            gvComType.Children.Add(buttonLayout);
            rootLayout.Children.Add(gvComType);

            var listLayout = new StackLayout();
            ItemsListView = new CollectionView
            {
                SelectionMode = SelectionMode.None
            };
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, "ResourcePersons");

            var itemTemplate = new DataTemplate();
            var templateLoader = new PersonItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, ItemsListView, listLayout, rootLayout, this },
                root = this
            };
            itemTemplate.LoadTemplate = templateLoader.LoadDataTemplate;
            ItemsListView.ItemTemplate = itemTemplate;

            listLayout.Children.Add(ItemsListView);
            rootLayout.Children.Add(listLayout);

            Content = rootLayout;
        }

        private Label CreateTagLabel(string visiblePath, string textPath, string stringFormat)
        {
            var label = new Label
            {
                TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            // Visibility and text bind separately, so a tag stays hidden while its IsHas flag is
            // false even when its text has a value.
            label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            // A null stringFormat shows the bound value as is; with a format such as "采购{0}人", a
            // BuyerCount of 3 shows "采购3人".
            label.SetBinding(Label.TextProperty, textPath, stringFormat: stringFormat);
            return label;
        }

        private Label CreateInfoLabel(string textPath, LayoutOptions horizontalOptions)
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = horizontalOptions,
                TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                FontSize = 13
            };
            label.SetBinding(Label.TextProperty, textPath);
            return label;
        }
    }
}
