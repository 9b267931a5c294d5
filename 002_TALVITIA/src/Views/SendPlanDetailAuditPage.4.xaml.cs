using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Services.MIS.SendService;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanDetailAuditPage : ContentPage
    {
		public SendPlanInfoHeader BillHeader { get; private set; }
		public SendProjectInfo ProjectHeader { get; private set; }

		private string Period { get; set; } = "20001";

		private DataTemplate sendPlanChildTemplate;

		/// <summary>发送计划明细行模板</summary>
		private DataTemplate SendPlanChildTemplate
		{
			get
			{
				if (sendPlanChildTemplate == null)
				{
					// Built once and cached; every row reuses it, one equal-width column per bound
					// field.
					sendPlanChildTemplate = new DataTemplate(() =>
					{
						// Order here is the column order; adding a field adds a column, so keep
						// the header columns in step.
						string[] paths =
						{
							nameof(SendPlanChild.CusName),
							nameof(SendPlanChild.PersonCount),
							nameof(SendPlanChild.WaitCount),
							nameof(SendPlanChild.SendCount),
							nameof(SendPlanChild.ArriveCount),
							nameof(SendPlanChild.FailCount),
							nameof(SendPlanChild.ClickedCount),
							nameof(SendPlanChild.AgreeCount)
						};

						var grid = new Grid();
						for (int i = 0; i < paths.Length; i++)
						{
							grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
							var label = new Label();
							label.SetBinding(Label.TextProperty, new Binding(paths[i]));
							Grid.SetColumn(label, i);
							grid.Children.Add(label);
						}
						return grid;
					});
				}
				return sendPlanChildTemplate;
			}
		}

		/// <summary>显示/隐藏客户提货单选择记录表格</summary>
		private void BtnDelivery_Clicked(object sender, EventArgs e)
		{
			// Toggles visibility of the customer pick-up list grid.
			if (MyGridData3.IsVisible)
				MyGridData3.IsVisible = false;
			else
				MyGridData3.IsVisible = true;
		}


		/// <summary>复核提交</summary>
		private async void mnuAuditOkClick()
		{
			// 重复检查单据的已审核状态和编辑过程中的修改状态
			if (!IsSaveBeforeCheck())
				return;

			// The statistics procedure runs before the audit call and its result is not checked,
			// so the audit proceeds even if it returns nothing.
			var result = await DependencyService.Get<ITalvitiaSqlServerConn>().ExecStoreProcedureScalarAsync("USP_SEND_CostInfo_Statistic");

			bool blnOK = await DbSendService.AuditBillAsync("4", this.BillHeader.JhdID.ToString());
			if (blnOK)
			{
				// Approver and date are set locally only after the server reports success, so a
				// failed audit leaves the header unchanged.
				this.BillHeader.SHR = ConnectionHelper.LoginUser.Name;
				this.BillHeader.SHDate = DateTime.Now;
				SetUiMenuValue();
			}
		}
	}
}
