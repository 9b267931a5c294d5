/*
 * Builds a detail page for one send plan entirely in code: a header bound to plan fields and
 * counters, an incrementally loaded list of per-customer rows, and a bar of plan action buttons.
 * The parameterless constructor creates a SendPlanDetailViewModel from this page, uses it as the
 * binding context and keeps it in _viewModel, next to a client for "SendPlan". Each action handler
 * reads _viewModel._sendPlan, asks for confirmation, and posts the plan id through _client. It
 * then either reloads the plan through the view model or shows the server reply. Scrolling near
 * the end of the list hands paging to the view model's LoadData.
 */
using TALVITIA.ViewModels;
using TALVITIA.Models;

using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;
using TALVITIA.Services;

namespace TALVITIA.Views
{
    public partial class SendPlanDetailPage : ContentPage
    {
        /// <summary>
        /// The click and scroll handlers reach the current plan and the paging state through this
        /// field.
        /// </summary>
        SendPlanDetailViewModel _viewModel;

        /// <summary>
        /// Each action posts an action name, such as DoStop, together with the plan id through this
        /// client.
        /// </summary>
        TALVITIAClient<TALVITIA.Models.SendPlan> _client;

        /// <summary>
        /// These are kept as fields so that InitializeComponent can attach the Clicked handlers.
        /// The four bottom buttons take their visibility from the IsDefine1 to IsDefine4 bindings.
        /// </summary>
        Button btnShowProduct, btnStop, btnContinue, btnNullify, btnDelete;
        CollectionView ItemsListView;

        public SendPlanDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new SendPlanDetailViewModel(this);

            _client = new TALVITIAClient<TALVITIA.Models.SendPlan>("SendPlan");

