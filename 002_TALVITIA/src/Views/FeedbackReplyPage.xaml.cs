/*
 * Code-behind for a two-tab page with two paged lists, each supporting pull-to-refresh and loading
 * more on scroll. Each event handler disables its tab's controls and hands the load to the shared
 * view model.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using TALVITIA.Models;
using TALVITIA.ViewModels;
using TALVITIA.Services;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackReplyPage : TabbedPage
    {
        FeedbackReplyViewModel _viewModel;
        TALVITIAClient<Feedback> _client;
        public FeedbackReplyPage()
        {
            InitializeComponent();
            _client = new TALVITIAClient<Feedback>("Feedback");
            // The view model receives this page and becomes the binding context for the XAML
            // bindings.
            BindingContext = _viewModel = new FeedbackReplyViewModel(this);

            // On iOS, the Shell back button gets a custom icon and navigates up one level via
            // "..".
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();

        }

        private void refView_Refreshing(object sender, EventArgs e)
        {
            // Disabling both controls keeps a second refresh or scroll load from starting during
            // this one.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // A threshold of -1 switches off RemainingItemsThresholdReached, so the event cannot
            // fire again mid-load.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        /// <summary>
        /// These handlers do the same for the second tab's controls and view model members.
        /// </summary>
        private void refView1_Refreshing(object sender, EventArgs e)
        {
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand1();
        }

        private void ItemsListView1_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView1.IsEnabled = false;
            ItemsListView1.IsEnabled = false;
            _viewModel.RemainingItemsThreshold1 = -1;
            _viewModel.LoadData1();
        }
    }
}
