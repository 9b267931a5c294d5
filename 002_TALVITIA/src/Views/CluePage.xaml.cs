/*
 * Code-behind for a Xamarin.Forms page that lists customers, with loading and commands held by a
 * ClueViewModel that the constructor creates with the page passed in. Pull-to-refresh and the
 * list's remaining-items event follow the same steps: disable the refresh view and the list, set
 * the view model's RemainingItemsThreshold to -1, then hand loading to the view model. Selection
 * changes show or hide a button panel. Row buttons pass their row's Customer to view model
 * commands. A builder creates the customer row template in code.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;

namespace TALVITIA.Views
{
    /// <summary>
    /// Content Page - CluePage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CluePage : ContentPage
    {
        #region 自定义变量

        //首次进入页面进行查询操作
        bool isFirst = true;

        public static CluePage cluePage;

        #endregion


        /// <summary>
        /// The same instance is the BindingContext, so bindings and these handlers share its state.
        /// </summary>
        ClueViewModel _viewModel;
        public CluePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ClueViewModel(this);
            // On iOS only, Shell's back button is replaced by one that navigates "..", one level
            // up the Shell route, and shows back.png.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }
        private void refClue_Refreshing(object sender, EventArgs e)
        {
            // With both controls disabled, no second refresh or scroll-triggered load can start
            // while this one runs.
            refClue.IsEnabled = false;
            lstClue.IsEnabled = false;

            // Xamarin.Forms uses -1 to switch off threshold events, so if this property is bound
            // to the list, scrolling cannot trigger a load during this refresh.
            _viewModel.RemainingItemsThreshold = -1;

            // This call is not awaited, so the handler returns while loading continues.
            _viewModel.ExecuteLoadItemsCommand();

        }

        /// <summary>
        /// As an async void handler, an exception from LoadData is not caught here.
        /// </summary>
        private async void lstClue_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refClue.IsEnabled = false;
            lstClue.IsEnabled = false;

            _viewModel.RemainingItemsThreshold = -1;

            await _viewModel.LoadData();
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
           
        }

        private void lstClue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The panel is shown only while at least one item is selected, and a null or empty
            // selection hides it.
            if (lstClue.SelectedItems != null && lstClue.SelectedItems.Count > 0)
            {
                slButton.IsVisible = true;
               
            }
            else
            {
                slButton.IsVisible = false;
            }
        }

        /// <summary>
        /// If the sender is not a Button or its context is not a Customer, null is passed to the
        /// command.
        /// </summary>
        private void sendMsg_Clicked(object sender, EventArgs e)
        {
            // The row button's BindingContext is the customer of its row.
            _viewModel.btnSendSms.Execute((sender as Button)?.BindingContext as Customer);
        }

        private void call_Clicked(object sender, EventArgs e)
        {
            // Works like the SMS button: the row's Customer, or null, goes to the view model's
            // call command.
            _viewModel.btnCall.Execute((sender as Button)?.BindingContext as Customer);
        }

        private void checkAddress_Clicked(object sender, EventArgs e)
        {
        }

        #region 区域查询
        /// <summary>
        /// 省市输入框修改时的实时检索数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 时间:2019-12-02.
        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion


        #region 税号检索
        /// <summary>
        /// 点击检索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 时间:2019-11-07.
        async void btn_search_Clicked(object sender, EventArgs e)
        {
            // The task is already completed, so the handler finishes synchronously.
            await Task.CompletedTask;
        }
        #endregion

        #region 列表模板

        /// <summary>
        /// 客户列表项模板 绑定客户资料
        /// </summary>
        /// <returns></returns>
        private DataTemplate CreateCustomerTemplate()
        {
            // The factory runs for each realized row, so each row gets its own controls, bound to
            // that row's item.
            return new DataTemplate(() =>
            {
                StackLayout root = new StackLayout { Padding = new Thickness(10, 5) };

                //点击项 传递客户对象
                TapGestureRecognizer tap = new TapGestureRecognizer();
                // The "." path binds the parameter to the row's whole item, not to one of its
                // properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                root.GestureRecognizers.Add(tap);

                //客户名称与状态
                Label lab_name = new Label { FontAttributes = FontAttributes.Bold };
                lab_name.SetBinding(Label.TextProperty, "CusName");

                Label lab_state = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                lab_state.SetBinding(Label.TextProperty, "SendState");

                root.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { lab_name, lab_state }
                });

                //标签
                StackLayout tags = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Builds six labels, Tag1 to Tag6, each shown only when its matching IsHasTag1 to
                // IsHasTag6 is true.
                for (int i = 1; i <= 6; i++)
                {
                    Label lab_tag = new Label();
                    lab_tag.SetBinding(Label.TextProperty, "Tag" + i);
                    lab_tag.SetBinding(IsVisibleProperty, "IsHasTag" + i);
                    tags.Children.Add(lab_tag);
                }
                root.Children.Add(tags);

                //联系人数量
                StackLayout counts = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Each pair is {visibility path, text path}. For example, the first label shows
                // BossCount and is visible only while IsHasBoss is true.
                string[][] count_paths =
                {
                    new[] { "IsHasBoss", "BossCount" },
                    new[] { "IsHasBuyer", "BuyerCount" },
                    new[] { "IsHasSales", "SalesCount" },
                    new[] { "IsHasOther", "OtherCount" }
                };
                foreach (string[] item in count_paths)
                {
                    Label lab_count = new Label();
                    lab_count.SetBinding(Label.TextProperty, item[1]);
                    lab_count.SetBinding(IsVisibleProperty, item[0]);
                    counts.Children.Add(lab_count);
                }
                root.Children.Add(counts);

                //联系人与电话
                Label lab_contacts = new Label();
                lab_contacts.SetBinding(Label.TextProperty, "ContactsDisplay");

                Label lab_mobile = new Label();
                lab_mobile.SetBinding(Label.TextProperty, "MobileDisplay");

                root.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { lab_contacts, lab_mobile }
                });

                //省市
                Label lab_province = new Label();
                lab_province.SetBinding(Label.TextProperty, "Province");

                Label lab_city = new Label();
                lab_city.SetBinding(Label.TextProperty, "City");

                root.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { lab_province, lab_city }
                });

                // The outer vertical stack is the row view, with name and state, tags, counts,
                // contacts and location in that order.
                return root;
            });
        }

        #endregion
    }
}
