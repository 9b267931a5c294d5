/*
 * Popup filter page whose bindings go to a FilterViewModel built with this page; OK presses and
 * province changes are forwarded to that view model, and Cancel closes the popup.
 */
using System;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : PopupPage


    {
        private FilterViewModel _vm;
        public ResourceViewModel _resvm;
        public FilterPage(ResourceViewModel resvm)
        {
            InitializeComponent();
            _resvm = resvm;
            // Runs after InitializeComponent, so the page's controls already exist when the view
            // model receives the page.
            BindingContext = _vm = new FilterViewModel(this);
        }


        async void btnOK_Clicked(System.Object sender, System.EventArgs e)
        {
            var button = sender as Button;
            await _vm.DoSave(button);
        }

        async void btnCancel_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        void txtProvince_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // Reloads the city choices each time the province selection changes.
            _vm.LoadCity();
        }
    }
}
