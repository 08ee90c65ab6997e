// Stands in for Xamarin.Essentials' Android implementation (the real netstandard assembly throws
// off a device): only the members the app calls, with the real 1.8.1 signatures. Storage lives in
// the phone's files folder; what would open another app is started as an Intent on the phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AndroidApp = Android.App;
using AndroidUri = Android.Net.Uri;
using Bundle = Android.OS.Bundle;
using Context = Android.Content.Context;
using Intent = Android.Content.Intent;
using Permission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static AndroidApp.Activity current;

        public static void Init(AndroidApp.Activity activity, Bundle bundle) => current = activity;
        /// <summary>
        /// Does nothing in this stub. Xamarin.Essentials uses this call to complete the permission
        /// requests it is waiting on.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        internal static Context Context => (Context)current ?? AndroidApp.Application.Context;
    }

    // A JSON file in the phone's files folder, read again on every call.
    static class Store
    {
        static readonly object gate = new object();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        static string PathOf(string name) => Path.Combine(AndroidApp.Application.Context.FilesDir.AbsolutePath, name);

        internal static Dictionary<string, T> Read<T>(string name)
        {
            lock (gate)
            {
                var path = PathOf(name);
                var values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, T>>(File.ReadAllText(path), settings) : null;
                return values ?? new Dictionary<string, T>();
            }
        }

        internal static void Change<T>(string name, Action<Dictionary<string, T>> change)
        {
            lock (gate)
            {
                var values = Read<T>(name);
                change(values);
                File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }

    public static class Preferences
    {
        const string FileName = "preferences.json";

        public static void Remove(string key) => Store.Change<object>(FileName, v => v.Remove(key));
        public static void Clear() => Store.Change<object>(FileName, v => v.Clear());
        public static string Get(string key, string defaultValue) =>
            Store.Read<object>(FileName).TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static int Get(string key, int defaultValue) =>
            Store.Read<object>(FileName).TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;

        // As on Android, setting a null string removes the key.
        public static void Set(string key, string value) =>
            Store.Change<object>(FileName, v => { if (value == null) v.Remove(key); else v[key] = value; });

        public static void Set(string key, int value) => Store.Change<object>(FileName, v => v[key] = value);
    }

    /// <summary>
    /// Values are written as plain JSON text in the files folder. Xamarin.Essentials on Android
    /// encrypts them with a key held in the Android Keystore.
    /// </summary>
    public static class SecureStorage
    {
        const string FileName = "secure-storage.json";

        public static async Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            return Store.Read<string>(FileName).TryGetValue(key, out var value) ? value : null;
        }

        public static async Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Change<string>(FileName, v => v[key] = value);
        }
    }

    public enum DeviceType { Unknown = 0, Physical = 1, Virtual = 2 }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();
        public override string ToString() => devicePlatform ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        // The phone is this machine, not a physical device.
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class AppInfo
    {
        public static string VersionString =>
            Platform.Context.PackageManager.GetPackageInfo(Platform.Context.PackageName, 0).VersionName;

        public static void ShowSettingsUI() =>
            Platform.Context.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", AndroidUri.Parse("package:" + Platform.Context.PackageName)));
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public enum BrowserTitleMode { Default = 0, Show = 1, Hide = 2 }

    public class BrowserLaunchOptions
    {
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) =>
            OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        /// <summary>
        /// The options are ignored here: every launch mode opens the page with an ACTION_VIEW
        /// intent. Xamarin.Essentials opens SystemPreferred in a custom tab and applies the toolbar
        /// colour and title mode.
        /// </summary>
        public static async Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Platform.Context.StartActivity(new Intent(Intent.ActionView, AndroidUri.Parse(uri.AbsoluteUri)));
            return true;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Platform.Context.StartActivity(new Intent(Intent.ActionDial, AndroidUri.Parse("tel:" + number)));
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            if (recipients != null)
                Recipients.AddRange(recipients.Where(r => !string.IsNullOrWhiteSpace(r)));
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public static class Sms
    {
        public static async Task ComposeAsync(SmsMessage message)
        {
            var recipients = message?.Recipients == null ? "" : string.Join(";", message.Recipients);
            var intent = new Intent(Intent.ActionSendto, AndroidUri.Parse("smsto:" + recipients));
            if (!string.IsNullOrWhiteSpace(message?.Body))
                intent.PutExtra("sms_body", message.Body);
            Platform.Context.StartActivity(intent);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static async Task ComposeAsync(EmailMessage message)
        {
            var to = message?.To == null ? "" : string.Join(",", message.To);
            var intent = new Intent(Intent.ActionSendto, AndroidUri.Parse("mailto:" + to));
            if (!string.IsNullOrEmpty(message?.Subject))
                intent.PutExtra(Intent.ExtraSubject, message.Subject);
            if (!string.IsNullOrEmpty(message?.Body))
                intent.PutExtra(Intent.ExtraText, message.Body);
            Platform.Context.StartActivity(intent);
        }
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // The phone's position is the setting DALLEFEN_LOCATION, "lat,lon"; unset or empty means location is off.
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The request is not read, so no timeout or accuracy applies. No location permission
            // is checked either, whereas Xamarin.Essentials throws PermissionException when that
            // permission is not granted.
            cancelToken.ThrowIfCancellationRequested();
            var setting = Environment.GetEnvironmentVariable("DALLEFEN_LOCATION");
            if (string.IsNullOrEmpty(setting))
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            var parts = setting.Split(',');
            return new Location(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                                double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
