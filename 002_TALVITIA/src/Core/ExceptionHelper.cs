/*
 * Shows an exception's message in an alert on the main page and swallows any failure while doing
 * so; ReLogin sends the user back to sign in by logging out.
 */
using System;
using Xamarin.Forms;

namespace TALVITIA.Core
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// 统一的出错提示：把异常信息显示在提示框里，本身不再抛出异常
        /// </summary>
        public static void HandlingExceptions(this Exception ex)
        {
            try
            {
                Page page = Application.Current?.MainPage;
                if (page != null && ex != null)
                {
                    // The alert is not awaited, so the caller goes on at once.
                    page.DisplayAlert("海帆通", ex.Message, "知道了");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 未获得授权，跳转到登录框
        /// </summary>
        public static void ReLogin()
        {
            Constants.AppLogout();
        }
    }
}
