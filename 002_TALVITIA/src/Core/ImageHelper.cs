/*
 * Converts between byte arrays, streams and Forms image sources, and shrinks pictures to JPEG at
 * quality 80. Full photos are limited to 1080 pixels wide before upload and list thumbnails to
 * 200, and both paths go through Compress.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit;
using Xamarin.Forms;

namespace TALVITIA.Core
{
    public static class ImageHelper
    {
        public static ImageSource BytesToImage(this byte[] bytes)
        {
            // The factory opens a new MemoryStream over the same array each time Forms asks for
            // it.
            return ImageSource.FromStream(() => BytesToStream(bytes));
        }

        public static Stream BytesToStream(this byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// 上传前压缩照片：不宽于1080像素的JPEG
        /// </summary>
        public static async Task<byte[]> CompressImage(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return await Compress(memory.ToArray(), 1080);
            }
        }

        /// <summary>
        /// 列表里显示的小图
        /// </summary>
        public static Task<byte[]> CompressSmallImage(this byte[] bytes)
        {
            return Compress(bytes, 200);
        }

        static async Task<byte[]> Compress(byte[] bytes, int maxWidth)
        {
            using (var image = await CrossImageEdit.Current.CreateImageAsync(bytes))
            {
                // Only wider images are resized: a 4000-pixel-wide photo becomes 1080 wide, while
                // an 800-wide one keeps its size.
                if (image.Width > maxWidth)
                {
                    image.Resize(maxWidth, 0);
                }
                return image.ToJpeg(80);
            }
        }
    }
}
