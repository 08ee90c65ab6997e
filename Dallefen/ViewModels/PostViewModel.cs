/*
 * Lets the user attach a photo, its coordinates and a category, then uploads them as a post.
 * TakePhotoAsync sends the user either to camera capture, which takes coordinates from the device
 * position, or to gallery picking, which reads them from the photo's EXIF GPS tags. Both store the
 * file path in PhotoPath and the coordinates in Latitude and Longitude. OnPostClicked checks those
 * values and the selected category, sends the file bytes through ApiServices, and on success
 * returns to the feed and resets the form. The inherited IsBusy flag is shared by capture and
 * posting, so neither starts while the other runs.
 */
using MonkeyCache.FileStore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Dallefen.Models;
using Dallefen.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using ExifLibrary;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Dallefen.Services;
using Dallefen.Helpers;

namespace Dallefen.ViewModels
{
    public class PostViewModel : BaseViewModel
    {

        private string photoPath;
        private double latitude;
        private double longitude;
        private ObservableCollection<Category> listCategory;
        private Category selectedCategory;
        private SubCategory selectedSubCategory;

        /// <summary>
        /// Created anew on each GetCurrentLocation call and passed as the token of that position
        /// request; being public, it exposes the current request's source to other code.
        /// </summary>
        public CancellationTokenSource cts;

        public Command PostCommand { get; }
        public Command PhotoCommand { get; }
        public PostViewModel()
        {
            Title = "Post";
            // The form starts with empty placeholder objects rather than null, so the ?. checks in
            // OnPostClicked and any bindings always reach an object; a post still needs a category
            // with a non-blank IdCat.
            SelectedCategory = new Category();
            SelectedSubCategory = new SubCategory();
            // Copies the category list held by the App object into a new collection, or starts
            // empty when that list is null, so adding or removing items here leaves the App's
            // collection unchanged.
            ListCategory = new ObservableCollection<Category>(((App)Application.Current).ListCategory ?? new ObservableCollection<Category>());
            PostCommand = new Command(OnPostClicked);
            PhotoCommand = new Command(async () => await TakePhotoAsync());

            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> { { "Page", "PostPage" } });
        }

        public string PhotoPath
        {
            get => photoPath;
            set => SetProperty(ref photoPath, value);
        }
        public ObservableCollection<Category> ListCategory
        {
            get => listCategory;
            set => SetProperty(ref listCategory, value);
        }
        public Category SelectedCategory
        {
            get => selectedCategory;
            set => SetProperty(ref selectedCategory, value);
        }
        public SubCategory SelectedSubCategory
        {
            get => selectedSubCategory;
            set => SetProperty(ref selectedSubCategory, value);
        }
        public double Latitude
        {
            get => latitude;
            set => SetProperty(ref latitude, value);
        }
        public double Longitude
        {
            get => longitude;
            set => SetProperty(ref longitude, value);
        }

