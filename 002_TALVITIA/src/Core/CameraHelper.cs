/*
 * Asks the user, through an action sheet on the main page, to take a photo or pick one from the
 * gallery, and returns the media file. Plugin.Media is initialised first, and cancelling,
 * dismissing or choosing an unsupported action gives null.
 */
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace TALVITIA.Core
{
    public static class CameraHelper
    {
        /// <summary>
        /// 拍照或从相册选择；取消时为null
        /// </summary>
        public static async Task<MediaFile> TakeImageAction()
        {
            await CrossMedia.Current.Initialize();
            string action = await Application.Current.MainPage.DisplayActionSheet("选择图片", "取消", null, "拍照", "从相册选择");
            if (action == "拍照" && CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // Taken photos are stored under a TALVITIA directory.
                return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "TALVITIA" });
            }
            if (action == "从相册选择" && CrossMedia.Current.IsPickPhotoSupported)
            {
                return await CrossMedia.Current.PickPhotoAsync();
            }
            return null;
        }
    }
}
