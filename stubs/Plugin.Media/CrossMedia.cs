// Stand-in for the Xam.Plugin.Media package (assembly Plugin.Media), which no registry here serves: only the members TALVITIA calls.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly IMedia current = new StandInMedia();

        public static IMedia Current
        {
            get { return current; }
        }
    }

    /// <summary>
    /// The stand-in device's camera and gallery: both hand back an image file of this machine
    /// that the user names through ChooseFile. The camera stores a copy of it in the device's
    /// pictures folder, as a phone stores a new photo; the gallery hands back the file itself.
    /// </summary>
    public class StandInMedia : IMedia
    {
        /// <summary>
        /// Asks the user for an image file; a null or empty answer means cancelled. Set by the
        /// host or a test. When unset, the path is read from the environment variable
        /// TALVITIA_PHOTO.
        /// </summary>
        public static Func<Task<string>> ChooseFile { get; set; }

        /// <summary>
        /// Where the camera stores its photos: (LocalApplicationData)/TALVITIA/Pictures.
        /// </summary>
        public static string PicturesFolder
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(folder, "TALVITIA", "Pictures");
            }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            string chosen = await Choose();
            if (chosen == null)
            {
                return null;
            }
            string folder = PicturesFolder;
            if (!string.IsNullOrEmpty(options.Directory))
            {
                folder = Path.Combine(folder, options.Directory);
            }
            Directory.CreateDirectory(folder);
            string name = string.IsNullOrEmpty(options.Name)
                ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(chosen)
                : options.Name;
            string stored = Path.Combine(folder, name);
            File.Copy(chosen, stored, true);
            return new MediaFile(stored);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string chosen = await Choose();
            return chosen == null ? null : new MediaFile(chosen);
        }

        static async Task<string> Choose()
        {
            Func<Task<string>> choose = ChooseFile;
            string path = choose != null
                ? await choose()
                : Environment.GetEnvironmentVariable("TALVITIA_PHOTO");
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            path = Path.GetFullPath(path.Trim());
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The chosen photo does not exist.", path);
            }
            return path;
        }
    }
}
