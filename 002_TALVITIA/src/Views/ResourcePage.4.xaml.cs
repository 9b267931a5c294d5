using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : ContentPage
    {
        /// <summary>
        /// Builds the item template for the lead list. The factory runs once per realized cell, so
        /// every control, binding and handler below is created fresh for each card and never shared
        /// between cards.
        /// </summary>
        private DataTemplate CreateResourceTemplate()
        {
            // 添加DataTemplate
            return new DataTemplate(() =>
            {
                var gridLayout = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 5,
                    StyleId = "gvComType"
                };
                // The layout is two columns (a fixed logo column and a star column for the text)
                // and four auto-height rows: name, tags and counts, contacts, and buttons.
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var imgCompany = new Image()
                {
                    Source = "company.png",
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest =32
                };
                Grid.SetColumn(imgCompany, 0);
                Grid.SetRow(imgCompany, 0);
                // The logo spans the name and tag rows and stays in the 36-unit first column, with
                // a 32-unit width that leaves a little margin. Rows 2 and 3 span both columns, so
                // contacts and buttons start under the logo.
                Grid.SetRowSpan(imgCompany, 2);
                gridLayout.Children.Add(imgCompany);

                var lblCompnayName = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))  //小号字体
                };
                Grid.SetColumn(lblCompnayName, 1);
                Grid.SetRow(lblCompnayName, 0);
                lblCompnayName.SetBinding(Label.TextProperty, "CompanyName");
                gridLayout.Children.Add(lblCompnayName);

                //视图-标签
                var stackLayoutTags = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(stackLayoutTags, 1);
                Grid.SetRow(stackLayoutTags, 1);
                // Tags 1 to 6 are fixed slots. Each slot is hidden when its IsHasTagN flag is
                // false, so a lead with fewer tags leaves no empty grey boxes, and any tag beyond
                // the sixth is never shown.
                var lable1 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable1.SetBinding(Label.TextProperty, "Tag1");
                lable1.SetBinding(Label.IsVisibleProperty, "IsHasTag1");
                stackLayoutTags.Children.Add(lable1);

                var lable2 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable2.SetBinding(Label.TextProperty, "Tag2");
                lable2.SetBinding(Label.IsVisibleProperty, "IsHasTag2");
                stackLayoutTags.Children.Add(lable2);

                var lable3 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable3.SetBinding(Label.TextProperty, "Tag3");
                lable3.SetBinding(Label.IsVisibleProperty, "IsHasTag3");
                stackLayoutTags.Children.Add(lable3);

                var lable4 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable4.SetBinding(Label.TextProperty, "Tag4");
                lable4.SetBinding(Label.IsVisibleProperty, "IsHasTag4");
                stackLayoutTags.Children.Add(lable4);

                var lable5 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable5.SetBinding(Label.TextProperty, "Tag5");
                lable5.SetBinding(Label.IsVisibleProperty, "IsHasTag5");
                stackLayoutTags.Children.Add(lable5);

                var lable6 = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE")
                };
                lable6.SetBinding(Label.TextProperty, "Tag6");
                lable6.SetBinding(Label.IsVisibleProperty, "IsHasTag6");
                stackLayoutTags.Children.Add(lable6);
                gridLayout.Children.Add(stackLayoutTags);

                //负责人
                var lblBossCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblBossCount.SetBinding(Label.IsVisibleProperty, "IsHasBoss");
                // The string format wraps the count in "负责人{0}人". The label is shown only when
                // IsHasBoss is true, so a zero count can still appear if that flag and BossCount
                // disagree.
                lblBossCount.SetBinding(Label.TextProperty, new Binding("BossCount", stringFormat: "负责人{0}人"));
                //采购
                var lblBuyerCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblBuyerCount.SetBinding(Label.IsVisibleProperty, "IsHasBuyer");
                lblBuyerCount.SetBinding(Label.TextProperty, new Binding("BuyerCount", stringFormat: "采购{0}人"));
                //销售
                var lblSalesCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblSalesCount.SetBinding(Label.IsVisibleProperty, "IsHasSales");
                lblSalesCount.SetBinding(Label.TextProperty, new Binding("SalesCount", stringFormat: "销售{0}人"));
                //其他
                var lblOtherCount = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                lblOtherCount.SetBinding(Label.IsVisibleProperty, "IsHasOther");
                lblOtherCount.SetBinding(Label.TextProperty, new Binding("OtherCount", stringFormat: "其他{0}人"));
                // The role counts go into the same horizontal row as the tags, after them, in the
                // order owners, buyers, sales, others. The row does not wrap, so a card with many
                // tags and counts can run past the card's width.
                stackLayoutTags.Children.Add(lblBossCount);
                stackLayoutTags.Children.Add(lblBuyerCount);
                stackLayoutTags.Children.Add(lblSalesCount);
                stackLayoutTags.Children.Add(lblOtherCount);

                #region 联系人
                // Contact and phone labels use NoWrap, so long values are clipped or run on
                // instead of growing the row's height.
                var lblContacts = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13
                };
                lblContacts.SetBinding(Label.TextProperty, "ContactsDisplay");

                //把联系人的名字、职位和手机号都装到一个StackLayout中
                var stackLayoutContacts = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(stackLayoutContacts, 2);
                Grid.SetColumn(stackLayoutContacts, 0);
                Grid.SetColumnSpan(stackLayoutContacts, 2);
                //phone
                var lblMobile = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13
                };
                lblMobile.SetBinding(Label.TextProperty, "MobileDisplay");
                //province
                var lblProvice = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13,
                };
                lblProvice.SetBinding(Label.TextProperty, "Province");
                //city
                var lblCity = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["LabelTextColor"],
                    FontSize = 13,
                };
                lblCity.SetBinding(Label.TextProperty, "City");
                stackLayoutContacts.Children.Add(lblContacts);
                stackLayoutContacts.Children.Add(lblMobile);
                stackLayoutContacts.Children.Add(lblProvice);
                stackLayoutContacts.Children.Add(lblCity);

                gridLayout.Children.Add(stackLayoutContacts);
                #endregion


                /* 操作按钮 */
                var stackLayoutButtons = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.Center,
                    Margin =new Thickness(0,5,0,0)
                };
                Grid.SetRow(stackLayoutButtons, 3);
                Grid.SetColumn(stackLayoutButtons, 0);
                Grid.SetColumnSpan(stackLayoutButtons, 2);

                //关注
                var btnFollow = new Button()
                {
                    Text = "+关注",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                // Inside a StackLayout these Grid attached values are ignored. Only the row and
                // span set on stackLayoutButtons affect where the buttons appear.
                Grid.SetColumn(btnFollow, 0);
                Grid.SetRow(btnFollow, 3);
                Grid.SetColumnSpan(btnFollow, 2);
                // The handler is attached before the binding context is bound, so it also runs for
                // the first context the button receives, not only for later ones.
                btnFollow.BindingContextChanged += Button_BindingContextChanged;
                // Binding the button's context to "." gives the handler the same lead object the
                // card shows.
                btnFollow.SetBinding(Button.BindingContextProperty, ".");
                btnFollow.IsEnabled = true;// 设置为可用状态
                btnFollow.BackgroundColor = Color.White;
                // The follow button uses a Clicked handler instead of a view-model command, so
                // follow behaviour lives in the page rather than in ResourceViewModel.
                btnFollow.Clicked += Button_Clicked;
                stackLayoutButtons.Children.Add(btnFollow);

                //打电话
                var btnPhone = new Button()
                {
                    Text = "打电话",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                Grid.SetColumn(btnPhone, 0);
                Grid.SetRow(btnPhone, 3);
                Grid.SetColumnSpan(btnPhone, 2);
                btnPhone.SetBinding(Button.BindingContextProperty, ".");
                btnPhone.IsEnabled = true;// 设置为可用状态
                btnPhone.BackgroundColor = Color.White;
                // The command is looked up on the nearest ancestor whose binding context is a
                // ResourceViewModel, not on the item, because the item's binding context is the
                // lead itself. If no such ancestor exists, the binding stays unresolved and the
                // button does nothing.
                btnPhone.SetBinding(Button.CommandProperty, new Binding("btnCall", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestor,
                    ancestorType: typeof(ResourceViewModel))));
                // Visibility comes from the view model, so the call button is shown or hidden for
                // all cards at once rather than per lead.
                btnPhone.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowCall", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestor,
                    ancestorType: typeof(ResourceViewModel))));
                // The parameter is the whole lead item ("."), so the view model's call command
                // receives the lead rather than a bare number.
                btnPhone.SetBinding(Button.CommandParameterProperty, new Binding(path: "."));
                stackLayoutButtons.Children.Add(btnPhone);

                /* 发短信 */
                var btnSms = new Button()
                {
                    Text = "发短信",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    WidthRequest = 65,
                    HeightRequest = 30,
                    BorderWidth = 1,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2),
                };
                Grid.SetColumn(btnSms, 0);
                Grid.SetRow(btnSms, 3);
                Grid.SetColumnSpan(btnSms, 2);
                btnSms.SetBinding(Button.BindingContextProperty, new Binding(path: "."));
                btnSms.IsEnabled = true;// 设置为可用状态
                btnSms.BackgroundColor = Color.White;
                btnSms.SetBinding(Button.CommandParameterProperty, new Binding(path: "."));
                // Like the call button, the command comes from the ancestor view model and the
                // parameter is the current lead. Unlike the call button, this one has no
                // visibility binding, so it is always shown.
                btnSms.SetBinding(Button.CommandProperty, new Binding("btnSendSms", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestor,
                    ancestorType: typeof(ResourceViewModel))));
                stackLayoutButtons.Children.Add(btnSms);

                // 添加相应的视图元素到Grid中
                gridLayout.Children.Add(stackLayoutButtons);

                var tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // Tapping anywhere on the frame runs the view model's ItemTapped command, with the
                // tapped lead as the parameter. The buttons sit inside the frame, so they are
                // placed over the same area that takes the tap.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped", source: new RelativeBindingSource(
                    mode: RelativeBindingSourceMode.FindAncestor,
                    ancestorType: typeof(ResourceViewModel)))); // 绑定ViewModel中的Command
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".")); // 绑定当前项数据

                // 创建一个Frame来包裹Grid
                var frame = new Frame
                {
                    Margin = new Thickness(6, 6, 6, 0),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 8,
                    Padding = new Thickness(16),
                    HasShadow = false,
                    GestureRecognizers =
                    {
                        tapGesture
                    }
                };
                frame.Content = gridLayout;

                // 创建一个独立的StackLayout来包装Grid和Frame
                var stack = new StackLayout();

                // The name scope is set on the outer stack so that "gvComType" resolves to this
                // card's own grid. Each card gets its own scope, so the same name can be
                // registered in every cell without clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(stack, nameScope);
                ((INameScope)nameScope).RegisterName("gvComType", gridLayout);

                // 将Frame添加到StackLayout中
                stack.Children.Add(frame);

                // 为StackLayout设置背景颜色
                stack.BackgroundColor = Color.FromRgb(238, 238, 238);

                // 返回包装了Grid的StackLayout
                return stack;
            });
        }
    }
}
