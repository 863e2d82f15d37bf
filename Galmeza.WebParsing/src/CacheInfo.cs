/*
 * Describes how a cached item is named and when it expires: by an absolute UTC date, by a time
 * span, or not at all. Each optional value has a Has flag, because DateTime and TimeSpan are
 * structs and their default values cannot mark absence.
 */
using System;

namespace Galmeza.WebParsing
{
    public class CacheInfo
    {
        private bool p_hasCacheName;
        private string p_cacheName;
        private bool p_hasExpirationDateUtc;
        private DateTime p_expirationDateUtc;
        private bool p_hasTimeSpan;
        private TimeSpan p_timeSpan;

        public bool HasCacheName { get { return p_hasCacheName; } }
        public string CacheName { get { return p_cacheName; } }
        public bool HasExpirationDateUtc { get { return p_hasExpirationDateUtc; } }
        public DateTime ExpirationDateUtc { get { return p_expirationDateUtc; } }
        public bool HasTimeSpan { get { return p_hasTimeSpan; } }
        public TimeSpan TimeSpan { get { return p_timeSpan; } }

        public CacheInfo()
        {
            // The parameterless form stores an empty name, while the other constructors store the
            // given name as is, which may be null.
            p_cacheName = "";
            p_hasCacheName = false;
            p_hasExpirationDateUtc = false;
            p_expirationDateUtc = default(DateTime);
            p_hasTimeSpan = false;
            p_timeSpan = default(TimeSpan);
        }

        public CacheInfo(string cacheName)
        {
            p_cacheName = cacheName;
            // HasCacheName is false for both null and empty names.
            p_hasCacheName = !String.IsNullOrEmpty(cacheName);
            p_hasExpirationDateUtc = false;
            p_expirationDateUtc = default(DateTime);
            p_hasTimeSpan = false;
            p_timeSpan = default(TimeSpan);
        }

        /// <summary>
        /// Each constructor sets at most one of the expiration date and the time span, so
        /// HasExpirationDateUtc and HasTimeSpan are never both true.
        /// </summary>
        public CacheInfo(string cacheName, DateTime expirationDateUtc)
        {
            p_cacheName = cacheName;
            p_hasCacheName = !String.IsNullOrEmpty(cacheName);
            p_hasExpirationDateUtc = true;
            p_expirationDateUtc = expirationDateUtc;
            p_hasTimeSpan = false;
            p_timeSpan = default(TimeSpan);
        }

        public CacheInfo(string cacheName, TimeSpan timeSpan)
        {
            p_cacheName = cacheName;
            p_hasCacheName = !String.IsNullOrEmpty(cacheName);
            p_hasExpirationDateUtc = false;
            p_expirationDateUtc = default(DateTime);
            p_hasTimeSpan = true;
            p_timeSpan = timeSpan;
        }
    }
}
