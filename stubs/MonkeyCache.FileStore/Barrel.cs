// Stands in for MonkeyCache.FileStore, which is not served here: a cache of JSON values with an
// expiry, one file per key in LocalApplicationData/<ApplicationId>. The folder is worked out at
// each call, since the phone's folder can change while the process runs.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel
    {
        /// <summary>Name of the app's cache folder; must be set before the first call.</summary>
        public static string ApplicationId { get; set; }

        public static Barrel Current { get; } = new Barrel();

        readonly object gate = new object();

        class Entry
        {
            public string Key { get; set; }
            public DateTime ExpiresUtc { get; set; }
            public string Data { get; set; }
        }

        static string Folder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ApplicationId))
                    throw new InvalidOperationException("Barrel.ApplicationId must be set before the cache is used.");
                // DoNotVerify: without it the path is "" when the folder does not exist yet, and the
                // cache would land in the working directory.
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                return Path.Combine(appData, ApplicationId);
            }
        }

        static string FileOf(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("A key is required.", nameof(key));
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Folder, BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + ".json");
            }
        }

        Entry Read(string key)
        {
            var file = FileOf(key);
            lock (gate)
            {
                if (!File.Exists(file))
                    return null;
                try
                {
                    var entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file));
                    return entry?.Key == key ? entry : null;
                }
                catch (JsonException)
                {
                    return null; // a damaged file counts as missing
                }
            }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry { Key = key, ExpiresUtc = DateTime.UtcNow.Add(expireIn), Data = JsonConvert.SerializeObject(data) };
            var file = FileOf(key);
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(entry));
            }
        }

        /// <summary>The stored value, expired or not; default when the key is not in the cache.</summary>
        public T Get<T>(string key)
        {
            var entry = Read(key);
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        /// <summary>True when the key is not in the cache or its time is up.</summary>
        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || DateTime.UtcNow >= entry.ExpiresUtc;
        }

        public void EmptyAll()
        {
            var folder = Folder;
            lock (gate)
            {
                if (!Directory.Exists(folder))
                    return;
                foreach (var file in Directory.GetFiles(folder, "*.json"))
                    File.Delete(file);
            }
        }
    }
}
