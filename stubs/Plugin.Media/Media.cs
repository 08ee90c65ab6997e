// Stands in for Xam.Plugin.Media (the phone's camera and gallery), which is not served here. There
// is no camera: both the camera and the gallery let the user choose a picture from the phone's
// Pictures folder through a Xamarin.Forms action sheet. The gallery hands back the file itself, the
// camera a new copy in the app's own folder, as a freshly taken photo would be. No resizing is done.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Full, MaxWidthHeight }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public Location Location { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        bool disposed;

        public MediaFile(string path, string originalFilename)
        {
            Path = path;
            OriginalFilename = originalFilename;
        }

        public string Path { get; }
        public string OriginalFilename { get; }

        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        public void Dispose() => disposed = true;
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneMedia();
    }

    class PhoneMedia : IMedia
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Always true in this stub; the real plugin asks the device whether it has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            var path = await ChooseAsync("Gallery", token);
            return path == null ? null : new MediaFile(path, Path.GetFileName(path));
        }

        /// <summary>
        /// The options are not read here, so SaveToAlbum and Location have no effect. The real
        /// plugin also saves the photo to the phone's public album when SaveToAlbum is set.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            var source = await ChooseAsync("Camera", token);
            if (source == null)
                return null;

            var folder = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Pictures");
            Directory.CreateDirectory(folder);
            var stem = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var name = stem + ".jpg";
            for (var i = 1; File.Exists(Path.Combine(folder, name)); i++)
                name = $"{stem}_{i}.jpg";
            var target = Path.Combine(folder, name);
            File.Copy(source, target);
            return new MediaFile(target, name);
        }

        /// <summary>Full path of the picture the user chose from the phone's Pictures folder, or null.</summary>
        static async Task<string> ChooseAsync(string title, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            var names = Directory.GetFiles(folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(Path.GetFileName)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
            if (names.Length == 0)
                return null;

            var page = Xamarin.Forms.Application.Current?.MainPage
                ?? throw new InvalidOperationException("There is no page to show the picture chooser on.");
            var choice = await page.DisplayActionSheet(title, "Cancel", null, names);
            token.ThrowIfCancellationRequested();
            return choice != null && names.Contains(choice) ? Path.Combine(folder, choice) : null;
        }
    }
}
