/*
 * Shows one send plan's detail to an audit supervisor, lets them approve or reject it on the
 * server, and opens the plan's product page. The constructor builds the list's item template in
 * code and hands the page to the view model, which holds the current plan (_sendPlan) and loads
 * its child rows. The approve and reject handlers both send the plan id and a typed opinion
 * through the typed client. An empty reply is treated as success and triggers a plan reload; any
 * other reply is shown as a failure message.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Core;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    /// <summary>
    /// 配送计划详情页（稽查主管）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanDetailAuditPage : ContentPage
    {
        /// <summary>
        /// Created with a reference to this page; it also serves as the BindingContext that the
        /// item template's tap command resolves against.
        /// </summary>
        private SendPlanDetailAuditViewModel _viewModel;
        /// <summary>
        /// Client for the SendPlan resource; both approval actions post through it.
        /// </summary>
        private TALVITIAClient<SendPlan> _client;
        public SendPlanDetailAuditPage()
        {
            InitializeComponent();
            // Set before BindingContext is assigned, so every row the list creates uses the
            // code-built template.
            ItemsListView.ItemTemplate = CreateSendPlanChildTemplate();

            BindingContext = _viewModel = new SendPlanDetailAuditViewModel(this);
            _client = new TALVITIAClient<SendPlan>(nameof(SendPlan));

            // Only iOS gets a custom back button with its own icon; its command pops one level of
            // the Shell stack via "..".
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }

        }

        /// <summary>
        /// Disabling the list blocks further scrolling input while more data loads. A threshold of
        /// -1 stops the event from firing again until the view model resets it.
        /// </summary>
        void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            ItemsListView.IsEnabled = false;

            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        /// <summary>
        /// Approval flow: the supervisor confirms or edits the SMS text, and that text is sent as
        /// the approval opinion.
        /// </summary>
        async void btnAgree_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            // The prompt is prefilled with the plan's message text and limited to 104 characters;
            // a cancel returns null.
            string answer = await this.DisplayPromptAsync("", "请确认短信内容：", "确定", "取消", null, 104, null, currentSendPlan.MessageText);
            // Nothing is posted when the prompt is cancelled or the text is cleared. The request
            // is also dropped when the typed text equals the cancel caption.
            if (string.IsNullOrEmpty(answer)) return;
            if (answer == "取消") return;

            try
            {
                // An empty reply string means the server accepted the approval, so the plan is
                // reloaded to show its new state. Any other text is the server's error, shown
                // after the failure heading.
                var reply = await _client.DoPostString("DoAgree", new Dictionary<string, string> { { "id", currentSendPlan.PlanId.ToString() }, { "opinion", answer } });
                if (string.IsNullOrEmpty(reply))
                    await this._viewModel.LoadSendPlan();
                else
                    await this.DisplayAlert("", "审批失败！\n" + reply, "知道了");
            }
            catch (Exception ex)
            {
                // Network or server exceptions are handed to the shared handler instead of
                // crashing the async void handler.
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Rejection flow: mirrors approval, but the opinion is a reason the supervisor must type.
        /// </summary>
        async void btnDisagree_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            // Starts empty with a 100-character limit; because empty input returns below, a reason
            // is mandatory.
            string answer = await this.DisplayPromptAsync("", "请输入审批不通过原因：", "确定", "取消", null, 100, null, "");
            if (string.IsNullOrEmpty(answer)) return;
            if (answer == "取消") return;

            try
            {
                // Same contract as approval: empty reply means success and triggers a reload;
                // otherwise the reply is shown as the error.
                var reply = await _client.DoPostString("DoDisagree", new Dictionary<string, string> { { "id", currentSendPlan.PlanId.ToString() }, { "opinion", answer } });
                if (string.IsNullOrEmpty(reply))
                    await this._viewModel.LoadSendPlan();
                else
                    await this.DisplayAlert("", "审批失败！" + reply, "知道了");
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        /// <summary>
        /// Navigates to the product of the current plan. Example: ProductId 17 gives the route
        /// "ProductDetailPage?ProductId=17&amp;FuncId=MA030102".
        /// </summary>
        async void btnShowProduct_Clicked(object sender, EventArgs e)
        {
            var currentSendPlan = _viewModel._sendPlan;

            var uri = $"{nameof(ProductDetailPage)}?ProductId={currentSendPlan.ProductId}&FuncId=MA030102";
            await Shell.Current.GoToAsync(uri);
        }

        /// <summary>
        /// 配送计划明细的列表项模板
        /// </summary>
        private static DataTemplate CreateSendPlanChildTemplate()
        {
            // The factory runs once per realized row, so every row gets its own controls and tap
            // recognizer.
            return new DataTemplate(CreateSendPlanChildItem);
        }

        private static object CreateSendPlanChildItem()
        {
            // The light grey root shows through the card's 1-unit bottom margin, drawing a
            // separator line between rows.
            var root = new StackLayout
            {
                BackgroundColor = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1d)
            };

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is looked up on the nearest ancestor whose BindingContext is
            // SendPlanDetailAuditViewModel, because a row's own context is the child item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ItemTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendPlanDetailAuditViewModel))));
            // The "." path passes the row's bound item itself as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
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

            // Bound to CusName of the row's item, shown beside the customer icon.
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

            // Captions share one small size, and their colour comes from the page resources.
            Label CreateCaption(string text, LayoutOptions horizontalOptions)
            {
                var caption = new Label
                {
                    Text = text,
                    FontSize = 11d,
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center
                };
                // A dynamic resource keeps the caption colour in step if the "LabelTextColor"
                // resource changes at runtime.
                caption.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                return caption;
            }

            // Builds the value label that follows each caption, bound to the given property path
            // of the row item.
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

            // Caption and count alternate in pairs. Delivered, clicked and authorized counts are
            // green, and failures are orange.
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
            // EndAndExpand takes the remaining width, pushing the clicked and authorized pairs to
            // the right edge.
            counts.Children.Add(CreateCaption("点击", LayoutOptions.EndAndExpand));
            counts.Children.Add(CreateCount("ClickedCount", Color.Green, LayoutOptions.End));
            counts.Children.Add(CreateCaption("授权", LayoutOptions.End));
            counts.Children.Add(CreateCount("AgreeCount", Color.Green, LayoutOptions.End));

            card.Children.Add(counts);
            root.Children.Add(card);
            return root;
        }

		private DataTemplate sendPlanChildTemplate;

		/// <summary>发送计划明细行模板</summary>
		private DataTemplate SendPlanChildTemplate
		{
			get
			{
				if (sendPlanChildTemplate == null)
				{
					sendPlanChildTemplate = new DataTemplate(() =>
					{
						string[] paths =
						{
							nameof(SendPlanChild.CusName),
							nameof(SendPlanChild.PersonCount),
							nameof(SendPlanChild.WaitCount),
							nameof(SendPlanChild.SendCount),
							nameof(SendPlanChild.ArriveCount),
							nameof(SendPlanChild.FailCount),
							nameof(SendPlanChild.ClickedCount),
							nameof(SendPlanChild.AgreeCount)
						};

						var grid = new Grid();
						for (int i = 0; i < paths.Length; i++)
						{
							grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
							var label = new Label();
							label.SetBinding(Label.TextProperty, new Binding(paths[i]));
							Grid.SetColumn(label, i);
							grid.Children.Add(label);
						}
						return grid;
					});
				}
				return sendPlanChildTemplate;
			}
		}
    }
}
