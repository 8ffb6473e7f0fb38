/*
 * Provides placeholder PlayInfo and ProfileData implementations for when there is no data: play
 * info with no last-played time and zero plays, and profile data that enumerates nothing but still
 * answers per-profile lookups. Each type exposes a shared static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker
{    
    public struct EmptyPlayInfo : PlayInfo
    {
        public DateTime? LastPlayedTime { get { return null; } }

        public int PlayCount { get { return 0; } }

        public static PlayInfo Instance = new EmptyPlayInfo();
    }

    public class EmptyProfileData<T> : ProfileData<T>
    {
        private Eldelin.Returns<T> _cb_get;

        public EmptyProfileData(Eldelin.Returns<T> cb_get)
        {
            _cb_get = cb_get;
        }
        public T this[Api.Profile profile]
        {
            get
            {
                // With no callback the lookup falls back to default(T); the profile argument is
                // ignored either way.
                if (_cb_get != null)
                    return _cb_get();

                return default(T);
            }
        }

        public IEnumerator<Tuple<Sooid, T>> GetEnumerator() { yield break; }

        IEnumerator IEnumerable.GetEnumerator() { yield break; }

        /// <summary>
        /// As a static field of a generic class, there is one Instance per type argument.
        /// </summary>
        public static EmptyProfileData<T> Instance = new EmptyProfileData<T>(() => default(T));
    }

    public class EmptyPlayInfoProfileData : ProfileData<PlayInfo>
    {
        private EmptyPlayInfoProfileData()
        {
        }

        public PlayInfo this[Api.Profile profile] { get { return EmptyPlayInfo.Instance; } }

        public IEnumerator<Tuple<Sooid, PlayInfo>> GetEnumerator() { yield break; }

        IEnumerator IEnumerable.GetEnumerator() { yield break; }

        public static EmptyPlayInfoProfileData Instance = new EmptyPlayInfoProfileData();
    }
}
