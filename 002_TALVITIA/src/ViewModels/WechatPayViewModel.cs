/*
 * Backs the WeChat pay page: it logs entry when constructed and holds the H5Url passed in by
 * navigation. On Android, it runs a countdown in the title and then navigates back.
 */
using System;
using TALVITIA.Views;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(H5Url), nameof(H5Url))]
    public class WechatPayViewModel : BaseViewModel
    {
        private WechatPayPage _page;
        private string h5url;

        public WechatPayViewModel(WechatPayPage page)
        {
            _page = page;
            WriteLog("MA05020201", "进入微信支付");
        }

        /// <summary>
        /// 网址
        /// </summary>
        public string H5Url
        {
            get => h5url;
            set => SetProperty(ref h5url, value);
        }

        /// <summary>
        /// 加载网址
        /// </summary>
        private void LoadUrl()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var i = 0;
                // The title reads 正在支付...10, then ...9, and so on. Once the counter reaches 10,
                // the page pops back one level and returning false stops the timer.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Title = $"正在支付...{10 - i}";
                        i++;
                    });
                    if (i == 10)
                    {
                        Shell.Current.GoToAsync("..");
                        return false;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// 页面出现时加载页面
        /// </summary>
        public void OnAppearing()
        {
            LoadUrl();
        }
    }
}
