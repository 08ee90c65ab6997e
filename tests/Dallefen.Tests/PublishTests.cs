/*
 * Publishes photos through the Publicar page and checks the new posts in the feed and on the
 * server. SaveGpsPhoto writes a minimal JPEG whose only content is an Exif block with a GPS
 * latitude and longitude, so the gallery path can read a position from it. The camera path instead
 * needs a device location from the DALLEFEN_LOCATION variable. Publish runs the shared steps up to
 * choosing a file and returns that screen. Each test then picks categories and taps item 9 to
 * send.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;

namespace Dallefen.Tests
{
    /// <summary>Publishing a photo from the camera or the gallery, and its error paths.</summary>
    public class PublishTests
    {
        /// <summary>A JPEG holding only an Exif GPS position: 37°44'24" N, 25°40'12" W.</summary>
        static void SaveGpsPhoto(string path)
        {
            // Word writes a value big-endian in size bytes, matching the MM byte order of the TIFF
            // header; for example, Word(8, 4) gives 00 00 00 08.
            static byte[] Word(int value, int size) => Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();
            // Each IFD entry is 12 bytes: tag, type, count, then a 4-byte value or offset.
            static byte[] Entry(int tag, int type, int count, int value) => Word(tag, 2).Concat(Word(type, 2)).Concat(Word(count, 4)).Concat(Word(value, 4)).ToArray();
            // Each value becomes an Exif rational of value over 1, eight bytes long.
            static byte[] Rationals(params int[] values) => values.SelectMany(v => Word(v, 4).Concat(Word(1, 4))).ToArray();
            var tiff = new List<byte>();
            // The TIFF header holds MM, the magic 42, and the first IFD's offset, 8.
            tiff.AddRange(new byte[] { (byte)'M', (byte)'M', 0, 42 }.Concat(Word(8, 4)));
            // IFD0 holds one entry, tag 0x8825, pointing to the GPS IFD. The 8 header bytes plus 2
            // + 12 + 4 bytes of IFD0 place the GPS IFD at offset 26.
            tiff.AddRange(Word(1, 2).Concat(Entry(0x8825, 4, 1, 26)).Concat(Word(0, 4)));
            // The GPS IFD has four entries: two reference letters, whose two ASCII bytes fit
            // left-justified in the value field, and two sets of three rationals. 26 + 2 + 4×12 +
            // 4 = 80 gives the latitude offset, and 80 + 3×8 = 104 gives the longitude offset.
            tiff.AddRange(Word(4, 2).Concat(Entry(1, 2, 2, 'N' << 24)).Concat(Entry(2, 5, 3, 80)).Concat(Entry(3, 2, 2, 'W' << 24)).Concat(Entry(4, 5, 3, 104)).Concat(Word(0, 4)));
            // 37°44'24" is 37 + 44/60 + 24/3600 = 37.74, and 25°40'12" is 25.67, made negative by
            // W.
            tiff.AddRange(Rationals(37, 44, 24).Concat(Rationals(25, 40, 12)));
            var exif = "Exif\0\0"u8.ToArray().Concat(tiff).ToArray();
            // The file is an SOI marker, an APP1 marker, a length that counts its own two bytes,
            // the Exif data, then EOI.
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 }.Concat(Word(exif.Length + 2, 2)).Concat(exif).Concat(new byte[] { 0xFF, 0xD9 }).ToArray());
        }

        static string Publish(Session session, string source, string picture)
        {
            session.Screen.Tap("Publicar");
            session.Screen.Tap("Adicionar Foto");
            // The source is the sheet choice, Galeria or Camera, and the picture is the file name
            // offered from Pictures.
            session.Screen.Answer(source);
            return session.Screen.Answer(picture);
        }

        [Fact]
        public void GalleryPhotoIsPublishedWithTheLocationOfItsGpsTags()
        {
            using var session = new Session();
            session.SignIn();
            SaveGpsPhoto(Path.Combine(Directory.CreateDirectory(Path.Combine(session.Device, "Pictures")).FullName, "barco.jpg"));

            Assert.Contains("Pictures/barco.jpg", Publish(session, "Galeria", "barco.jpg"));
            // The page's binding context is read through MainThread.Run to get the position taken
            // from the photo.
            var post = MainThread.Run(() => (PostViewModel)Shell.Current.CurrentPage.BindingContext);
            Assert.Equal(37.74, post.Latitude, 3);
            Assert.Equal(-25.67, post.Longitude, 3);

            session.Screen.Pick("Escolha a categoria", "Embarcações");
            session.Screen.Pick("Escolha a sub-categoria", "Botes");
            var screen = session.Screen.Tap("9");
            Assert.Contains("route: //FeedPage", screen);
            Assert.Contains("toast: Publicado com sucesso", screen);
            // The seed holds three posts, so the new one is post 4, dated today and shown in the
            // feed.
            Assert.Contains($"{DateTime.Now:dd/MM/yyyy}\n    Embarcações\n    image: {session.Api}images/post4.jpg", screen);
            Assert.Contains("\"Categoria\":\"Embarcações\"", session.Get("posts?feedId=4&idSubCat=6&userId=1"));

            // A second photo in the same session must show at the top of the Feed too.
            Publish(session, "Galeria", "barco.jpg");
            session.Screen.Pick("Escolha a categoria", "Paisagem");
            screen = session.Screen.Tap("9");
            Assert.Contains("toast: Publicado com sucesso", screen);
            Assert.Contains($"{DateTime.Now:dd/MM/yyyy}\n    Paisagem\n    image: {session.Api}images/post5.jpg", screen);
            // The newer post5 must sit above post4 in the rendered feed.
            Assert.True(screen.IndexOf("post5.jpg") < screen.IndexOf("post4.jpg"), screen);
        }

        [Fact]
        public void CameraPhotoNeedsTheLocationAndIsAlsoSavedToTheGallery()
        {
            using var session = new Session();
            session.SignIn();
            SaveGpsPhoto(Path.Combine(Directory.CreateDirectory(Path.Combine(session.Device, "Pictures")).FullName, "barco.jpg"));

            session.Screen.Tap("Publicar");
            session.Screen.Tap("Adicionar Foto");
            // Without a device location, the camera path stops with this alert.
            Assert.Contains("Por favor ative a localização no seu dispositivo.", session.Screen.Answer("Camera"));
            session.Screen.Answer("OK");
            session.Screen.Answer("OK");

            // Setting the variable gives the app a device position, so the camera path can
            // continue.
            Environment.SetEnvironmentVariable("DALLEFEN_LOCATION", "38.53,-28.63");
            var screen = Publish(session, "Camera", "barco.jpg");
            // The camera path also stores exactly one IMG_*.jpg copy in Pictures and passes it to
            // the media scanner.
            var photo = Directory.GetFiles(Path.Combine(session.Device, "Pictures"), "IMG_*.jpg").Single();
            Assert.Contains("media scanner: " + photo, screen);

            session.Screen.Pick("Escolha a categoria", "Pesca");
            Assert.Contains("toast: Publicado com sucesso", session.Screen.Tap("9"));
            Assert.Contains("\"FeedId\":4", session.Get("posts?userId=1&idCat=1"));
        }

        [Fact]
        public void PublishingWithoutLocationOrCategoryShowsThePagesAlerts()
        {
            using var session = new Session();
            session.SignIn();
            session.Screen.Tap("Publicar");
            // Sending with neither a photo nor a location gives the location alert.
            Assert.Contains("Por favor active a sua localização ou escolha uma foto que tenha localização.", session.Screen.Tap("9"));
            session.Screen.Answer("OK");

            SaveGpsPhoto(Path.Combine(Directory.CreateDirectory(Path.Combine(session.Device, "Pictures")).FullName, "barco.jpg"));
            Publish(session, "Galeria", "barco.jpg");
            var screen = session.Screen.Tap("9");
            // A photo with a position but no category gets this error, and the server holds no
            // post 4.
            Assert.True(screen.Contains("alert \"Erro\": Tem de escolher uma fotografia e a sua categoria. [OK]"), screen);
            Assert.DoesNotContain("\"FeedId\":4", session.Get("posts"));
        }
    }
}
