// Stand-in for MonkeyCache: the cache interface the app uses.
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        /// <summary>Stores the data under the key; it counts as expired after expireIn.</summary>
        void Add<T>(string key, T data, TimeSpan expireIn);

        /// <summary>The data stored under the key, expired or not; default when there is none.</summary>
        T Get<T>(string key);

        /// <summary>True when the entry is past its expiry or does not exist.</summary>
        bool IsExpired(string key);

        bool Exists(string key);

        void Empty(params string[] key);

        void EmptyAll();
    }
}
