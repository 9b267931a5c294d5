// Stand-in for the Plugin.ImageEdit package, which no registry here serves: only the members TALVITIA calls, done with SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IImageEdit
    {
        /// <summary>Decodes an encoded image (JPEG, PNG, ...).</summary>
        Task<IEditableImage> CreateImageAsync(byte[] imageArray);
    }

    /// <summary>A decoded image; Resize changes it in place.</summary>
    public interface IEditableImage : IDisposable
    {
        int Width { get; }

        int Height { get; }

        /// <summary>Scales to width x height; a 0 side follows from the other, keeping the aspect ratio.</summary>
        IEditableImage Resize(int width, int height);

        /// <summary>Encodes as JPEG; quality from 0 to 100.</summary>
        byte[] ToJpeg(float quality = 80);

        byte[] ToPng();
    }
}

namespace Plugin.ImageEdit
{
    public static class CrossImageEdit
    {
        static readonly IImageEdit current = new SkiaImageEdit();

        public static IImageEdit Current
        {
            get { return current; }
        }
    }

    class SkiaImageEdit : IImageEdit
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray)
        {
            if (imageArray == null)
            {
                throw new ArgumentNullException(nameof(imageArray));
            }
            return Task.Run<IEditableImage>(() =>
            {
                using (SKData data = SKData.CreateCopy(imageArray))
                using (SKCodec codec = SKCodec.Create(data))
                {
                    SKBitmap bitmap = codec == null ? null : SKBitmap.Decode(codec);
                    if (bitmap == null)
                    {
                        throw new InvalidDataException("The bytes are not an image this device can read.");
                    }
                    return new SkiaEditableImage(bitmap);
                }
            });
        }
    }

    class SkiaEditableImage : IEditableImage
    {
        SKBitmap bitmap;

        public SkiaEditableImage(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width
        {
            get { return Bitmap.Width; }
        }

        public int Height
        {
            get { return Bitmap.Height; }
        }

        SKBitmap Bitmap
        {
            get
            {
                if (bitmap == null)
                {
                    throw new ObjectDisposedException(nameof(IEditableImage));
                }
                return bitmap;
            }
        }

        public IEditableImage Resize(int width, int height)
        {
            SKBitmap source = Bitmap;
            if (width < 0 || height < 0 || (width == 0 && height == 0))
            {
                throw new ArgumentException("Give a positive width or height; at most one of them may be 0.");
            }
            if (width == 0)
            {
                width = Math.Max(1, (int)Math.Round((double)source.Width * height / source.Height));
            }
            else if (height == 0)
            {
                height = Math.Max(1, (int)Math.Round((double)source.Height * width / source.Width));
            }
            SKBitmap resized = source.Resize(new SKImageInfo(width, height, source.ColorType, source.AlphaType), SKFilterQuality.High);
            if (resized == null)
            {
                throw new InvalidOperationException("The image could not be resized.");
            }
            source.Dispose();
            bitmap = resized;
            return this;
        }

        public byte[] ToJpeg(float quality = 80)
        {
            int q = (int)Math.Round(Math.Max(0, Math.Min(100, quality)));
            if (Bitmap.AlphaType == SKAlphaType.Opaque)
            {
                return Encode(Bitmap, SKEncodedImageFormat.Jpeg, q);
            }
            // JPEG has no transparency: lay the image on white, as a screenshot would look.
            using (var flat = new SKBitmap(new SKImageInfo(Bitmap.Width, Bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Opaque)))
            using (var canvas = new SKCanvas(flat))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(Bitmap, 0, 0);
                canvas.Flush();
                return Encode(flat, SKEncodedImageFormat.Jpeg, q);
            }
        }

        public byte[] ToPng()
        {
            return Encode(Bitmap, SKEncodedImageFormat.Png, 100);
        }

        static byte[] Encode(SKBitmap source, SKEncodedImageFormat format, int quality)
        {
            using (SKImage image = SKImage.FromBitmap(source))
            using (SKData data = image.Encode(format, quality))
            {
                if (data == null)
                {
                    throw new InvalidOperationException("The image could not be encoded as " + format + ".");
                }
                return data.ToArray();
            }
        }

        public void Dispose()
        {
            bitmap?.Dispose();
            bitmap = null;
        }
    }
}
