using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Models;

namespace TALVITIA.Views
{
    /// <summary>
    /// 添加、编辑短信页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSendPlanPage : ContentPage
    {
        /// <summary>
        /// 添加短信页面
        /// </summary>
        public CreateSendPlanPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 生成短信内容（这个内容系统根据选择广告自动生成，用户填空）
        /// 有一些固定的格式化，格式化后，在前端显示，以便令用户调整。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreateDemo_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only product text counts as no selection, so the existing draft is left
            // unchanged and an error is shown instead.
            if (!string.IsNullOrWhiteSpace(this.dsProduct.Text))
            {
                // Replaces the whole draft, so any edits the user made are lost; they adjust the
                // text after generating it.
                this.dsDescription.Text = string.Format("{0}{1}需要的朋友", this.dsBusinessName.Text, this.dsProduct.Text);
                this.dsDescription.Text += "联系方式：";
                // A null phone appends nothing, leaving the draft ending in the contact label.
                this.dsDescription.Text += this.dsBusinessPhone.Text;
            }
            else
            {
                App.Error("请先选择推广产品");
            }
        }

        /// <summary>
        /// 查看产品信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShowProduct_Clicked(object sender, EventArgs e)
        {
        }
    }
}