        /// <summary>
        /// Asks the user for a photo source and runs the matching routine. Cancelling or dismissing
        /// the sheet gives a value that matches neither case, so nothing happens.
        /// Unsupported-feature and permission errors get their own alert, and any other error is
        /// only logged.
        /// </summary>
        private async Task TakePhotoAsync()
        {

            string action = await Shell.Current.DisplayActionSheet(
                    "Adicionar Foto",
                    "Cancelar",
                    null,
                    "Camera",
                    "Galeria");

            try
            {
                switch (action)
                {
                    case "Camera":
                        await CapturePhotoAsync();
                        break;
                    case "Galeria":

                        await PickPhotoAsync();
                        break;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                await Shell.Current.DisplayAlert("Erro", "Funcionalidade não suportada neste dispositivo.", "OK");
                Crashes.TrackError(fnsEx, new Dictionary<string, string> { { "PostViewModel>TakePhotoAsync", fnsEx.StackTrace } });
            }
            catch (PermissionException pEx)
            {
                await Shell.Current.DisplayAlert("Erro", "Não deu permissões para utilizar esta funcionalidade.", "OK");
                Crashes.TrackError(pEx, new Dictionary<string, string> { { "PostViewModel>TakePhotoAsync", pEx.StackTrace } });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "PostViewModel>TakePhotoAsync", ex.StackTrace } });
            }
        }

        /// <summary>
        /// Returns at once while another busy operation runs or when the device has no usable
        /// camera, so only one capture or upload proceeds at a time.
        /// </summary>
        async Task CapturePhotoAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Shell.Current.DisplayAlert("Sem Camera", ":( Não existe camera disponível.", "OK");
                    return;
                }

                // The device position is read before the camera opens. It becomes the view model's
                // coordinates and also the Location handed to the capture options.
                Xamarin.Essentials.Location currentLocation = await GetCurrentLocation();
                Latitude = currentLocation.Latitude;
                Longitude = currentLocation.Longitude;
                Plugin.Media.Abstractions.Location location = new Plugin.Media.Abstractions.Location { Latitude = currentLocation.Latitude, Longitude = currentLocation.Longitude };

                // PhotoSize.MaxWidthHeight with 1280 scales the image so its longer side is at
                // most 1280 pixels; for example, 4000×3000 becomes 1280×960.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = false,
                    MaxWidthHeight = 1280,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    Location = location
                });

                // A null file means no picture was taken; PhotoPath keeps its earlier value, while
                // the coordinates set above stay in place.
                if (file == null)
                    return;

                PhotoPath = file.Path;
                // The platform media service gets the path and original file name while the
                // MediaFile is not yet disposed; disposal comes only after this call.
                DependencyService.Get<IMediaService>().SaveImageFromByte(file.Path, file.OriginalFilename);
                file.Dispose();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", ex.Message, "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { "PostViewModel>OnPostClicked", ex.StackTrace } });
            }
            finally
            {
                // Cleared in finally so that the early returns and any exception also release the
                // busy flag.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lets the user choose an existing image, using the same 1280-pixel limit as camera
        /// capture, and takes its coordinates from the EXIF GPS tags.
        /// </summary>
        async Task PickPhotoAsync()
        {
            MediaFile file = null;
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Shell.Current.DisplayAlert("No Pick Foto", ":( ", "OK");
                    return;
                }
                file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    MaxWidthHeight = 1280,
                    PhotoSize = PhotoSize.MaxWidthHeight
                });
                if (file == null)
                    return;

                // PhotoPath is set before the tags are read, so a photo without GPS data still
                // counts as chosen.
                PhotoPath = file.Path;

                ImageFile foto = await ImageFile.FromFileAsync(file.Path);
                GPSLatitudeLongitude gpsLatitude = foto.Properties.Get<GPSLatitudeLongitude>(ExifTag.GPSLatitude);
                GPSLatitudeLongitude gpsLongitude = foto.Properties.Get<GPSLatitudeLongitude>(ExifTag.GPSLongitude);
                // The coordinates are replaced only when both tags exist. Otherwise the values
                // from an earlier capture or pick remain, and if none were ever set, OnPostClicked
                // reports a missing location.
                if (gpsLatitude != null && gpsLongitude != null)
                {
                    // ToFloat turns degrees, minutes and seconds into decimal degrees; for
                    // example, 38°42'36" gives 38 + 42/60 + 36/3600 = 38.71.
                    Latitude = gpsLatitude.ToFloat();
                    Longitude = gpsLongitude.ToFloat() * -1;
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", ex.Message, "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { "PostViewModel>OnPostClicked", ex.StackTrace } });
            }
            finally
            {
                // Disposed whether or not reading the photo's tags throws.
                file?.Dispose();
            }
        }

        /// <summary>
        /// Requests a best-accuracy fix with a 10-second timeout and returns it. It returns null
        /// when the platform gives no location or when any exception is caught. An unsupported,
        /// disabled or denied location service each shows its own alert; denial also opens the
        /// app's settings page, and other errors are only logged.
        /// </summary>
        public async Task<Xamarin.Essentials.Location> GetCurrentLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}");
                    return location;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                await Shell.Current.DisplayAlert("Erro", "Funcionalidade não suportada neste dispositivo.", "OK");
                Crashes.TrackError(fnsEx, new Dictionary<string, string> { { "PostViewModel>GetCurrentLocation", fnsEx.StackTrace } });
            }
            catch (FeatureNotEnabledException fneEx)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor ative a localização no seu dispositivo.", "OK");
                Crashes.TrackError(fneEx, new Dictionary<string, string> { { "PostViewModel>GetCurrentLocation", fneEx.StackTrace } });
            }
            catch (PermissionException pEx)
            {
                await Shell.Current.DisplayAlert("Erro", "Não deu permissões para utilizar esta funcionalidade.", "OK");
                Crashes.TrackError(pEx, new Dictionary<string, string> { { "PostViewModel>GetCurrentLocation", pEx.StackTrace } });
                AppInfo.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "PostViewModel>GetCurrentLocation", ex.StackTrace } });
            }
            return null;
        }

        /// <summary>
        /// Validates the form and uploads the post. Returning at once while IsBusy is set stops a
        /// second tap, or a running camera capture, from overlapping an upload.
        /// </summary>
        async void OnPostClicked()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // All four must hold: a non-blank photo path, a category with a non-blank IdCat,
                // and non-zero latitude and longitude. Zero counts as no location, because it is
                // the value the fields start with and are reset to.
                if (!string.IsNullOrWhiteSpace(PhotoPath) && !string.IsNullOrWhiteSpace(SelectedCategory?.IdCat) && Latitude != 0 && Longitude != 0)
                {

                    // The whole file is read into memory and sent under its bare file name. The
                    // user id comes from the same "UserId" preference that ProfileViewModel reads,
                    // with 0 when it is absent.
                    byte[] imgdata = System.IO.File.ReadAllBytes(PhotoPath);
                    string filename = System.IO.Path.GetFileName(PhotoPath);
                    bool ok = await ApiServices.CreatePostAsync(filename, imgdata, SelectedCategory?.IdCat, SelectedSubCategory?.IdCat.ToString(), Latitude.ToString(), Longitude.ToString(), Preferences.Get("UserId", 0).ToString());
                    if (ok)
                    {
                        // Navigates to the absolute FeedPage route and passes ForceRefresh=True as
                        // a query parameter for FeedViewModel.
                        await Shell.Current.GoToAsync($"//{nameof(FeedPage)}?{nameof(FeedViewModel.ForceRefresh)}={true}");
                        await Shell.Current.DisplayToastAsync("Publicado com sucesso", 3000);

                        Analytics.TrackEvent("Photo Published", new Dictionary<string, string> { { "User", Preferences.Get("UserId", 0).ToString() }, { "Category", SelectedCategory.NomeCat }, { "Sub-Category", SelectedSubCategory?.NomeCat } });

                        // Zeroing the coordinates makes the next tap fail validation until a new
                        // photo supplies a location.
                        PhotoPath = null;
                        SelectedCategory = new Category();
                        SelectedSubCategory = new SubCategory();
                        Latitude = 0;
                        Longitude = 0;
                    }
                    else
                    {
                        await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                    }
                }
                else if(Latitude == 0 && Longitude == 0)
                {
                    await Shell.Current.DisplayAlert("Erro", "Por favor active a sua localização ou escolha uma foto que tenha localização.", "OK");
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", "Tem de escolher uma fotografia e a sua categoria.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file at PhotoPath or an exception from the
                // upload, shows a generic retry alert and is logged.
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { "PostViewModel>OnPostClicked", ex.StackTrace } });
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
