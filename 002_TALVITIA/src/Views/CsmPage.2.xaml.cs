using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels.CSM;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    /// <summary>
    /// 所有客户分页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmPage : ContentPage
    {
        public CsmPage()
        {
            InitializeComponent();

            // Set before any subscription, because every handler below casts BindingContext to
            // CsmViewModel when a message arrives.
            BindingContext = new CsmViewModel();

            // 销售异动消息处理（订单取消、生成、订单产生等）
            // 定义消息处理委托
            Action<Customer> SendCsmHandler = (customer) =>
            {
                // BindingContext is read again for each message rather than captured, so the
                // handler acts on whatever is bound then; anything other than a CsmViewModel makes
                // this cast throw.
                CsmViewModel m = (CsmViewModel)BindingContext;
                m.Data.SendStateHandle(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_SENDCSMHANDLE, SendCsmHandler);

            // 机企异动消息处理（认证、注冊、邀请等）
            // 定义消息处理委托
            Action<Customer> TagCsmHandler = (customer) =>
            {
                CsmViewModel m = (CsmViewModel)BindingContext;
                m.Data.Tags.TagCsmHandle(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_TAGCSMHANDLE, TagCsmHandler);

            // 联系人异动消息处理
            // 定义消息处理委托
            Action<Customer> ContactsCsmHandler = (customer) =>
            {
                CsmViewModel m = (CsmViewModel)BindingContext;
                m.Data.Contact.RefreshData(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_CONTACTSCSMHANDLE, ContactsCsmHandler);

            // 电话异动消息处理
            // 定义消息处理委托
            Action<Customer> MobileCsmHandler = (customer) =>
            {
                CsmViewModel m = (CsmViewModel)BindingContext;
                // Phone changes share the contact refresh, so both messages update the same
                // contact data for that customer.
                m.Data.Contact.RefreshData(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_MOBILECSMHANDLE, MobileCsmHandler);

            // 地区异动消息处理
            // 定义消息处理委托
            Action<Customer> RegionCsmHandler = (customer) =>
            {
                CsmViewModel m = (CsmViewModel)BindingContext;
                // Region changes reuse the sales-state handler instead of a dedicated region
                // handler.
                m.Data.SendStateHandle(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_REGIONCSMHANDLE, RegionCsmHandler);

            // 名称异动消息处理
            // 定义消息处理委托
            Action<Customer> CusNameCsmHandler = (customer) =>
            {
                CsmViewModel m = (CsmViewModel)BindingContext;
                // Name changes go to the list data itself, not to its Tags or Contact parts.
                m.Data.CusNameHandle(customer);
            };
            // 接收消息并注册
            MessagingCenter.Subscribe(this, AppConstant.MSG_CUSNAMECSMHANDLE, CusNameCsmHandler);
        }
    }
}
