/*
 * Builds the send-log page, binds it to a view model that receives the page itself, and on iOS
 * replaces the back button with one that navigates up through Shell. Reaching the list's
 * remaining-items threshold disables the list and asks the view model to load more data.
 */
using System;
using System.Security;

using TALVITIA.ViewModels;

using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace TALVITIA.Views
{
    public partial class SendLogPage : ContentPage
    {
        SendLogViewModel _viewModel;

        public SendLogPage()
        {
            InitializeComponent();

            // One view model instance serves as the binding context and is later called for
            // loading.
            BindingContext = _viewModel = new SendLogViewModel(this);

            switch (DeviceInfo.Platform.ToString())
            {
                case "iOS":
                    Shell.SetBackButtonBehavior
                    (
                        this, 
                        new BackButtonBehavior() 
                        { 
                            Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                            IconOverride = "back.png"
                        }
                    );
                    break;
                default:
                    break;
            }
        }

        void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            ItemsListView.IsEnabled = false;
            // A threshold of -1 stops further threshold events while loading.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }
    }
}
