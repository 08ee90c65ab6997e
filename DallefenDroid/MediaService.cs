using Android.Media;
using Dallefen.Helpers;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(Dallefen.Droid.MediaService))]
namespace Dallefen.Droid
{
    /// <summary>
    /// Puts a copy of a photo in the device's public Pictures folder and tells the media scanner,
    /// so it shows in the gallery.
    /// </summary>
    public class MediaService : IMediaService
    {
        public void SaveImageFromByte(string path, string filename)
        {
            var pictures = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            pictures.Mkdirs();
            var file = new Java.IO.File(pictures, filename);
            File.WriteAllBytes(file.AbsolutePath, File.ReadAllBytes(path));
            MediaScannerConnection.ScanFile(Android.App.Application.Context, new[] { file.AbsolutePath }, null, null);
        }
    }
}
