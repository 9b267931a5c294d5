using System;
using TALVITIA.Common;
using TALVITIA.Entity;
using TALVITIA.Interface;
using TALVITIA.Interface.Services;
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : ContentPage
    {
        #region 字段
        private int pageIndex = 1;
        #endregion

        #region 构造
        public ResourcePage()
        {
            InitializeComponent();
            // The same saved filter seeds both the entity fields and the first list load, so both
            // start from one state.
            Resource filter = DependencyService.Resolve<IConfigService>().GetResourceFilter();
            InitializeEntity(filter);
            LoadList(filter);
        }
        #endregion

        #region 使用说明
        void MenuItem_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new UserUsageInfo("resource_need"));
        }
        #endregion

        #region 跳转
        void pnl_navigate_Tapped(System.Object sender, System.EventArgs e)
        {
            // A txtExtend value of 0 opens 需求管理; any other number opens 企业管理, and so does text
            // that does not parse as an int, including empty or null text.
            JumpTo jumpTo = 
                int.TryParse(this.txtExtend.Text, out int extend) ?
                (extend == 0 ?
                    JumpTo.需求管理 :
                    JumpTo.企业管理) :
                JumpTo.企业管理;
            //显示跳转页
            this.pnl_jump.IsVisible = true;
            //准备跳转页数据
            this.vmJumpTo = new UserJumpToVM(jumpTo);
            // Clearing first keeps only one jump view in the panel when the tap is repeated.
            this.pnlJumpTo.Children.Clear();
            this.pnlJumpTo.Children.Add(this.vmJumpTo);
        }
        #endregion

        #region 列表模板
        /// <summary>
        /// Each list row gets its own tree from CreateResourceItem, and every binding path below
        /// resolves against that row's item.
        /// </summary>
        public static DataTemplate ResourceItemTemplate { get; } = new DataTemplate(CreateResourceItem);

        private static View CreateResourceItem()
        {
            var root = new Frame { HasShadow = false, Padding = new Thickness(10) };
            var tapItem = new TapGestureRecognizer();
            // Binding "." passes the whole row item as the tap's command parameter.
            tapItem.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            root.GestureRecognizers.Add(tapItem);

            var layout = new StackLayout { Spacing = 5 };

            //企业名称
            var lblCompany = new Label { FontAttributes = FontAttributes.Bold };
            lblCompany.SetBinding(Label.TextProperty, "CompanyName");
            layout.Children.Add(lblCompany);

            //标签
            var tags = new StackLayout { Orientation = StackOrientation.Horizontal };
            AddTag(tags, "IsHasTag1", "Tag1");
            AddTag(tags, "IsHasTag2", "Tag2");
            AddTag(tags, "IsHasTag3", "Tag3");
            AddTag(tags, "IsHasTag4", "Tag4");
            AddTag(tags, "IsHasTag5", "Tag5");
            AddTag(tags, "IsHasTag6", "Tag6");
            layout.Children.Add(tags);

            //人员数量
            var counts = new StackLayout { Orientation = StackOrientation.Horizontal };
            AddCount(counts, "IsHasBoss", "BossCount");
            AddCount(counts, "IsHasBuyer", "BuyerCount");
            AddCount(counts, "IsHasSales", "SalesCount");
            AddCount(counts, "IsHasOther", "OtherCount");
            layout.Children.Add(counts);

            //联系方式
            var contact = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lblContacts = new Label();
            lblContacts.SetBinding(Label.TextProperty, "ContactsDisplay");
            contact.Children.Add(lblContacts);
            var lblMobile = new Label();
            lblMobile.SetBinding(Label.TextProperty, "MobileDisplay");
            contact.Children.Add(lblMobile);
            layout.Children.Add(contact);

            //地区
            var region = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lblProvince = new Label();
            lblProvince.SetBinding(Label.TextProperty, "Province");
            region.Children.Add(lblProvince);
            var lblCity = new Label();
            lblCity.SetBinding(Label.TextProperty, "City");
            region.Children.Add(lblCity);
            layout.Children.Add(region);

            //操作
            var actions = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Five slots are added, and their order here is the order they appear in the row.
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            AddAction(actions);
            layout.Children.Add(actions);

            root.Content = layout;
            return root;
        }

        /// <summary>
        /// Each tag label shows and hides through its own flag path, so tag slots with no tag take
        /// no space in the row.
        /// </summary>
        private static void AddTag(StackLayout parent, string visiblePath, string textPath)
        {
            var lblTag = new Label();
            lblTag.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            lblTag.SetBinding(Label.TextProperty, textPath);
            parent.Children.Add(lblTag);
        }

        /// <summary>
        /// Same pattern as AddTag: a count is shown only when its matching IsHas flag is true.
        /// </summary>
        private static void AddCount(StackLayout parent, string visiblePath, string countPath)
        {
            var lblCount = new Label();
            lblCount.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            lblCount.SetBinding(Label.TextProperty, countPath);
            parent.Children.Add(lblCount);
        }

        /// <summary>
        /// Each action slot is an empty ContentView whose tap passes the row item as its parameter.
        /// </summary>
        private static void AddAction(StackLayout parent)
        {
            var action = new ContentView();
            var tapAction = new TapGestureRecognizer();
            tapAction.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            action.GestureRecognizers.Add(tapAction);
            parent.Children.Add(action);
        }
        #endregion
    }
}
