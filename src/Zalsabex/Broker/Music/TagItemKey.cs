using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Identifies a tag entry by kind plus whichever id fields apply to it. Unused fields stay
    /// null.
    /// </summary>
    internal struct TagItemKey: IEquatable<TagItemKey>
    {
        public MusicDb.TagItemType Type;
        public Sooid? ItemId;
        public string GenreId;
        public long? TinyItemId;
        public long? FileKey;
        public Guid? StorageBackendId;

        public TagItemKey(MusicDb.TagItem item)
        {
            Type=item.Type;
            ItemId=item.ItemId;
            TinyItemId=item.TinyItemId;
            FileKey=item.TinyFileKey;
            StorageBackendId=item.StorageBackendId;
            GenreId=item.Genre;
        }

        public bool Equals(TagItemKey other)
        {
            // Matching either TinyItemId or ItemId is enough for equality, while the file key,
            // backend and genre must match exactly. An id that is null on both sides matches only
            // when the other id matches too. Because of the OR, this equality is not transitive.
            return Type==other.Type
                 && ((TinyItemId==other.TinyItemId && ItemId==other.ItemId) || (TinyItemId!=null && TinyItemId==other.TinyItemId) || (ItemId!=null && ItemId==other.ItemId)) && FileKey==other.FileKey && StorageBackendId==other.StorageBackendId
                 && GenreId==other.GenreId;
        }

        public override bool Equals(object o)
        {
            if(o is TagItemKey)
            {
                var a=(TagItemKey)o;
                return Equals(a);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash leaves out TinyItemId and ItemId, since equality can hold through either
            // one, so keys that are equal always hash the same.
            return Type.GetHashCode() ^ (GenreId?.GetHashCode()??0) ^ (FileKey?.GetHashCode()??0) ^ (StorageBackendId?.GetHashCode()??0);
        }

        public override string ToString()
        {
            return "TagItemKey[Type=" + Type + " ItemId=" + ItemId + " GenreId=" + GenreId + " TinyItemId=" + TinyItemId + " FileKey=" + FileKey + " StorageBackendId=" + StorageBackendId + "]";
        }
    }
}
