using TALVITIA.Common;
using TALVITIA.Models;
using TALVITIA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClueDetailPage : ContentPage
	{

		public ClueDetailPage()
		{
			InitializeComponent();
			// Replaces the view model created in XAML, so the bindings and ClueDetailData use the
			// same instance.
			BindingContext = ClueDetailData = new ClueDetailViewModel();

			// Returning here leaves InitPage and SaveSuccessEvent unsubscribed, so the page still
			// shows but never locks controls or navigates back after a save.
			if (string.IsNullOrWhiteSpace(CommonVar.ConnectionString))
			{
				App.ShowAlert("纷享销客内网地址不能为空，请在配置页面先配置此地址。");

				return;
			}

			if (string.IsNullOrWhiteSpace(CommonVar.UserEXT))
			{
				App.ShowAlert("纷享销客用户编号不能为空，请在设置页面先配置此参数。");

				return;
			}
			
			ClueDetailData.InitPage += new Action(ClueDetailData_InitPage);

			ClueDetailData.SaveSuccessEvent += async () => await Shell.Current.GoToAsync("..");

		}

		void ClueDetailData_InitPage()
		{
			// A lead without a clueId keeps the competitor tags editable and Delete visible. Any
			// lead that has one gets both locked.
			if (ClueData != null && ClueData["clueId"] != null)
			{
				gvComType.IsEnabled = false;

				btnDelete.IsVisible = false;

				if (ClueData["clueStatus"].ToString() != "0" && ClueData["clueStatus"].ToString() != "1" && ClueData["clueStatus"].ToString() != "4" && ClueData["clueStatus"].ToString() != "2")
				{
					gvComType.IsEnabled = false;

					btnDelete.IsVisible = false;

				}
				else if (ClueData["ownerUser"].ToString() != CommonVar.UserName)
				{
					gvComType.IsEnabled = false;

					btnDelete.IsVisible = false;
				}

			}

		}
	}
}
