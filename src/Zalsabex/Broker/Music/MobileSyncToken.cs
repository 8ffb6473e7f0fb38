/*
 * Holds a sync token made of a process version, an id and an optional sequence number, and
 * round-trips it through the colon-separated text "version:id:seq". New starts at the current
 * version with a fresh GUID id and sequence 0, Increment yields the next token for the same id,
 * and Parse rebuilds a token from text. Equality compares all three parts.
 */
using System;
using Base;

namespace Zalsabex.Broker.Music;

public class MobileSyncToken
{
    public int _syncprocessversion;
    public string _id;
    public int? _seq; // can be incremented with each batch, null - incrementing is unsupported for this device

    public const int CurrentSyncProcessVersion = 9;

    private MobileSyncToken(int syncprocessversion, string id, int? seq)
    {
        _syncprocessversion = syncprocessversion;
        _id = id;
        _seq = seq;
    }

    private MobileSyncToken(string s)
    {
        // version1:id[:seq]
        var ss = s.Split(':');
        if (ss.Length == 2)
        {
            _syncprocessversion = ss[0].ParseInt();
            _id = ss[1];
        }
        else if (ss.Length == 3)
        {
            _syncprocessversion = ss[0].ParseInt();
            _id = ss[1];
            // An empty third part, which ToString writes for a null Seq, parses back to null, so
            // "9:abc:" gives a null seq.
            _seq = ss[2] == "" ? null : ss[2].ParseInt();
        }
        else
        {
            throw new FormatException("invalid mobile sync token: '" + s + "'");
        }
    }

    public static MobileSyncToken New()
    {
        return new MobileSyncToken(CurrentSyncProcessVersion, Guid.NewGuid().ToString("n"), 0);
    }

    public MobileSyncToken Increment()
    {
        // Always stamps the current version, so incrementing a token parsed at an older version
        // upgrades it, and a null Seq restarts at 1.
        return new MobileSyncToken(CurrentSyncProcessVersion, Id, (Seq ?? 0) + 1);
    }

    public static MobileSyncToken Parse(string s)
    {
        return new MobileSyncToken(s);
    }

    public int SyncProcessVersion => _syncprocessversion;
    public string Id => _id;
    public int? Seq => _seq;

    public override string ToString()
    {
        return $"{SyncProcessVersion}:{Id}:{Seq}";
    }

    public override int GetHashCode()
    {
        return SyncProcessVersion.GetHashCode() ^ Id.GetHashCode() ^ (Seq ?? -1).GetHashCode();
    }

    public override bool Equals(object? oo)
    {
        if (oo is MobileSyncToken s)
            return SyncProcessVersion == s.SyncProcessVersion && Id == s.Id && Seq == s.Seq;
        return false;
    }
}
