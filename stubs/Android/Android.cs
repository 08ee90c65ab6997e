// Stands in for Mono.Android, the Android API as Xamarin binds it: only the members that the head,
// Xamarin.Essentials, the toolkit's toast, Plugin.Media and the phone call. The phone is a folder on this
// machine, the setting DALLEFEN_DEVICE; what it is asked to open or toast goes to Phone.Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>What the phone was asked to open or show outside the app, for the screen to print.</summary>
    public static class Phone
    {
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DALLEFEN_DEVICE");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dallefen-phone");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static List<string> Log { get; } = new List<string>();

        internal static Java.IO.File Dir(string name)
        {
            var file = new Java.IO.File(Path.Combine(Folder, name));
            Directory.CreateDirectory(file.AbsolutePath);
            return file;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.AbsolutePath, name)) { }
        public string AbsolutePath { get; }
        public bool Mkdirs() { Directory.CreateDirectory(AbsolutePath); return true; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Environment
    {
        public static readonly string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Android.Runtime.Phone.Dir(type);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The version comes from the head's manifest, as Android reads it from the package.
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            return new PackageInfo { PackageName = (string)manifest.Attribute("package"), VersionName = (string)manifest.Attribute(android + "versionName") };
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }

        public string Action { get; }
        public Android.Net.Uri Data { get; set; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public override string ToString()
        {
            var text = Action + " " + Data;
            foreach (var extra in extras)
                text += $" {extra.Key}={extra.Value}";
            return text;
        }
    }

    public class Context
    {
        public virtual Java.IO.File FilesDir => Android.Runtime.Phone.Dir("files");
        public virtual string PackageName => PackageManager.GetPackageInfo(null, 0).PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>The phone opens another app for the intent; here it is written to the phone's log.</summary>
        public virtual void StartActivity(Intent intent) => Android.Runtime.Phone.Log.Add("opened: " + intent);

    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) => Application.Context = this;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        /// <summary>What the OS does to start an activity: made on the main thread, then created with no saved state.</summary>
        public static Activity Launch(Type activityType) => Xamarin.Forms.MainThread.Run(() =>
        {
            var activity = (Activity)System.Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            return activity;
        });
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; internal set; } = new Android.Content.Context();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        /// <summary>Tells the gallery about new files: the Pictures folder is the gallery, so it is only logged.</summary>
        public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, object callback)
        {
            foreach (var path in paths)
                Android.Runtime.Phone.Log.Add("media scanner: " + path);
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Android.Runtime.Phone.Log.Add("toast: " + text);
    }
}
