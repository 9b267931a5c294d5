/*
 * Popup page whose view model, built from the given resource and button, serves as binding
 * context; OK saves through it, Cancel closes the popup, and a selection change reloads tags.
 */
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class CollectPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private CollectViewModel _vm;

        public CollectPage(Resource res, Button btn)
        {
            InitializeComponent();
            // The page passes itself so the view model can act on it.
            this.BindingContext = _vm = new CollectViewModel(this, res, btn);
        }

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // The tapped button goes to the save call.
            await _vm.DoSave(btn);
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Pops with animation without saving.
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void txtComType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _vm.LoadTags();
        }
    }
}
