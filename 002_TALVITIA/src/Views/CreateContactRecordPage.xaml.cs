/*
 * Code-behind for a page that binds to a fresh contact-record view model and, on iOS only, swaps
 * the Shell back button for one that navigates up one level.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateContactRecordPage : ContentPage
	{
        CreateContactRecordViewModel _viewModel;

        public CreateContactRecordPage()
		{
			InitializeComponent();

            // One instance serves as both field and BindingContext, so XAML bindings and
            // code-behind share state.
            BindingContext = _viewModel = new CreateContactRecordViewModel();


            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Other platforms keep Shell's default back behavior.
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }
	}
}