            // The Shell back button is replaced only on iOS, with a command that navigates one
            // level up and uses a custom icon.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    })
                    ,
                    IconOverride = "back.png"
                });
            }
        }

        public SendPlanDetailPage(SendPlanDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        /// <summary>
        /// Builds the tree from top to bottom inside one StackLayout: a white header grid, a
        /// customer-count line, the item list and the bottom button bar. Header rows 0 to 4 hold
        /// the title line, the counters, the message frame, the product button and the audit text,
        /// and each spans all four equal star columns. LabelTextColor is read from the resources
        /// once here. The name scope is registered last, after the list exists, so a lookup of
        /// "ItemsListView" finds this instance.
        /// </summary>
        private void InitializeComponent() {
            Color pageBackground = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1d);
            Color labelTextColor = (Color)Application.Current.Resources["LabelTextColor"];
            double smallLabel = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            double microLabel = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            double smallButton = Device.GetNamedSize(NamedSize.Small, typeof(Button));
            double microButton = Device.GetNamedSize(NamedSize.Micro, typeof(Button));

            this.BackgroundColor = pageBackground;
            this.SetBinding(Page.TitleProperty, new Binding("Title"));
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Shell.SetTabBarIsVisible(this, false);

            StackLayout rootLayout = new StackLayout {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                Spacing = 2d,
                BackgroundColor = pageBackground,
                VerticalOptions = LayoutOptions.Fill
            };

            Grid headerGrid = new Grid {
                Padding = new Thickness(15d),
                Margin = new Thickness(0d),
                BackgroundColor = Color.White
            };
            for (int column = 0; column < 4; column++) {
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            }
            for (int row = 0; row < 5; row++) {
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            StackLayout titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(titleLayout, 0);
            Grid.SetRow(titleLayout, 0);
            Grid.SetColumnSpan(titleLayout, 4);

            Image statusImage = new Image {
                Aspect = Aspect.AspectFit,
                HeightRequest = 20d,
                WidthRequest = 20d
            };
            statusImage.SetBinding(Image.SourceProperty, new Binding("Define3"));
            titleLayout.Children.Add(statusImage);

            Label nameLabel = new Label {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = smallLabel
            };
            Grid.SetColumn(nameLabel, 0);
            Grid.SetRow(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Define2"));
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("Define5"));
            titleLayout.Children.Add(nameLabel);

            Label dateLabel = new Label {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = labelTextColor,
                FontSize = smallLabel
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "{0:d}"));
            titleLayout.Children.Add(dateLabel);
            headerGrid.Children.Add(titleLayout);

            StackLayout countLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(countLayout, 0);
            Grid.SetRow(countLayout, 1);
            Grid.SetColumnSpan(countLayout, 4);

            countLayout.Children.Add(CreateCaptionLabel("共", labelTextColor, microLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCountLabel("PlanCount", Color.Black, smallLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCaptionLabel("待发", labelTextColor, microLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCountLabel("WaitCount", Color.Black, smallLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCaptionLabel("已发", labelTextColor, microLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCountLabel("SendCount", Color.Black, smallLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCaptionLabel("送达", labelTextColor, microLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCountLabel("ArriveCount", Color.Green, smallLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCaptionLabel("失败", labelTextColor, microLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCountLabel("FailCount", Color.Orange, smallLabel, LayoutOptions.Start));
            countLayout.Children.Add(CreateCaptionLabel("点击", labelTextColor, microLabel, LayoutOptions.EndAndExpand));
            countLayout.Children.Add(CreateCountLabel("ClickedCount", Color.Green, smallLabel, LayoutOptions.End));
            headerGrid.Children.Add(countLayout);

            Frame messageFrame = new Frame {
                BorderColor = pageBackground,
                BackgroundColor = new Color(1d, 1d, 0.9411764740943909, 1d),
                Padding = new Thickness(10d),
                CornerRadius = 8f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(messageFrame, 0);
            Grid.SetRow(messageFrame, 2);
            Grid.SetColumnSpan(messageFrame, 4);

            Label messageLabel = new Label {
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 15d
            };
            messageLabel.SetBinding(Label.TextProperty, new Binding("MessageText", BindingMode.TwoWay));
            messageFrame.Content = messageLabel;
            headerGrid.Children.Add(messageFrame);

            btnShowProduct = new Button {
                Text = "查看广告",
                CornerRadius = 23,
                HeightRequest = 40d,
                BackgroundColor = new Color(1d, 0.95686274766922, 0.8823529481887817, 1d),
                TextColor = Color.Black,
                FontSize = smallButton
            };
            Grid.SetColumn(btnShowProduct, 0);
            Grid.SetRow(btnShowProduct, 3);
            Grid.SetColumnSpan(btnShowProduct, 4);
            btnShowProduct.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            btnShowProduct.Clicked += this.btnShowProduct_Clicked;
            headerGrid.Children.Add(btnShowProduct);

            Label auditLabel = new Label { TextColor = Color.Green };
            Grid.SetColumn(auditLabel, 0);
            Grid.SetRow(auditLabel, 4);
            Grid.SetColumnSpan(auditLabel, 4);
            auditLabel.SetBinding(Label.TextProperty, new Binding("AuditOpinion"));
            auditLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            auditLabel.FontSize = microLabel;
            headerGrid.Children.Add(auditLabel);
            rootLayout.Children.Add(headerGrid);

            Label customerCountLabel = new Label {
                Padding = new Thickness(10d, 2d, 10d, 2d),
                FontSize = microLabel,
                TextColor = labelTextColor
            };
            customerCountLabel.SetBinding(Label.TextProperty, new Binding("SendCustomerCountMsg"));
            rootLayout.Children.Add(customerCountLabel);

            ItemsListView = new CollectionView {
                Margin = new Thickness(0d),
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.White
            };
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items"));
            ItemsListView.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding("RemainingItemsThreshold"));
            ItemsListView.RemainingItemsThresholdReached += this.ItemsListView_RemainingItemsThresholdReached;

            DataTemplate itemTemplate = new DataTemplate();
            ItemTemplateLoader itemTemplateLoader = new ItemTemplateLoader();
            itemTemplateLoader.parentValues = new object[] { itemTemplate, ItemsListView, rootLayout, this };
            itemTemplateLoader.root = this;
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            ItemsListView.ItemTemplate = itemTemplate;
            rootLayout.Children.Add(ItemsListView);

            StackLayout buttonLayout = new StackLayout {
                BackgroundColor = Color.White,
                Spacing = 15d,
                Padding = new Thickness(15d),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnStop = CreateActionButton("暂停", "IsDefine1", microButton);
            btnStop.Clicked += this.btnStop_Clicked;
            buttonLayout.Children.Add(btnStop);

            btnContinue = CreateActionButton("继续", "IsDefine2", microButton);
            btnContinue.Clicked += this.btnContinue_Clicked;
            buttonLayout.Children.Add(btnContinue);

            btnNullify = CreateActionButton("作废", "IsDefine3", microButton);
            btnNullify.Clicked += this.btnNullify_Clicked;
            buttonLayout.Children.Add(btnNullify);

            btnDelete = CreateActionButton("删除", "IsDefine4", microButton);
            btnDelete.Clicked += this.btnDelete_Clicked;
            buttonLayout.Children.Add(btnDelete);

            rootLayout.Children.Add(buttonLayout);
            this.Content = rootLayout;

            // SendPlanDetailViewModel.LoadData looks the list up by name.
            var ns = new NameScope();
            NameScope.SetNameScope(this, ns);
            ((INameScope)ns).RegisterName("ItemsListView", ItemsListView);
        }

        /// <summary>
        /// Fixed caption text placed between the bound counters so that each number is labelled.
        /// </summary>
        private static Label CreateCaptionLabel(string text, Color textColor, double fontSize, LayoutOptions horizontalOptions) {
            return new Label {
                Text = text,
                TextColor = textColor,
                FontSize = fontSize,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// The text is bound to path on the inherited binding context, so the label shows whatever
        /// that property holds, for example PlanCount.
        /// </summary>
        private static Label CreateCountLabel(string path, Color textColor, double fontSize, LayoutOptions horizontalOptions) {
            Label label = new Label {
                TextColor = textColor,
                FontSize = fontSize,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        /// <summary>
        /// Every action button shares one shape. The visibilityPath binding lets the view model
        /// decide which actions appear for the current plan state.
        /// </summary>
        private static Button CreateActionButton(string text, string visibilityPath, double fontSize) {
            Button button = new Button {
                Text = text,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = fontSize,
                HeightRequest = 40d
            };
            button.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
            // Binding to "." keeps the button's context equal to the context it inherits from the
            // page.
            button.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            return button;
        }

        /// <summary>
        /// Runs only after confirmation. The code treats an empty reply as success and any other
        /// text as the failure reason.
        /// </summary>
        private async void btnDelete_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否删除当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string reply = await _client.DoPostString("DoDelete", paras);

                if (reply == "")
                {
                    // After a successful delete the page shows a notice and then leaves, instead
                    // of reloading the plan.
                    await DisplayAlert("", "删除成功！", "知道了");
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    await DisplayAlert("", "删除失败：" + reply, "知道了");
                }

            }
        }

        /// <summary>
        /// A successful stop reloads the plan, so the header and the IsDefine visibility flags show
        /// the new state.
        /// </summary>
        private async void btnStop_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否暂停当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string reply = await _client.DoPostString("DoStop", paras);

                if (reply == "")
                {
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "暂停失败！" + reply, "知道了");
                }

            }
        }

        /// <summary>
        /// Follows the same confirm, post and reload pattern as stop, with the DoContinue action.
        /// </summary>
        private async void btnContinue_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("", "是否继续运行当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string reply = await _client.DoPostString("DoContinue", paras);

                if (reply == "")
                {
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "继续失败！" + reply, "知道了");
                }

            }
        }

        /// <summary>
        /// Follows the same pattern with DoNullify. Unlike the other confirmations, this dialog
        /// passes a title.
        /// </summary>
        private async void btnNullify_Clicked(object sender, System.EventArgs e)
        {
            var plan = _viewModel._sendPlan;
            //提示
            if (await DisplayAlert("销售通", "是否作废当前计划？", "确定", "取消"))
            {
                var paras = new Dictionary<string, string>() {
                    { "id", plan.PlanId.ToString() } };
                string reply = await _client.DoPostString("DoNullify", paras);

                if (reply == "")
                {
                    await _viewModel.LoadSendPlan();
                }
                else
                {
                    await DisplayAlert("", "停用失败！" + reply, "知道了");
                }

            }
        }

        /// <summary>
        /// Disabling the list and setting the threshold to -1, which turns the threshold event off
        /// in Xamarin.Forms, stops further scrolling from starting overlapping LoadData calls while
        /// a page is loading.
        /// </summary>
        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            ItemsListView.IsEnabled = false;
            _viewModel.RemainingItemsThreshold = -1;

            _viewModel.LoadData();
        }

        private async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            var plan = _viewModel._sendPlan;

            // For ProductId 42 the route becomes "ProductDetailPage?ProductId=42&FuncId=MA030102",
            // and Shell passes the query values to the target page.
            string url = $"{nameof(ProductDetailPage)}?ProductId={plan.ProductId}&FuncId=MA030102";
            await Shell.Current.GoToAsync(url);
        }

        /// <summary>
        /// The CollectionView calls LoadDataTemplate whenever it needs a new item view. Each call
        /// therefore builds a fresh tree whose bindings resolve against one item.
        /// </summary>
        private sealed class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal SendPlanDetailPage root;

            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    BackgroundColor = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1)
                };

                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command is found by walking up to the nearest ancestor whose binding context
                // is a SendPlanDetailViewModel and binding to its ItemTapped. The next binding
                // passes the tapped item itself as the parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ItemTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanDetailViewModel))));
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
                Grid.SetColumn(nameLabel, 0);
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 3);
                nameLabel.SetBinding(Label.TextProperty, "CusName");
                header.Children.Add(nameLabel);
                card.Children.Add(header);

                // The item counters mirror the header counters, but their first value is
                // PersonCount instead of PlanCount.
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
                // A dynamic resource makes the caption colour follow changes to LabelTextColor.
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
                // This is a plain path binding against the item, so a missing property leaves the
                // label empty.
                label.SetBinding(Label.TextProperty, path);
                return label;
            }
        }
    }
}
