// Stand-in for MonkeyCache.FileStore: a file cache with expiry, one JSON file per key in a folder
// under the user's local application data named by ApplicationId.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    /// <summary>
    /// Offers only Add, Get, IsExpired, Exists, Empty and EmptyAll, and Add takes no ETag;
    /// MonkeyCache's Barrel also has GetKeys, GetExpiration, GetETag and Barrel.Create for a cache
    /// folder of one's own choice, none of which this stub provides.
    /// </summary>
    public class Barrel : IBarrel
    {
        private static readonly object locker = new object();
        private static readonly Lazy<Barrel> current = new Lazy<Barrel>(() => new Barrel());

        /// <summary>Names the cache folder; must be set before the cache is used.</summary>
        public static string ApplicationId { get; set; }

        public static IBarrel Current => current.Value;

        private Barrel()
        {
        }

        private class Entry
        {
            public DateTime ExpiresUtc { get; set; }
            public string Contents { get; set; }
        }

        private static string Folder
        {
            get
            {
                if (string.IsNullOrEmpty(ApplicationId))
                    throw new InvalidOperationException("Barrel.ApplicationId must be set before the cache is used.");

                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationId, "MonkeyCache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string GetPath(string key)
            => Path.Combine(Folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".json");

        private static Entry Read(string key)
        {
            var path = GetPath(key);
            return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));

            var entry = new Entry { ExpiresUtc = DateTime.UtcNow.Add(expireIn), Contents = JsonConvert.SerializeObject(data) };
            lock (locker)
            {
                File.WriteAllText(GetPath(key), JsonConvert.SerializeObject(entry));
            }
        }

        public T Get<T>(string key)
        {
            lock (locker)
            {
                var entry = Read(key);
                return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Contents);
            }
        }

        public bool IsExpired(string key)
        {
            lock (locker)
            {
                var entry = Read(key);
                return entry == null || entry.ExpiresUtc < DateTime.UtcNow;
            }
        }

        public bool Exists(string key)
        {
            lock (locker)
            {
                return File.Exists(GetPath(key));
            }
        }

        public void Empty(params string[] key)
        {
            lock (locker)
            {
                foreach (var k in key)
                    File.Delete(GetPath(k));
            }
        }

        public void EmptyAll()
        {
            lock (locker)
            {
                foreach (var file in Directory.GetFiles(Folder, "*.json"))
                    File.Delete(file);
            }
        }
    }
}
