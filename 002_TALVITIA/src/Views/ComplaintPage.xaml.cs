/*
 * Popup page for filing a complaint against a resource or a followed lead. The constructor shows
 * the resource's company name, or the lead's name when no resource is given. On OK, the reason
 * must be non-empty and two confirmations accepted. If a lead was passed, it is deleted first;
 * then the complaint is posted with the resource id and text. On an empty reply, the popup closes
 * and the originating view model is marked and exited.
 */
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.Services;
using Rg.Plugins.Popup.Pages;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplaintPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set when opened from a resource; after a successful complaint it is flagged as
        /// complained, renamed and exited.
        /// </summary>
        private ResourceDetailViewModel _resource;
        /// <summary>
        /// Optional lead; when non-null, the complaint uses the lead's ResId and the lead is
        /// deleted before posting.
        /// </summary>
        private ClueDetailViewModel _customer;

        public ComplaintPage(ResourceDetailViewModel resvm, ClueDetailViewModel cusvm = null)
        {
            _resource = resvm;
            _customer = cusvm;
            InitializeComponent();
            // The resource takes precedence for the displayed name; cusvm is read only when resvm
            // is null.
            if (resvm != null)
            {
                this.txtCompanyName.Text = resvm.CompanyName;
            }
            else
            {
                this.txtCompanyName.Text = cusvm.CusName;
            }
            txtCompanyName.Focus();
        }

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;

            if (string.IsNullOrEmpty(txtMessageText.Text))
            {
                await DisplayAlert("", "请输入投诉原因！", "知道了");
                return;
            }
            // Both confirmation dialogs must be accepted; cancelling either returns with the
            // button still enabled and nothing sent.
            bool result = await DisplayAlert("", "确认投诉并删除此关注？\n投诉后此企业信息将不再展示！", "确定", "取消");
            if (!result)
            {
                return;
            }
            result = await DisplayAlert("", "此操作不可恢复，请再次确认投诉并删除此关注？", "我确认", "取消");
            if (!result)
            {
                return;
            }
            // Disabled so repeated taps cannot send duplicate requests while the delete and post
            // are awaited.
            btn.IsEnabled = false;
            string resid;
            //删除关注
            if (_customer != null)
            {
                // A followed lead is deleted before the complaint is posted; if the delete fails
                // the button is enabled again and no complaint is sent.
                resid = _customer.customer.ResId.ToString();
                TALVITIAClient<bool> customerClient = new TALVITIAClient<bool>("Customer");
                if(!await customerClient.DeleteAsync(_customer.CusId.ToString()))
                {
                    btn.IsEnabled = true;
                    return;
                }
                // The suffix is added before posting, so it stays even if the complaint post then
                // fails.
                _customer.CusName += "【已删除】";
            }
            else
            {
                resid = _resource.ResId.ToString();
            }
            TALVITIAClient<Resource> client = new TALVITIAClient<Resource>("Resource");
            var keys = new Dictionary<string, string>();
            keys.Add("id", resid);
            keys.Add("text", txtMessageText.Text);
            // An empty reply means success; any other text is shown to the user as the error.
            string msg = await client.DoPostString("DoComplaint", keys);
            // Re-enabled on both outcomes so the user can retry after an error message.
            btn.IsEnabled = true;
            if (msg == "")
            {
                await PopupNavigation.Instance.PopAsync(true);
                // The resource is checked first, so when both view models were given, the resource
                // is the one marked and exited.
                if (this._resource != null)
                {
                    this._resource.resource.IsComplaint = true;
                    this._resource.CompanyName += "【已投诉】";
                    this._resource.Exit();
                }else
                {
                    _customer.Exit();
                }
            }
            else
            {
                await DisplayAlert("", msg, "知道了");
            }
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Closes the popup without sending anything or changing either view model.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
