using System;
using TALVITIA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class MisSendLogPage : ContentPage
    {
        MisSendLogViewModel _viewModel;

        public MisSendLogPage()
        {
            // The view model loads the first page in its constructor and looks up ItemsListView,
            // so the XAML is loaded first.
            InitializeComponent();
            BindingContext = _viewModel = new MisSendLogViewModel(this);
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => { await Shell.Current.GoToAsync(".."); }),
                    IconOverride = "back.png"
                });
            }
        }

        void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            ItemsListView.IsEnabled = false;
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }
    }
}
