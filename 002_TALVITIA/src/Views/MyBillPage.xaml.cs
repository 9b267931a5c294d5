/*
 * Code-behind for a bill page: it builds a MyBillViewModel that is given the page itself, makes it
 * the binding context, and passes page appearance, list-end and picker events on to it. On iOS it
 * swaps the Shell back button for one that navigates up a level.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBillPage : ContentPage
    {
        MyBillViewModel _viewModel;
        public MyBillPage()
        {
            InitializeComponent();

            // The same instance is kept in _viewModel so the event handlers below can call it
            // directly.
            BindingContext = _viewModel = new MyBillViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () =>
                    {
                        // ".." navigates back one level in the Shell route stack.
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            _viewModel.OnAppearing();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // The list is disabled and the view model's threshold is set to -1 before LoadData, so
            // further scrolling does not start more loads on top of this one.
            ItemsListView.IsEnabled = false;
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();

        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes that arrive while isLoadData is true do not start another load.
            if (!_viewModel.isLoadData)
            {
            _viewModel.ExecuteLoadItemsCommand();

            }
        }
    }
}
