/*
 * Runs a WeChat H5 payment for a product passed in by Shell navigation. OnPay asks the server to
 * create an order and expects back a pay URL and a server order id. iOS opens the URL with the
 * system launcher and starts waiting at once, while other platforms navigate to WechatPayPage with
 * the URL encoded into the query. Once an order id exists, OnAppearing polls CheckPayState every
 * second for up to ten seconds. ButtonText acts as a shared signal: CheckPayState sets it to 支付成功,
 * and the timer stops when it sees that text.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using System;
using System.Net.Http;
using System.Text.Encodings.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(Amount), nameof(Amount))]
    [QueryProperty(nameof(ProductId), nameof(ProductId))]
    public class PaymentViewModel : BaseViewModel
    {
        // 金额
        private string amount;
        // 产品编号
        private string productId;
        // 启用支付
        private bool isPayEnabled;
        // 按扭文本
        private string buttonText;
        // 服务器端订单Id
        private string serverOrderId;

        public PaymentViewModel()
        {
            IsPayEnabled = true;
            ButtonText = "立即支付";

            PayCommand = new Command(OnPay);
        }

        /// <summary>
        /// 金额
        /// </summary>
        public string Amount
        {
            get => amount;
            set => SetProperty(ref amount, value);
        }

        /// <summary>
        /// 开通的产品
        /// </summary>
        public string ProductId
        {
            get => productId;
            set => SetProperty(ref productId, value);
        }

        /// <summary>
        /// 启用支付按扭
        /// </summary>
        public bool IsPayEnabled
        {
            get => isPayEnabled;
            set => SetProperty(ref isPayEnabled, value);
        }

        /// <summary>
        /// 按扭名称
        /// </summary>
        public string ButtonText
        {
            get => buttonText;
            set => SetProperty(ref buttonText, value);
        }

        /// <summary>
        /// 逻辑命令
        /// </summary>
        public Command PayCommand { get; }

        /// <summary>
        /// 页面加载后的动作
        /// </summary>
        public void OnAppearing()
        {
            // Until OnPay has stored an order id there is nothing to poll, so the page's first
            // appearance does nothing.
            if (serverOrderId != null)
            {
                var i = 0;
                // The counter advances inside the main-thread action, so the button reads
                // 等待支付结果...10, then ...9, and so on. When i reaches 10, the page goes back and
                // returning false stops the timer.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // Once CheckPayState has found the order paid and gone back, the countdown ends.
                    if (ButtonText == "支付成功")
                    {
                        return false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ButtonText = $"等待支付结果...{10 - i}";
                        i++;
                    });
                    if (i == 10)
                    {
                        Shell.Current.GoToAsync("..");
                        return false;
                    }
                    // Every tick but the last asks the server whether the order has been paid.
                    CheckPayState();
                    return true;
                });
            }
        }

        /// <summary>
        /// 检查服务器端订单是否已支付
        /// </summary>
        private async void CheckPayState()
        {
            var client = new TALVITIAClient<ServiceOrder>("ServiceOrder");
            var order = await client.GetAsync(serverOrderId);
            // Any other state, or a null order, leaves the countdown running until it times out.
            if (order != null && order.PayState == "支付成功")
            {
                ButtonText = "支付成功";
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// 点击支付按扭后创建订单
        /// </summary>
        private async void OnPay()
        {
            try
            {
                var client = new TALVITIAClient<CreateOrderByH5Request>("order");
                var request = new CreateOrderByH5Request
                {
                    AppId = "YOUR_WECHAT_APP_ID",
                    MerchantId = "YOUR_MERCHANT_ID",
                    ProductId = productId,
                };
                var result = await client.TenPay(request);
                // Any result other than exactly two entries counts as a failure. IsPayEnabled is
                // left unchanged, so the button can be tapped again.
                if (result.Count != 2)
                {
                    await Shell.Current.DisplayAlert("", "支付失败，请重试！", "知道了");
                }
                else
                {
                    // The first entry is the pay URL, and the second is the server order id that
                    // CheckPayState later looks up.
                    var url = result[0];
                    serverOrderId = result[1];
                    // Only the non-iOS route uses the encoded form, because there the URL travels
                    // as a query value in a Shell route.
                    var encodedUrl = UrlEncoder.Default.Encode(url);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        WriteLog("MA05020201", $"iOS系统点微信支付，金额{Amount}");
                        await Launcher.OpenAsync(url);
                        OnAppearing(); // 由于在ios中打开后没有跳转过程，所以这里主动调用一下，真实意图是进入等待支付环节。
                    }
                    else
                    {
                        WriteLog("MA05020201", $"Android系统点微信支付，金额{Amount}");
                        await Shell.Current.GoToAsync($"{nameof(Views.WechatPayPage)}?FuncId=MA05020201&H5Url={encodedUrl}");
                    }
                    // Disabled on both routes once an order has been created.
                    IsPayEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // Errors thrown by the request land here, including a null result reaching
                // result.Count, and they relabel the button.
                ButtonText = "支付失败";
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
    }
}
