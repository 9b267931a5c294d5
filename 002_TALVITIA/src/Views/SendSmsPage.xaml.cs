/*
 * A popup page takes a list of phone numbers, shows them joined by commas, and on OK posts them
 * with the typed message to the service's SendSms action. The numbers travel as JSON in the
 * "phones" field beside "msg". Cancel, or a successful send, closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendSmsPage 
    {
        List<string> _phones = null;
        public SendSmsPage(List<string> phones)
        {
            _phones = phones;
            InitializeComponent();

            // Joins the numbers with a comma before each one except the first, so ["1","2"]
            // becomes "1,2". An empty list leaves only the prefix.
            StringBuilder result = new StringBuilder();
            foreach (var s in _phones)
            {
                if (result.Length > 0)
                {
                    result.Append(",");
                }
                result.Append(s);
            }
            txtPhones.Text = "to：" + result.ToString();
        }

#pragma warning disable IDE0060
        private async void btnOK_Clicked(object sender, EventArgs e)
#pragma warning restore IDE0060
        {
            if (String.IsNullOrEmpty(txtMessageText.Text))
            {
                await DisplayAlert("", "请输入短信内容", "知道了");
                return;
            }
            Services.TALVITIAClient<Models.User> client = new Services.TALVITIAClient<Models.User>("User");
            // Uses the client's own serializer options, so the JSON matches what that client
            // produces elsewhere.
            string phoneJson = JsonSerializer.Serialize(_phones, client.GetJsonSerializerOptions());
            // The two-button alert returns true only for the accept button, and cancelling returns
            // before anything is posted.
            if (!await DisplayAlert("是否给以下用户发送通知短信？", txtPhones.Text, "确定", "取消"))
            {
                return;
            }

            Dictionary<string, string> posts = new Dictionary<string, string>();
            posts.Add("phones", phoneJson);
            posts.Add("msg", txtMessageText.Text);
            // If the post reports failure, the popup stays open and no alert is shown here.
            if (await client.DoPost("SendSms", posts))
            {
                await DisplayAlert("", "发送成功！", "知道了");
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }

#pragma warning disable IDE0060
        private async void btnCancel_Clicked(object sender, EventArgs e)
#pragma warning restore IDE0060
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
