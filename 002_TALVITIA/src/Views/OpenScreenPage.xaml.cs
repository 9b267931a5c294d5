/*
 * Shows a popup that loads an image through a MinIO client and displays it. Closing the popup
 * stores "true" under the given key and pops the page.
 */
using TALVITIA.Core;
using TALVITIA.Services;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenScreenPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region 属性
        private string _openImage; //广告图片地址
        /// <summary>
        /// The close handler writes "true" under this key before popping the page.
        /// </summary>
        private string _openkey; //密钥key
        #endregion

        #region 构造函数
        public OpenScreenPage(string openImage, string openkey)
        {
            _openImage = openImage;
            _openkey = openkey;
            // This must run before LoadImage, because LoadImage assigns to imgOpen, which the XAML
            // creates.
            InitializeComponent();
            // LoadImage is async void, so the constructor returns before the download finishes.
            LoadImage();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 从MinIO中读取图片
        /// </summary>
        private async void LoadImage()
        {
            // Any exception from the download or the conversion is swallowed, and imgOpen keeps
            // its previous source.
            try
            {
                var client = new TALVITIAClient<object>("MinIO");
                // The _openImage value is passed as the file to download.
                byte[] result = await client.DownloadFile(_openImage);
                imgOpen.Source = ImageHelper.BytesToImage(result);
            }
            catch { }
        }

        #endregion

        #region 事件
        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            //写密钥key
            StoreHelper.Set(_openkey, "true");

            //关闭窗口
            await PopupNavigation.Instance.PopAsync();
        }
        #endregion
    }
}
