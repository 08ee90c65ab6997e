// Stands in for ExifLibNet (ExifLibrary), which is not served here: only the GPS position the app
// reads from a picked photo. The file is read by MetadataExtractor; its GPS rationals are handed
// back as ExifLibrary's degrees/minutes/seconds properties.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLibrary
{
    public enum ExifTag { GPSLatitude, GPSLongitude }

    public abstract class ExifProperty
    {
        protected ExifProperty(ExifTag tag) { Tag = tag; }
        public ExifTag Tag { get; }
    }

    /// <summary>A GPS latitude or longitude as stored: unsigned degrees, minutes and seconds.</summary>
    public class GPSLatitudeLongitude : ExifProperty
    {
        public GPSLatitudeLongitude(ExifTag tag, float degrees, float minutes, float seconds) : base(tag)
        {
            Degrees = degrees;
            Minutes = minutes;
            Seconds = seconds;
        }

        public float Degrees { get; }
        public float Minutes { get; }
        public float Seconds { get; }

        /// <summary>Decimal degrees; the N/S or E/W reference is not applied.</summary>
        public float ToFloat() => Degrees + Minutes / 60f + Seconds / 3600f;

        public override string ToString() => $"{Degrees}° {Minutes}' {Seconds}\"";
    }

    public class ExifPropertyCollection
    {
        readonly Dictionary<ExifTag, ExifProperty> items = new Dictionary<ExifTag, ExifProperty>();

        internal void Set(ExifProperty property) => items[property.Tag] = property;

        /// <summary>The property with that tag, or null when the image does not have it.</summary>
        public T Get<T>(ExifTag tag) where T : ExifProperty =>
            items.TryGetValue(tag, out var property) ? property as T : null;
    }

    public class ImageFile
    {
        public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

        public static async Task<ImageFile> FromFileAsync(string filename)
        {
            var buffer = new MemoryStream();
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
                await file.CopyToAsync(buffer);
            buffer.Position = 0;

            var image = new ImageFile();
            var gps = ImageMetadataReader.ReadMetadata(buffer).OfType<GpsDirectory>().ToList();
            image.AddPosition(gps, ExifTag.GPSLatitude, GpsDirectory.TagLatitude);
            image.AddPosition(gps, ExifTag.GPSLongitude, GpsDirectory.TagLongitude);
            return image;
        }

        void AddPosition(List<GpsDirectory> directories, ExifTag tag, int gpsTag)
        {
            var dms = directories.Select(d => d.GetRationalArray(gpsTag)).FirstOrDefault(r => r != null && r.Length == 3);
            if (dms != null)
                Properties.Set(new GPSLatitudeLongitude(tag, dms[0].ToSingle(), dms[1].ToSingle(), dms[2].ToSingle()));
        }
    }
}
