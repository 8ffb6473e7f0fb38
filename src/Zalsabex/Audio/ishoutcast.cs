/*
 * Declares a media-type enum and a delegate that receives one stream-title string.
 */
using System;

namespace Zalsabex.Audio
{
    public enum ShoutcastMediaType
    {
        /// <summary>
        /// Being zero, Unknown is the value of any unassigned field of this type.
        /// </summary>
        Unknown = 0,
        Mp3,
        Aac,
        Flac,
        OggFlac
    }

    public delegate void IcyMetadataRecievedDelegate(String streamtitle);

}
