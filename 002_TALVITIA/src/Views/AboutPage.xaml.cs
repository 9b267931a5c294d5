/*
 * Builds the about page and, on iOS only, swaps the Shell back button for a custom icon.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace TALVITIA.Views
{
	public partial class AboutPage : ContentPage
	{
		public AboutPage()
		{
			InitializeComponent();

			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// Once Command is set, the button no longer goes back by itself, so the command
				// navigates to "..", one route back.
				Shell.SetBackButtonBehavior(this, new BackButtonBehavior
				{
					IconOverride = "back.png",
					Command = new Command(async () => await Shell.Current.GoToAsync("..")) 
				});
			}
		}
	}
}
