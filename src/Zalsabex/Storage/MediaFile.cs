/*
 * Describes one stored media file and converts it to and from a versioned byte layout, written and
 * read through the remoting helpers. ToByteArray and the byte[] constructor must keep the same
 * field order, so a change to one needs the same change to the other and a new Version. The copy
 * constructor takes every field of another instance but gives it a new key.
 */
using System;
using System.IO;
using System.Linq;
using Base;
using Base.IO;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Storage;

public class MediaFile
{
    public readonly string        UserVisiblePath;
    public readonly string        ClumpingPath;
    public readonly string        TargetPath;
    public readonly MediaFileType Type;
    public readonly Int64         Size;
    public readonly Int64         CreationTime;
    public readonly Int64         ModificationTime;
    public readonly byte[]        Signature;
    public readonly MultiDictionary<string, string> Tags;
    public readonly Sooid         Key;
    /// <summary>
    /// Written as the first byte; the byte[] constructor rejects any buffer whose first byte
    /// differs, so a buffer in another layout fails with FormatException instead of being misread.
    /// </summary>
    const int                     Version = 3;

    public MediaFile(
        Sooid           filekey,
        string          displaypath,
        string          clumpingpath,
        string          targetpath,
        Int64           ctime,
        Int64           mtime,
        byte[]          signature,
        Int64           size,
        MediaFileType   type,
        MultiDictionary<string, string> tags)
    {
        Key = filekey;
        Size = size;
        UserVisiblePath = displaypath;
        ClumpingPath = clumpingpath;
        TargetPath = targetpath;
        CreationTime = ctime;
        ModificationTime = mtime;
        // The array is stored by reference, so the caller and this instance share it.
        Signature = signature;
        Type = type;
        // Tags gets a new MultiDictionary built from the argument instead of the argument itself.
        Tags = new MultiDictionary<string, string>(tags);
    }

    public MediaFile(Sooid filekey, MediaFile tocopy)
        : this(
            filekey,
            tocopy.UserVisiblePath,
            tocopy.ClumpingPath,
            tocopy.TargetPath,
            tocopy.CreationTime,
            tocopy.ModificationTime,
            tocopy.Signature,
            tocopy.Size,
            tocopy.Type,
            tocopy.Tags)
    {
    }

    public bool IsAudio { get { return StorageUtils.IsAudioType(Type); } }
    public bool IsImage { get { return StorageUtils.IsImageType(Type); } }

    public byte[] ToByteArray()
    {
        using (var ret = new MemoryStream())
        {
            BinaryHelper.WriteByte(Version, ret);
            BinaryHelper.WriteSooid(Key, ret);
            BinaryHelper.WriteLong(Size, ret);
            BinaryHelper.WriteOptionalString(UserVisiblePath, ret);
            BinaryHelper.WriteOptionalString(ClumpingPath, ret);
            BinaryHelper.WriteOptionalString(TargetPath, ret);
            // ModificationTime is written before CreationTime, the reverse of the declaration
            // order, and the reader follows the same order.
            BinaryHelper.WriteLong(ModificationTime, ret);
            BinaryHelper.WriteLong(CreationTime, ret);
            BinaryHelper.WriteByteArray(Signature, ret);
            BinaryHelper.WriteInteger((int)Type, ret);
            // The reader loops exactly this many times, reading one key/value pair each time, so
            // this must equal the number of pairs written below; a key with two values, for
            // example, is written as two pairs that repeat the key.
            BinaryHelper.WriteInteger(Tags.ValueCount, ret);
            foreach (var tagvalues in Tags)
            {
                foreach (var value in tagvalues)
                {
                    BinaryHelper.WriteString(tagvalues.Key, ret);
                    BinaryHelper.WriteString(value, ret);
                }
            }
            
            return ret.ToArray();
        }
    }

    /// <summary>
    /// Reads the fields in the order ToByteArray writes them, with pos advanced by each helper
    /// call; Tags is rebuilt by adding each pair, so a repeated key collects its values again.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.SpacingRules",
        "SA1008:OpeningParenthesisMustBeSpacedCorrectly",
        Justification = "Reviewed. Suppression is OK here.")]
    public MediaFile(byte[] buf) 
    {
        var pos = 0;
        var version = BinaryHelper.ReadByte(buf, ref pos);
        if (version != Version)
            throw new FormatException(
                "unsupported version " + version + " for mediafile");
        
        Key = BinaryHelper.ReadSooid(buf, ref pos);
        Size = BinaryHelper.ReadLong(buf, ref pos);

        UserVisiblePath = BinaryHelper.ReadOptionalString(buf, ref pos);
        ClumpingPath = BinaryHelper.ReadOptionalString(buf, ref pos);
        TargetPath = BinaryHelper.ReadOptionalString(buf, ref pos);
        ModificationTime = BinaryHelper.ReadLong(buf, ref pos);
        CreationTime = BinaryHelper.ReadLong(buf, ref pos);
        Signature = BinaryHelper.ReadByteArray(buf, ref pos);
        Type = (MediaFileType)BinaryHelper.ReadInteger(buf, ref pos);
        Tags = new MultiDictionary<string, string>();
        var tagscount = BinaryHelper.ReadInteger(buf, ref pos);
        for (var i = 0; i < tagscount; ++i)
        {
            var key = BinaryHelper.ReadString(buf, ref pos);
            var value = BinaryHelper.ReadString(buf, ref pos);
            Tags.Add(key, value);
        }
    }
}
