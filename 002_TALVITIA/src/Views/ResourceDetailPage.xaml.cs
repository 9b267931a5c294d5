/*
 * Builds a resource detail page entirely in code and binds it to a ResourceDetailViewModel created
 * with the page itself. The top section is a white grid with the company icon, name, tag labels, a
 * contact line, and complaint and follow buttons. Below it, a CollectionView lists the persons in
 * "ResourcePersons", and each row is built by PersonItemTemplateLoader. The follow button calls
 * TALVITIAClient to follow or unfollow the resource, then flips the view model's IsCollect flag
 * and restyles the button.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using NameScope = Xamarin.Forms.Internals.NameScope;
using INameScope = Xamarin.Forms.Internals.INameScope;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourceDetailPage : ContentPage
    {
        /// <summary>
        /// The same instance serves as the page's BindingContext and as the source of the resource
        /// whose follow state btnCollect_Clicked reads and changes.
        /// </summary>
        private ResourceDetailViewModel _viewModel;
        private Grid gvComType;
        private Button btnCollect;
        private CollectionView ItemsListView;
        public ResourceDetailPage()
        {
            InitializeComponent();
            // InitializeComponent runs first and only declares binding paths such as "Title",
            // "CompanyName" and "ResourcePersons". Assigning the view model afterwards is what
            // makes those paths resolve.
            this.BindingContext = _viewModel = new ResourceDetailViewModel(this);

            // Only on iOS, the Shell back button is replaced by a command that navigates to "..",
            // one level up the Shell route, and shows back.png.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }
        /// <summary>
        /// Toggles the follow state of the current resource. If it is followed, the user must
        /// confirm, then UnCollect gets a one-element list holding ResId. If not, NewCollect gets
        /// the same list. The view model flag and button style change only when the server reports
        /// success.
        /// </summary>
        private async void btnCollect_Clicked(object sender, EventArgs e)
        {
            // The handler restyles the button that raised the event, taken from sender, rather
            // than reading the btnCollect field.
            Button btn = sender as Button;
            try
            {
                TALVITIAClient<string> client = new TALVITIAClient<string>("Resource");
                if (_viewModel.resource.IsCollect)
                {
                    if (await DisplayAlert("", "是否取消关注？取消后该客户相关信息将被删除且不可恢复", "确定", "取消"))
                    {
                        List<Guid> lstId = new List<Guid>();
                        lstId.Add(_viewModel.resource.ResId);
                        // The button stays disabled while the request is pending, so a second tap
                        // cannot send a duplicate call. It is enabled again after the await
                        // returns, or in the catch block if the call throws.
                        btn.IsEnabled = false;
                        var r = await client.UnCollect(lstId);
                        btn.IsEnabled = true;
                        // If UnCollect returns false, IsCollect and the button are left unchanged
                        // and only an error dialog is shown.
                        if (r)
                        {
                            // On success the button goes back to the red-outlined "+关注" style.
                            _viewModel.resource.IsCollect = false;
                            btn.Text = "+关注";
                            btn.TextColor = Color.FromHex("#DD492B");
                            btn.BorderColor = Color.FromHex("#DD492B");
                            btn.BackgroundColor = Color.White;
                        }
                        else
                        {
                            await DisplayAlert("", "取消关注出错，请刷新重试", "知道了");
                        }
                    }
                }
                else
                {
                    List<Guid> lstId = new List<Guid>();
                    lstId.Add(_viewModel.resource.ResId);
                    btn.IsEnabled = false;
                    var result = await client.NewCollect(lstId);
                    btn.IsEnabled = true;
                    // Success means one result per id sent. With one id, the result must be
                    // non-null with exactly one element. A null or empty result leaves the button
                    // as it was and shows no message.
                    if (result != null && result.Count() == lstId.Count)
                    {
                        // On success the button switches to the grey "已关注" style.
                        _viewModel.resource.IsCollect = true;
                        btn.Text = "已关注";
                        btn.TextColor = Color.Gray;
                        btn.BorderColor = Color.Gray;
                        btn.BackgroundColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to ExceptionHelper instead of being rethrown, because an async
                // void handler has no caller that could catch them.
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// Builds the whole view tree. The header grid has a 32-unit icon column and a star column,
        /// with four auto rows: the name (the icon spans rows 0–1), the tags, the contact line and
        /// the buttons. The list's item template is wired through
        /// PersonItemTemplateLoader.LoadDataTemplate. At the end, btnCollect is registered by name
        /// in a new NameScope on the page.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(Page.TitleProperty, "Title");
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
            btnCollect.Clicked += btnCollect_Clicked;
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
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            ItemsListView.ItemTemplate = itemTemplate;

            listLayout.Children.Add(ItemsListView);
            rootLayout.Children.Add(listLayout);

            Content = rootLayout;

            var ns = new NameScope();
            NameScope.SetNameScope(this, ns);
            ((INameScope)ns).RegisterName("btnCollect", btnCollect);
        }

        /// <summary>
        /// Builds a small grey tag label. Its visibility follows visiblePath and its text follows
        /// textPath. When stringFormat is given, the bound value replaces {0}; for example,
        /// BossCount 3 with "负责人{0}人" shows "负责人3人". A null format shows the value as bound.
        /// </summary>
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
            label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            label.SetBinding(Label.TextProperty, textPath, stringFormat: stringFormat);
            return label;
        }

        /// <summary>
        /// Builds a one-line, non-wrapping label for the contact row. The caller picks the
        /// horizontal options, so Province with EndAndExpand pushes Province and City to the right
        /// while the contact name and mobile stay on the left.
        /// </summary>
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

        private sealed partial class PersonItemTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// Set by InitializeComponent to the page that owns the list.
            /// </summary>
            internal ResourceDetailPage root;

            /// <summary>
            /// Read from the application resources on each access, not cached.
            /// </summary>
            private static Color PrimaryColor => (Color)Application.Current.Resources["Primary"];

            /// <summary>
            /// Assigned as the template's LoadTemplate, so it is called to build each item view.
            /// The result is a StackLayout wrapping a white rounded Frame. Inside the frame, a
            /// one-column grid holds the person info in row 0 and the call and SMS buttons in row
            /// 1. Each item's BindingContext is one entry of ResourcePersons.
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
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(infoLayout, 0);
                Grid.SetRow(infoLayout, 0);

                // An 18×18 user icon comes before the name, rank and mobile labels.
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
                // EndAndExpand pushes the mobile number to the right end of the info row.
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
                // The call button is shown only when the item's IsShowCall is true. The SMS button
                // below has no such binding and is always visible.
                callButton.SetBinding(VisualElement.IsVisibleProperty, "IsShowCall");
                callButton.SetBinding(BindableObject.BindingContextProperty, ".");
                callButton.SetBinding(Button.CommandParameterProperty, ".");
                // The item's context is a person, not the view model, so the binding walks up to
                // the nearest ancestor whose BindingContext is a ResourceDetailViewModel and uses
                // its btnCall. The person itself goes to the command as CommandParameter.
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
                // Resolved the same way as the call button, but uses the view model's btnSendSms
                // command.
                smsButton.SetBinding(Button.CommandProperty, new Binding("btnSendSms",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResourceDetailViewModel))));
                actionsLayout.Children.Add(smsButton);

                grid.Children.Add(actionsLayout);

                // The margin leaves 5 units on the left, top and right and none below, so stacked
                // items are separated only by their top margins.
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

        #region 联系人模板

        /// <summary>
        /// 紧要人员列表项模板
        /// </summary>
        /// <returns></returns>
        private static DataTemplate CreatePersonTemplate()
        {
            // Builds a simpler ViewCell-based template: labels for name, rank and mobile, plus a
            // switch toggled by IsShowCall. The paths use nameof, so renaming a ResourcePerson
            // property breaks the build instead of silently breaking the binding.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.PersonDisplay));

                var rankLabel = new Label();
                rankLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.Rank));

                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, nameof(ResourcePerson.MobileDisplay));

                var callSwitch = new Switch();
                callSwitch.SetBinding(Switch.IsToggledProperty, nameof(ResourcePerson.IsShowCall));

                var views = new View[] { nameLabel, rankLabel, mobileLabel, callSwitch };
                foreach (var view in views)
                {
                    var tap = new TapGestureRecognizer();
                    // Each view gets its own tap recognizer, with the bound item as its
                    // CommandParameter.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    view.GestureRecognizers.Add(tap);
                }

                // The same four views, in the same order, are laid out in one horizontal row.
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var view in views)
                    layout.Children.Add(view);

                return new ViewCell { View = layout };
            });
        }

        #endregion
    }
}
