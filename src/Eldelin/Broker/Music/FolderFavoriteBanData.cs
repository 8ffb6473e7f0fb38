using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Profile folder favorite/ban bucket item - tied to a profile.  Each profile has it's own bucket.
    /// Key for this is ProfileId:LocationId:RelativePath (unique per profile per LocationId:RelativePath)
    /// This information is tied directly to a Profile.
    /// 
    /// We assume that any folders in BucketFolderFavoriteBan are not favorited and not banned until proven
    /// otherwise.  This allows us to change the default logic for a tree of folders in one simple update if
    /// needed in the future.  This means that we only make this bucket grow if folders are actually banned.
    /// 
    /// In an effort to conserve resources, we also assume this bucket does not change very often.  As such,
    /// we have some thought for watching it.  If changes do need to be watched and we see perf issues,
    /// we can look at adding some indexing: obviously, state is a good candidate.  Right now we don't
    /// concern ourselves too much since folder changes in favorite/ban are an edge case.  They are settable
    /// by changing content types on a folder in the media settings panes, and we find this to not re-occur
    /// very often.
    /// </summary>
    public class FolderFavoriteBanData
    {
        /// <summary>
        /// This is used to look up this favorite/ban datum - UPDATE: this is a personal id.  All broker and
        /// server rows should be under the same personal id for a favorited folder.
        /// </summary>
        public Guid ProfileId { get; set; }

        /// <summary>
        /// Unique id representing the locator of the root node (library) containing the folder.
        /// </summary>
        public Guid LocationId { get; set; }

        /// <summary>
        /// Path to the folder from the root node.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Is this favorite media, banned, or unknown?
        /// </summary>
        public ProfileMediaState State { get; set; }

        /// <summary>
        /// The time the state changed.
        /// </summary>
        public DateTime StateTimestamp { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public FolderFavoriteBanData()
        {
        }

        /// <summary>
        /// A new key object is built on every access from LocationId and RelativePath, which are
        /// the parts of the key below the profile.
        /// </summary>
        public FolderKey FolderKey
        {
            get
            {
                return new FolderKey { LocationId = LocationId, RelativePath = RelativePath };
            }
        }

        public FolderFavoriteBanData(Guid profile_id, Guid locationid, string relativepath, ProfileMediaState state, DateTime statetimestamp)
        {
            ProfileId = profile_id;
            LocationId = locationid;
            RelativePath = relativepath;
            State = state;
            StateTimestamp = statetimestamp;
        }

        /// <summary>
        /// Only State and StateTimestamp are in the value. ProfileId, LocationId and RelativePath
        /// come from the key ProfileId:LocationId:RelativePath.
        /// </summary>
        public FolderFavoriteBanData(Guid profile_id, Guid locationid, string relativepath, byte[] r)
        {
            int pos = 0;
            ProfileId = profile_id;
            LocationId = locationid;
            RelativePath = relativepath;
            State = (ProfileMediaState)BinaryHelper.ReadByte(r, ref pos);
            StateTimestamp = BinaryHelper.ReadDateTime(r, ref pos);
        }

        /// <summary>
        /// The value holds just the state byte and its timestamp. The folder identity lives only in
        /// the key, so changing RelativePath means writing under a new key.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteByte((byte)State, bbs);
                BinaryHelper.WriteDateTime(StateTimestamp, bbs);
                return bbs.Buffer.Retain();
            }
        }
    }
}
