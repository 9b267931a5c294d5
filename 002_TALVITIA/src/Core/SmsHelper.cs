/*
 * Opens the platform SMS composer filled in with one message and one recipient.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TALVITIA.Core
{
    public static class SmsHelper
    {
        /// <summary>
        /// 打开短信编辑，由用户发送
        /// </summary>
        public static Task SendSms(string message, string recipient)
        {
            return Sms.ComposeAsync(new SmsMessage(message, recipient));
        }
    }
}
