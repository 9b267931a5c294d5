using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using TALVITIA.Business;
using TALVITIA.HttpServices;
using TALVITIA.HttpServices.Models;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using TALVITIA.Common;
using TALVITIA.Components;
using TALVITIA.Helpers;

namespace TALVITIA.Views
{
    [XamlFilePath("Views\\MIS\\SendPlanAuditPage.xaml")]
    public partial class SendPlanAuditPage : TabbedPage
    {
        SendPlanAuditPageViewModel SendPlanAuditPageVM;

        #region 生命周期
        public SendPlanAuditPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because ItemList is created there and InitControl
            // assigns its menu.
            InitControl();
            this.BindingContext = new SendPlanAuditPageViewModel();
            // Kept as a typed field, while the tap handlers read the BindingContext directly.
            SendPlanAuditPageVM = (SendPlanAuditPageViewModel)this.BindingContext;
        }
        #endregion

        #region 初始化
        private void InitControl()
        {
            //item中菜单项Tapped
            List<SendPlanAudit_MenuItem> listMenu = new List<SendPlanAudit_MenuItem>();
            SendPlanAudit_MenuItem taskMenu = new SendPlanAudit_MenuItem
            {
                menuName = "任务流程",
                menuTapped = OnTask_MenuTapped
            };
            SendPlanAudit_MenuItem picMenu = new SendPlanAudit_MenuItem
            {
                menuName = "历史附件",
                menuTapped = OnPic_MenuTapped
            };
            // The order of adding sets the menu order, so attachments come before the workflow.
            listMenu.Add(picMenu);
            listMenu.Add(taskMenu);
            ((MyListview)this.ItemList).ListMenu = listMenu;
        }
        #endregion

        #region 事件
        /// <summary>
        /// 查看流程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnTask_MenuTapped(object sender, TappedEventArgs e)
        {
            var eventModel = e.Parameter as SendPlan;
            // Looks up the plan in the view model's list by ID so the popup gets the list's own
            // instance. If no ID matches, curwork is null.
            var curwork = ((SendPlanAuditPageViewModel)this.BindingContext).ItemList.Where(s => s.ID == eventModel.ID).FirstOrDefault();
            // Pops the top page of the main navigation stack before the popup is pushed.
            Application.Current.MainPage.Navigation.PopAsync();
            await Navigation.PushPopupAsync(new TaskPopupPage(curwork));
        }

        private async void OnPic_MenuTapped(object sender, TappedEventArgs e)
        {
            var eventModel = e.Parameter as SendPlan;
            // Passes the tapped item as is, with no lookup in the list.
            await Navigation.PushPopupAsync(new SendPlanPicPopupPage(eventModel));
        }

        #endregion
    }
}
