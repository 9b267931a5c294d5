// Stand-in for the Xam.Plugin.Media package (assembly Plugin.Media), which no registry here serves: only the members TALVITIA calls.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>The device's camera and photo gallery.</summary>
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        /// <summary>Takes a photo and stores it; null when the user cancels.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>Picks a photo from the gallery; null when the user cancels.</summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    /// <summary>Where a photo taken with the camera is stored.</summary>
    public class StoreCameraMediaOptions
    {
        /// <summary>Sub-folder of the device's pictures folder; none when null.</summary>
        public string Directory { get; set; }

        /// <summary>File name of the photo; a name made from the time when null.</summary>
        public string Name { get; set; }
    }

    /// <summary>Options for picking a photo; TALVITIA sets none.</summary>
    public class PickMediaOptions
    {
    }

    /// <summary>A photo file. Each GetStream call opens a new stream over it.</summary>
    public class MediaFile : IDisposable
    {
        bool disposed;

        public MediaFile(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }
            return new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
