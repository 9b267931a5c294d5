/*
 * Builds a two-tab customer detail page entirely in code: the first tab shows a customer header
 * card above a list of contact persons, and the second lists contact records. InitializeComponent
 * creates every control and binding, and the constructor then sets a CsmDetailViewModel as
 * BindingContext so those bindings resolve. Row templates come from two nested loader classes, and
 * each row's buttons reach view-model commands through an ancestor binding-context search, passing
 * the row's item as the parameter. Back navigation closes any open Rg popup before leaving the
 * page, and customer deletion asks for confirmation twice before calling the Customer client.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Models;
using TALVITIA.Services;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmDetailPage : TabbedPage
    {
        /// <summary>
        /// Set once in the constructor and also used as the page's BindingContext.
        /// btnDelete_Clicked reads CusId from it.
        /// </summary>
        private CsmDetailViewModel _viewModel;

        /// <summary>
        /// Both tab pages are created in InitializeComponent, so they stay null until it runs. The
        /// constructor then sets their iOS icons.
        /// </summary>
        private ContentPage CustomerDetailPage;
        private ContentPage ContactRecordPage;
        private ToolbarItem btnAddPerson;
        /// <summary>
        /// Header card grid. StyleId only tags the control, so the view model cannot look it up by
        /// this name.
        /// </summary>
        private Grid gvComType;
        /// <summary>
        /// The only control registered in the page's name scope, under "lstCusPersons", at the end
        /// of InitializeComponent.
        /// </summary>
        private CollectionView lstCusPersons;
        private CollectionView recordView;

        public CsmDetailPage()
        {
            // Must run first: it creates CustomerDetailPage and ContactRecordPage, and the iOS
            // icon lines below would throw NullReferenceException on null fields.
            InitializeComponent();
            Init();

            // The context is set after the tree exists and flows down to both tabs and every row,
            // so bindings made in InitializeComponent only resolve from this point.
            BindingContext = _viewModel = new CsmDetailViewModel(this);

            if (Device.RuntimePlatform == Device.iOS)
            {
                CustomerDetailPage.IconImageSource = "basic.png";
                ContactRecordPage.IconImageSource = "record.png";
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS, replaces the Shell back button with a custom icon whose command moves
                // one level up the Shell route, the same as btnBack_Clicked.
                Shell.SetBackButtonBehavior(this,
                new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");

                    }),
                    IconOverride = "back.png"
                });
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Handles the Android hardware back button. With popups open it returns true at once, so
        /// the page stays, and queues removal of only the top popup. For example, two open popups
        /// take two presses before the page itself can be left.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            { //若有彈跳頁面顯示中則強迫關閉。
                // The pop is queued on the main thread so this override can return its bool
                // synchronously, without waiting for the popup animation.
                Device.BeginInvokeOnMainThread(async () =>
                {   //移除最頂層的彈跳頁面。
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                });
                return true;
            }
            return base.OnBackButtonPressed();
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // Both identical prompts must be accepted. Cancelling either one leaves the customer
            // untouched.
            if (await DisplayAlert("", "是否删除当前客户？\n删除后不可恢复！", "确定", "取消"))
            {
                if (await DisplayAlert("", "是否删除当前客户？\n删除后不可恢复！", "确定", "取消"))
                {
                    TALVITIAClient<bool> client = new TALVITIAClient<bool>("Customer");
                    // The page leaves only when the client reports true. On false it stays open
                    // and shows no message.
                    if (await client.DeleteAsync(_viewModel.CusId))
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("..");
        }

        private void Init()
        {

        }

        /// <summary>
        /// Builds by hand what XAML would declare. The header grid has a 32-unit image column, a
        /// star column and four auto rows. The image spans rows 0–1, the name sits in row 0, and
        /// row 1 holds ten tags, each visible only while its IsHas flag is true. A count tag
        /// formats its value, so BossCount 3 shows 负责人3人. Row 2 holds contact info, with Province
        /// pushed right by EndAndExpand. Row 3 overlays the send state and the action buttons. The
        /// loaders get their parentValues after their DataTemplate exists, and the list is
        /// registered by name last.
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

            // CsmDetailViewModel.LoadCusPersons looks the contact list up by name.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lstCusPersons", lstCusPersons);
        }

        /// <summary>
        /// Creates one contact-record row and is called once per realised item through
        /// ContactRecordItemTemplate. Swiping the row reveals delete and edit actions on its right.
        /// </summary>
        private View CreateContactRecordView()
        {
            var swipeView = new SwipeView
            {
                BackgroundColor = Color.FromHex("#EEEEEE")
            };

            var swipeItems = new SwipeItems();

            var deleteItem = new SwipeItemView
            {
                BackgroundColor = Color.Red,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The command comes from the nearest ancestor whose BindingContext is a
            // CsmDetailViewModel, which is the page. The parameter is the ContactRecord the row is
            // bound to, so the view model knows which record to delete.
            deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnDeleteRecord",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
            deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            deleteItem.Content = new Label
            {
                Text = "删除",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            swipeItems.Add(deleteItem);

            var editItem = new SwipeItemView
            {
                BackgroundColor = Color.LightGreen,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Same lookup as delete, but runs btnEditRecord with this row's record.
            editItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnEditRecord",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
            editItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            editItem.Content = new Label
            {
                Text = "修改",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            swipeItems.Add(editItem);

            swipeView.RightItems = swipeItems;

            // The 1-unit top margin lets the SwipeView's #EEEEEE background show through, which
            // draws a thin grey line between white rows.
            var container = new StackLayout
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 1, 0, 0),
                BackgroundColor = Color.White
            };

            var headerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(headerRow, 0);
            Grid.SetRow(headerRow, 0);
            Grid.SetColumnSpan(headerRow, 2);

            headerRow.Children.Add(new Image
            {
                Source = ImageSource.FromFile("sendrecord.png"),
                Aspect = Aspect.AspectFill,
                HeightRequest = 16,
                WidthRequest = 16
            });

            // Colour is resolved from the page's resources first, then from the application's (see
            // FindResource).
            var dateLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)FindResource("LabelTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Shows year-month-day followed by a 24-hour hour:minute time.
            dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.ContactDate), stringFormat: "{0:yyyy-MM-dd HH:mm}"));
            headerRow.Children.Add(dateLabel);

            var typeLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(typeLabel, 3);
            Grid.SetRow(typeLabel, 0);
            typeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.ContactTypeName), stringFormat: "{0}"));
            // StartAndExpand makes this label absorb the spare width, which pushes the Define2 and
            // mobile labels to the right end of the header row.
            headerRow.Children.Add(typeLabel);

            var contactsLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(contactsLabel, 2);
            Grid.SetRow(contactsLabel, 0);
            contactsLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.Define2)));
            headerRow.Children.Add(contactsLabel);

            var mobileLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)FindResource("LabelTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(mobileLabel, 0);
            Grid.SetRow(mobileLabel, 2);
            mobileLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.MobileDisplay)));
            headerRow.Children.Add(mobileLabel);

            container.Children.Add(headerRow);

            // Without NoWrap this label wraps, so long talk notes grow the row's height under the
            // single-line header.
            var notesLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(notesLabel, 0);
            Grid.SetRow(notesLabel, 1);
            Grid.SetColumnSpan(notesLabel, 4);
            notesLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.TalkNotes)));
            notesLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            // A locally set FontSize takes precedence over the value from the ListItemTextStyle
            // dynamic style, so the notes render at Micro size.
            notesLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            container.Children.Add(notesLabel);

            swipeView.Content = container;
            return swipeView;
        }

        /// <summary>
        /// Page-level resources win over application-level ones. If neither has the key, the
        /// Application.Current.Resources indexer throws KeyNotFoundException.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// 聯絡紀錄項目的資料範本。
        /// </summary>
        internal static DataTemplate ContactRecordTemplate => new DataTemplate(() =>
        {
            // Each read of this property builds a new DataTemplate. Its rows are plain labels with
            // no formatting or swipe actions, and they bind Contacts where CreateContactRecordView
            // binds Define2.
            var contactDate = new Label();
            contactDate.SetBinding(Label.TextProperty, nameof(ContactRecord.ContactDate));

            var contactTypeName = new Label();
            contactTypeName.SetBinding(Label.TextProperty, nameof(ContactRecord.ContactTypeName));

            var contacts = new Label();
            contacts.SetBinding(Label.TextProperty, nameof(ContactRecord.Contacts));

            var mobileDisplay = new Label();
            mobileDisplay.SetBinding(Label.TextProperty, nameof(ContactRecord.MobileDisplay));

            var talkNotes = new Label();
            talkNotes.SetBinding(Label.TextProperty, nameof(ContactRecord.TalkNotes));

            return new StackLayout
            {
                Children = { contactDate, contactTypeName, contacts, mobileDisplay, talkNotes }
            };
        });

        private sealed partial class CustomerPersonItemTemplate
        {
            /// <summary>
            /// Assigned by InitializeComponent right after the DataTemplate is created, in this
            /// order: template, list, persons layout, detail layout, tab page, page.
            /// </summary>
            internal object[] parentValues;
            internal CsmDetailPage root;

            /// <summary>
            /// Called by the DataTemplate for each realised person and returns a fresh tree each
            /// time. The binding context is that item from CustomerPersons. Bind returns its target
            /// so bindings can be set inside collection initializers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                T Bind<T>(T target, BindableProperty property, BindingBase binding) where T : BindableObject
                {
                    target.SetBinding(property, binding);
                    return target;
                }

                // The button's own context is the row item and its parameter is that same item,
                // while the command path is resolved on the ancestor view model. For example,
                // tapping 打电话 on the second person runs btnCall with the second person.
                Button BindCommand(Button button, string commandPath)
                {
                    button.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                    button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                    button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
                    return button;
                }

                // Row 0 is the identity line. Row 1 is the action bar, shown only while
                // IsAuthorize is true, and its delete button also needs IsManualEntry. Because the
                // row is auto-height, it takes no space when the bar is hidden.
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
                                // The mobile label uses EndAndExpand, which pins the number to the
                                // right edge after the icon, name and rank.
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

                // RGB 238,238,238 equals #EEEEEE, the page background. The white rounded Frame
                // with a 5-unit side and top margin therefore makes each person a card separated
                // by grey gaps.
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

        private sealed partial class ContactRecordItemTemplate
        {
            /// <summary>
            /// Assigned by InitializeComponent in this order: template, record list, records
            /// layout, tab page, page.
            /// </summary>
            internal object[] parentValues;
            internal CsmDetailPage root;

            internal object LoadDataTemplate()
            {
                // Depends on root having been set in the loader's initializer before the template
                // was assigned to the list. A null root would throw NullReferenceException on the
                // first realised record.
                return root.CreateContactRecordView();
            }
        }
    }
}
