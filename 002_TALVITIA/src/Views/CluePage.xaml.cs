using System;

using Xamarin.Forms;

using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    public partial class CluePage : ContentPage
    {
        /// <summary>
        /// Also serves as the BindingContext, so XAML bindings and the handlers below act on the
        /// same instance.
        /// </summary>
        ClueViewModel _viewModel;
        public CluePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ClueViewModel(this);
            // Only iOS gets a custom back button; ".." pops one level in the Shell navigation
            // stack.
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
        private void refNewClue_Refreshing(object sender, EventArgs e)
        {
            refClue.IsEnabled = false;
            lstClue.IsEnabled = false;

            // In Xamarin.Forms a RemainingItemsThreshold of -1 turns off the threshold event, so
            // scrolling cannot start a second load while this one runs.
            _viewModel.RemainingItemsThreshold = -1;

            _viewModel.ExecuteLoadItemsCommand();

        }

        /// <summary>
        /// async void because it is an event handler; an exception from LoadData is not observed by
        /// the caller.
        /// </summary>
        private async void lstNewClue_RemainingItemsThresholdReached(object sender, EventArgs e)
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
            // Action buttons show only while at least one item is selected.
            if (lstClue.SelectedItems != null && lstClue.SelectedItems.Count > 0)
            {
                slButton.IsVisible = true;
               
            }
            else
            {
                slButton.IsVisible = false;
            }
        }
    }
}
