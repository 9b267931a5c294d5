/*
 * Code-behind for a member-info page that binds to a MyInfoViewModel constructed with a reference
 * to the page. The constructor sets the binding context, replaces the back button on iOS and then
 * calls GetMyInfo. Province and city picker changes drive cascading reloads in the view model. The
 * helper methods create controls whose bindings resolve against the page's view model once they
 * are placed in the page.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfoPage : ContentPage
    {
        /// <summary>
        /// After construction, this field and _MyInfoPageBinding refer to the same view model
        /// instance.
        /// </summary>
        MyInfoViewModel _viewModel;
        MyInfoViewModel _MyInfoPageBinding;
        public Int32 ViewStyle = 1;  // 2 表述企业会员，1 表示个人会员

        public MyInfoPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new MyInfoViewModel(this);
            // Valid only because BindingContext is set to the view model above; moving this cast
            // above it would yield null.
            this._MyInfoPageBinding = (MyInfoViewModel)this.BindingContext;

            // Only iOS gets the custom back button; the ".." route moves up one level in the Shell
            // navigation stack.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
            this.GetMyInfo();
        }

        private void txtProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a province reloads the cities, and picking a city (below) reloads the
            // districts.
            _viewModel.LoadCity();
        }

        private void txtCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            _viewModel.LoadDistrict();
        }

        #region "页面布局"
        Label CreateTitleLabel(String colorPath)
        {
            Label pLabel = new Label();
            pLabel.SetBinding(Label.TextColorProperty, colorPath);
            return pLabel;
        }

        /// <summary>
        /// With bindReadOnly false the entry stays editable whatever the view model says, and a
        /// null textPath leaves Text unbound.
        /// </summary>
        Entry CreateEntry(String textPath, Boolean bindReadOnly)
        {
            Entry pEntry = new Entry();
            if (bindReadOnly)
            {
                pEntry.SetBinding(Entry.IsReadOnlyProperty, "IsReadOnly");
            }
            pEntry.SetBinding(Entry.TextColorProperty, "TextColor");
            if (textPath != null)
            {
                pEntry.SetBinding(Entry.TextProperty, textPath);
            }
            return pEntry;
        }

        Picker CreatePicker(String itemsPath, String selectedPath)
        {
            Picker pPicker = new Picker();
            // Items in the bound list must expose a DistName property, or their displayed text
            // will not resolve.
            pPicker.ItemDisplayBinding = new Binding("DistName");
            pPicker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
            pPicker.SetBinding(Picker.SelectedItemProperty, selectedPath);
            // The picker is enabled only while IsEditState is true.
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
    }
}
