using TALVITIA.Services;
using TALVITIA.ViewModels;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class CsmDetailPage : TabbedPage
    {
        CsmDetailViewModel viewModel;

        public CsmDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds both tabs in code; the two buttons bind their commands from the nearest
        /// CsmDetailViewModel.
        /// </summary>
        private void InitializeComponent()
        {
            var pageBackground = Color.FromHex("#EEEEEE");
            var labelTextColor = (Color)Application.Current.Resources["LabelTextColor"];
            var microLabelSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            var microButtonSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));

            SetBinding(TitleProperty, new Binding("Title"));
            BackgroundColor = pageBackground;
            Shell.SetTabBarIsVisible(this, false);

            // Basic information tab
            CustomerDetailPage = new ContentPage
            {
                StyleId = "CustomerDetailPage",
                Title = "基本信息",
                BackgroundColor = pageBackground
            };

            var deleteItem = new ToolbarItem { Text = "删除客户" };
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("btnDelete"));
            CustomerDetailPage.ToolbarItems.Add(deleteItem);

            btnAddPerson = new ToolbarItem { StyleId = "btnAddPerson", Text = "添加联系人" };
            btnAddPerson.SetBinding(MenuItem.CommandProperty, new Binding("btnAddPerson"));
            CustomerDetailPage.ToolbarItems.Add(btnAddPerson);

            var detailLayout = new StackLayout { Spacing = 0 };

            gvComType = new Grid
            {
                StyleId = "gvComType",
                Padding = new Thickness(18),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowSpacing = 10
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

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black
            };
            Grid.SetColumn(nameLabel, 1);
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("CusName"));
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            nameLabel.FontSize = 15;
            gvComType.Children.Add(nameLabel);

            var tagsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(tagsLayout, 1);
            Grid.SetRow(tagsLayout, 1);

            Label CreateTagLabel(string visiblePath, string textPath, string format = null)
            {
                var tag = new Label
                {
                    TextColor = labelTextColor,
                    FontSize = microLabelSize,
                    BackgroundColor = pageBackground,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                tag.SetBinding(VisualElement.IsVisibleProperty, new Binding(visiblePath));
                tag.SetBinding(Label.TextProperty, new Binding(textPath, stringFormat: format));
                return tag;
            }

            tagsLayout.Children.Add(CreateTagLabel("IsHasTag1", "Tag1"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasTag2", "Tag2"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasTag3", "Tag3"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasTag4", "Tag4"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasTag5", "Tag5"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasTag6", "Tag6"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasBoss", "BossCount", "负责人{0}人"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasBuyer", "BuyerCount", "采购{0}人"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasSales", "SalesCount", "销售{0}人"));
            tagsLayout.Children.Add(CreateTagLabel("IsHasOther", "OtherCount", "其他{0}人"));
            gvComType.Children.Add(tagsLayout);

            var contactLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(contactLayout, 0);
            Grid.SetColumnSpan(contactLayout, 2);
            Grid.SetRow(contactLayout, 2);

            Label CreateInfoLabel(string textPath, LayoutOptions horizontalOptions)
            {
                var info = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = horizontalOptions,
                    TextColor = labelTextColor,
                    FontSize = 13
                };
                info.SetBinding(Label.TextProperty, new Binding(textPath));
                return info;
            }

            contactLayout.Children.Add(CreateInfoLabel("ContactsDisplay", LayoutOptions.Start));
            contactLayout.Children.Add(CreateInfoLabel("MobileDisplay", LayoutOptions.Start));
            contactLayout.Children.Add(CreateInfoLabel("Province", LayoutOptions.EndAndExpand));
            contactLayout.Children.Add(CreateInfoLabel("City", LayoutOptions.End));
            gvComType.Children.Add(contactLayout);

            var sendStateLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = labelTextColor,
                FontSize = microLabelSize
            };
            Grid.SetColumn(sendStateLabel, 0);
            Grid.SetColumnSpan(sendStateLabel, 2);
            Grid.SetRow(sendStateLabel, 3);
            sendStateLabel.SetBinding(Label.TextProperty, new Binding("SendState"));
            gvComType.Children.Add(sendStateLabel);

            var buttonsLayout = new StackLayout
            {
                Spacing = 10,
                Margin = new Thickness(0, 5, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(buttonsLayout, 0);
            Grid.SetColumnSpan(buttonsLayout, 2);
            Grid.SetRow(buttonsLayout, 3);

            Button CreateActionButton(string text, string commandPath, LayoutOptions horizontalOptions)
            {
                var button = new Button
                {
                    WidthRequest = 70,
                    HeightRequest = 25,
                    BorderWidth = 1,
                    Text = text,
                    FontSize = microButtonSize,
                    CornerRadius = 13,
                    BorderColor = labelTextColor,
                    TextColor = labelTextColor,
                    Padding = new Thickness(2),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = horizontalOptions
                };
                button.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                button.IsEnabled = true;
                button.BackgroundColor = Color.White;
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                button.SetBinding(Button.CommandProperty, new Binding(commandPath,
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
                return button;
            }

            buttonsLayout.Children.Add(CreateActionButton("删除此客户", "btnDelete", LayoutOptions.EndAndExpand));
            buttonsLayout.Children.Add(CreateActionButton("添加联系人", "btnAddPerson", LayoutOptions.End));
            gvComType.Children.Add(buttonsLayout);

            detailLayout.Children.Add(gvComType);

            var personsLayout = new StackLayout { BackgroundColor = pageBackground };

            lstCusPersons = new CollectionView
            {
                StyleId = "lstCusPersons",
                SelectionMode = SelectionMode.None
            };
            lstCusPersons.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CustomerPersons"));
            var personTemplateLoader = new CustomerPersonItemTemplate { root = this };
            var personTemplate = new DataTemplate(personTemplateLoader.LoadDataTemplate);
            personTemplateLoader.parentValues = new object[] { personTemplate, lstCusPersons, personsLayout, detailLayout, CustomerDetailPage, this };
            lstCusPersons.ItemTemplate = personTemplate;
            personsLayout.Children.Add(lstCusPersons);
            detailLayout.Children.Add(personsLayout);

            CustomerDetailPage.Content = detailLayout;
            Children.Add(CustomerDetailPage);

            // Contact records tab
            ContactRecordPage = new ContentPage
            {
                StyleId = "ContactRecordPage",
                Title = "联系记录",
                BackgroundColor = pageBackground
            };

            var recordsLayout = new StackLayout { Spacing = 0 };

            recordView = new CollectionView
            {
                StyleId = "recordView",
                Margin = new Thickness(0, 2, 0, 0),
                SelectionMode = SelectionMode.None
            };
            recordView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ContactRecords"));
            var recordTemplateLoader = new ContactRecordItemTemplate { root = this };
            var recordTemplate = new DataTemplate(recordTemplateLoader.LoadDataTemplate);
            recordTemplateLoader.parentValues = new object[] { recordTemplate, recordView, recordsLayout, ContactRecordPage, this };
            recordView.ItemTemplate = recordTemplate;
            recordsLayout.Children.Add(recordView);

            ContactRecordPage.Content = recordsLayout;
            Children.Add(ContactRecordPage);
        }
    }
}
