using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfoPage : ContentPage
    {
        MyInfoViewModel _MyInfoPageBinding;
        Boolean MyIsPickChanging = false;
        public Int32 ViewStyle = 1;  // 2 表述企业会员，1 表示个人会员

        public MyInfoPage()
        {
            InitializeComponent();
            // Valid only because InitializeComponent sets BindingContext to a new MyInfoViewModel
            // first; moving this cast above it would yield null.
            this._MyInfoPageBinding = (MyInfoViewModel)this.BindingContext;
            // Handlers are attached after the pickers exist; InitializeComponent assigns
            // txtProvince, txtCity and txtDistricts, so subscribing earlier would hit null fields.
            this.txtProvince.SelectedIndexChanged += new EventHandler(this.ProvincesPickerChange);
            this.txtCity.SelectedIndexChanged += new EventHandler(this.CityPickerChange);
            this.txtDistricts.SelectedIndexChanged += new EventHandler(this.DistrictsPickerChange);
            this.GetMyInfo();
        }


        //从／登陆页
        public MyInfoPage(String x,String y,String z)
        {
            InitializeComponent();
            this._MyInfoPageBinding = (MyInfoViewModel)this.BindingContext;
            this.txtProvince.SelectedIndexChanged += new EventHandler(this.ProvincesPickerChange);
            this.txtCity.SelectedIndexChanged += new EventHandler(this.CityPickerChange);
            this.txtDistricts.SelectedIndexChanged += new EventHandler(this.DistrictsPickerChange);
            this.GetMyInfo();
        }

        #region "页面布局"
        void InitializeComponent()
        {
            this.BindingContext = new MyInfoViewModel();
            this.SetBinding(Page.TitleProperty, "Title");

            ToolbarItem pEditItem = new ToolbarItem();
            pEditItem.SetBinding(MenuItem.CommandProperty, "EditCommand");
            this.ToolbarItems.Add(pEditItem);

            StackLayout pLayout = new StackLayout();

            // 用户名
            StackLayout pUserNameRow = new StackLayout();
            pUserNameRow.SetBinding(VisualElement.InputTransparentProperty, "IsReadOnly");
            Entry pUserName = new Entry();
            pUserName.SetBinding(Entry.IsReadOnlyProperty, "IsReadOnly");
            pUserName.SetBinding(Entry.TextProperty, "UserName");
            pUserNameRow.Children.Add(pUserName);
            pLayout.Children.Add(pUserNameRow);

            // 昵称
            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            pLayout.Children.Add(CreateEntry("Nickname", true));

            // 手机
            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            pLayout.Children.Add(CreateEntry("Mobile", true));

            // 邮箱
            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            pLayout.Children.Add(CreateEntry("MailBox", false));

            // 微信
            pLayout.Children.Add(CreateTitleLabel("TitleColor"));
            pLayout.Children.Add(CreateEntry("WeChat", true));

            // 企业名称
            pLayout.Children.Add(CreateTitleLabel("TitleColor"));
            pLayout.Children.Add(CreateEntry("CompanyName", true));

            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            pLayout.Children.Add(CreateEntry(null, true));

            // 省
            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            this.txtProvince = CreatePicker("Provinces", "Province");
            pLayout.Children.Add(this.txtProvince);

            // 市
            pLayout.Children.Add(CreateTitleLabel("MustTitleColor"));
            this.txtCity = CreatePicker("Citys", "City");
            pLayout.Children.Add(this.txtCity);

            // 区
            pLayout.Children.Add(CreateTitleLabel("TitleColor"));
            this.txtDistricts = new Picker();
            this.txtDistricts.ItemDisplayBinding = new Binding("Name");
            this.txtDistricts.SetBinding(Picker.ItemsSourceProperty, "Districts");
            this.txtDistricts.SetBinding(Picker.SelectedItemProperty, "Dist");
            pLayout.Children.Add(this.txtDistricts);

            this.Content = new ScrollView { Content = pLayout };
        }

        Label CreateTitleLabel(String colorPath)
        {
            Label pLabel = new Label();
            pLabel.SetBinding(Label.TextColorProperty, colorPath);
            return pLabel;
        }

        Entry CreateEntry(String textPath, Boolean bindReadOnly)
        {
            Entry pEntry = new Entry();
            if (bindReadOnly)
            {
                pEntry.SetBinding(Entry.IsReadOnlyProperty, "IsReadOnly");
            }
            pEntry.SetBinding(Entry.TextColorProperty, "TextColor");
            // A null path leaves Text unbound, so that entry shows nothing from the view model.
            if (textPath != null)
            {
                pEntry.SetBinding(Entry.TextProperty, textPath);
            }
            return pEntry;
        }

        Picker CreatePicker(String itemsPath, String selectedPath)
        {
            Picker pPicker = new Picker();
            pPicker.ItemDisplayBinding = new Binding("Name");
            pPicker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
            pPicker.SetBinding(Picker.SelectedItemProperty, selectedPath);
            // Province and city pickers follow IsEditState, while the district picker is not bound
            // to it and stays enabled outside edit mode.
            pPicker.SetBinding(VisualElement.IsEnabledProperty, "IsEditState");
            return pPicker;
        }
        #endregion

        #region "数据装载（直接绑定的ViewInfo）"
        public void GetMyInfo()
        {
            try
            {
               
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region "绑定事件"
        /// <summary>
        /// Reentrancy guard: reloading cities inside the view model can raise SelectedIndexChanged
        /// on the other pickers; while the flag is set those nested events return at once, so one
        /// user pick triggers only one reload.
        /// </summary>
        protected void ProvincesPickerChange(Object sender, EventArgs e)
        {
            if (!MyIsPickChanging)
            {
                MyIsPickChanging = true;
                _MyInfoPageBinding.GetCityByProvince();
                // The flag is cleared only on normal return; if the reload throws, it stays true
                // and every later picker change is ignored.
                MyIsPickChanging = false;
            }
        }

        protected void CityPickerChange(Object sender, EventArgs e)
        {
            if (!MyIsPickChanging)
            {
                MyIsPickChanging = true;
                _MyInfoPageBinding.GetDistrictsByCity();
                MyIsPickChanging = false;
            }
        }

        protected void DistrictsPickerChange(Object sender, EventArgs e)
        {
            if (!MyIsPickChanging)
            {
                MyIsPickChanging = true;
                // 当区域选定后，重新获取省市区ID
                _MyInfoPageBinding.GetProvinceCityAreaByDistrict();
                MyIsPickChanging = false;
            }
        }

        #endregion

    }
}
