/*
 * Login page code-behind that binds a view model holding this page, clears the shared function ID,
 * and on iOS replaces the Shell back button with one that goes up one level.
 */
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login4Page : ContentPage
	{
		public Login4Page()
		{
			InitializeComponent();
			BindingContext = new Login4ViewModel(this);
			Constants.CurrentFuncID = "";
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				Shell.SetBackButtonBehavior(this, new BackButtonBehavior
				{
					Command = new Command(async () =>
					{
						await Shell.Current.GoToAsync("..");
					}),
					IconOverride = "back.png",
				});
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Focus moves to txtSetPsw each time the page appears, including on return from
			// another page.
			txtSetPsw.Focus();
		}
	}
}
