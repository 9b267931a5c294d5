/*
 * Code-behind for a feedback list page: it creates the view model with a reference to this page,
 * and removes the telephone and mail toolbar buttons when their function keys are missing from
 * Constants.Funcs. On iOS it replaces the Shell back button with one that navigates up one level.
 * Pull-to-refresh and reaching the end of the list both disable the refresh view and the list
 * before asking the view model to load data.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using TALVITIA.ViewModels;
using TALVITIA.Services;
using TALVITIA.Models;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        private FeedbackViewModel _viewModel;
        TALVITIAClient<Feedback> _client;
        public FeedbackPage()
        {
            InitializeComponent();
            _client = new TALVITIAClient<Feedback>("Feedback");
            BindingContext = _viewModel = new FeedbackViewModel(this);
            if (!Constants.Funcs.ContainsKey("MA050303"))
            {
                this.ToolbarItems.Remove(btnTel);
            }
            if (!Constants.Funcs.ContainsKey("MA050304"))
            {
                this.ToolbarItems.Remove(btnMail);
            }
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
            // Both controls are disabled first so that a second refresh or a scroll-triggered load
            // cannot start while this one runs.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // A threshold of -1 is the value Xamarin.Forms uses to turn off the threshold event,
            // which keeps repeated end-of-list loads from starting during LoadData.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }
    }
}
