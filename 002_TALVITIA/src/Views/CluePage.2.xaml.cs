using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Services.Client;
using TALVITIA.Services.Client.Report;
using TALVITIA.Services.Interface;
using TALVITIA.Services.Interface.Report;
using TALVITIA.Utility;
using TALVITIA.Utility.Common;
using TALVITIA.Views.Work.MDR.Clue;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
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
            // Finishes at once; the handler does no search work.
            await Task.CompletedTask;
        }
        #endregion

        #region 弹窗操作

        /// <summary>
        /// 点击资料选项按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_data_Clicked(object sender, EventArgs e)
        {
            // Only asks the app to show the picker; nothing opens here if no handler is attached,
            // because of the null-conditional call.
            App.JumpToSelectSIdForm?.Invoke("show");
        }

        /// <summary>
        /// 选择到资料点击类型
        /// </summary>
        /// <param name="readFrom"></param>
        public async void Btn_data_Clicked(string readFrom, string id)
        {
            // Dismiss the record-type picker popup before pushing the edit page, so the new page
            // lands on the main navigation stack and the popup is not left over it.
            await PopupNavigation.Instance.PopAsync();

            // The picker result is matched against the JReadFrom constants; any other value falls
            // through to the toast below and opens no page.
            if (readFrom == JReadFrom.JCustomer)
            {
                AddCustomerPage jcus = new AddCustomerPage();

                await Navigation.PushAsync(jcus);

                // The page is pushed first and filled afterwards, so it appears at once and its
                // fields arrive once the server call returns; the awaits keep that order.
                await jcus.LoadDataFromNet(id);
            }
            else if (readFrom == JReadFrom.JLink)
            {
                AddLinkPage jlin = new AddLinkPage();
                await Navigation.PushAsync(jlin);

                //将关联客户ID传递过去
                await jlin.LoadDataFromNet(id);
            }
            else if (readFrom == JReadFrom.JTask)
            {
                AddTaskPage jtask = new AddTaskPage();
                await Navigation.PushAsync(jtask);

                //将关联客户ID和姓名传递过去 客户姓名通过写入客户ID读取获得
                await jtask.LoadDataFromNet(id);
            }
            else if (readFrom == JReadFrom.JChance)
            {
                AddChancePage jchan = new AddChancePage();
                await Navigation.PushAsync(jchan);

                //将关联客户ID传递过去
                await jchan.LoadDataFromNet(id);
            }
            else
            {
                App.showmytoast?.Invoke("未知状态！" + "Btn_data_Clicked");
            }
        }

        #endregion

        #region 列表模板

        /// <summary>
        /// 客户列表项模板 绑定客户资料
        /// </summary>
        /// <returns></returns>
        private DataTemplate CreateCustomerTemplate()
        {
            // The factory runs once per realized list row, so each row gets its own labels and
            // gesture recognizer.
            return new DataTemplate(() =>
            {
                StackLayout root = new StackLayout { Padding = new Thickness(10, 5) };

                //点击项 传递客户对象
                TapGestureRecognizer tap = new TapGestureRecognizer();
                // Binding the command parameter to "." passes the whole bound customer item, not
                // one field, to the tap command.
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
                // Six fixed tag slots, Tag1 to Tag6, each shown only when its matching IsHasTag
                // flag is true, so unused slots take no space.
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
                // Each pair holds the visibility flag first and the count text second; the loop
                // below relies on that order for item[0] and item[1].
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

                return root;
            });
        }

        #endregion
    }
}
