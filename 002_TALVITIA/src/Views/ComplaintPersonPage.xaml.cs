/*
 * Lets the user report a customer contact, with the dialogs warning that the contact will be
 * deleted. The constructor shows the contact's company name and mobile number. Checking a radio
 * button stores its text as the reason. The OK handler checks that reason, asks for confirmation
 * twice, and then posts the contact id and reason text to the server's DoComplaint action. An
 * empty reply closes the popup, and any other reply is shown as an error.
 */
using Plugin.Settings;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplaintPersonPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        CustomerPerson _cuspsn;
        /// <summary>
        /// Text of the last checked radio button; it stays null until one is checked, which blocks
        /// submission in btnOK_Clicked.
        /// </summary>
        string complaint;
        public ComplaintPersonPage(CustomerPerson cuspsn)
        {
            this._cuspsn = cuspsn;

            InitializeComponent();
            txtMessage.Text=string.Format("企业：{0}的手机号{1}",_cuspsn.CusName,_cuspsn.Mobile);

        }

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            if (complaint == null)
            {
                await DisplayAlert("", "请选择投诉原因！", "知道了");
                return;
            }
            else
            {
                // Only the "Other" reason requires text in txtOther, but any text typed there is
                // sent with every reason.
                if (complaint == "其他")
                {
                    if (string.IsNullOrEmpty(txtOther.Text))
                    {
                        await DisplayAlert("", "请输入其他投诉原因！", "知道了");
                        return;
                    }
                }

            }

            var answer = await DisplayAlert("", "确认投诉并删除此联系人？\n投诉后此联系人将不再展示！", "确定", "取消");
            if (!answer)
            {
                return;
            }
            answer = await DisplayAlert("", "此操作不可恢复，请再次确认投诉并删除此联系人？", "我确认", "取消");
            if (!answer)
            {
                return;
            }

            TALVITIAClient<CustomerPerson> client = new TALVITIAClient<CustomerPerson>("CustomerPerson");
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("id",_cuspsn.CusPersonId.ToString());//人
            // The reason and the extra text are joined with no separator.
            pars.Add("text", complaint + ConvertHelper.ToString(txtOther.Text));
            string ret="";

            // Disabling the button during the post keeps repeat taps from sending a second
            // request.
            btn.IsEnabled = false;
            ret = await client.DoPostString("DoComplaint", pars);
            btn.IsEnabled = true;

            // An empty reply means success; any other reply is taken as the error message to show.
            if (ret == "")
            {
                await PopupNavigation.Instance.PopAsync();

            }
            else
            {
                await DisplayAlert("", ret, "知道了");
                return;
            }


        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires on the button being unchecked, so only the newly checked
            // button sets complaint.
            if (e.Value == true)
            {
                complaint = (sender as RadioButton).Content.ToString();
            }
        }
    }
}
