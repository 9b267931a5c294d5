/*
 * Shows a consent popup over a shared view model: the two link buttons navigate to the agreement
 * or privacy page, OK stores consent and caches login, and Cancel asks a native helper to close
 * the app. The link and OK handlers clear IsOpenAuth before popping the popup.
 */
using TALVITIA.Core;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
    public partial class AuthorizePage : Rg.Plugins.Popup.Pages.PopupPage
	{

		private WelComeViewModel _vm;

		public AuthorizePage (WelComeViewModel vm)
		{
			this._vm = vm;
			InitializeComponent ();
		}

		async void btnSA_Clicked(object sender, EventArgs e)
		{
			await Shell.Current.GoToAsync(nameof(ServiceAgreementPage));
			_vm.IsOpenAuth = false;
			await PopupNavigation.Instance.PopAsync();
		}

		async void btnPP_Clicked(object sender, EventArgs e)
		{
			await Shell.Current.GoToAsync(nameof(PrivacyPolicyPage));
			_vm.IsOpenAuth = false;
			await PopupNavigation.Instance.PopAsync();
		}

		async void btnOK_Clicked(object sender, System.EventArgs e)
		{
			// The consent is saved first, so it is stored before CacheLogin runs.
			StoreHelper.Set("IsAuthorize", "true");
			this._vm.CacheLogin();
			_vm.IsOpenAuth = false;
			await PopupNavigation.Instance.PopAsync();
		}

		async void btnCancel_Clicked(object sender, System.EventArgs e)
		{
			// With no registered native helper, the app stays open and only the popup closes.
			var helper = DependencyService.Get<INativeHelper>();
			if (helper != null)
			{
				helper.CloseApp();
			}
			await PopupNavigation.Instance.PopAsync();
		}
	}
}
