/*
 * Converts EditExplicitTagParameters objects to and from the broker's byte format. There are
 * twenty-four properties: eight boolean Clear flags and sixteen Add and Remove lists for albums,
 * tracks, works, performers, composers, genres, playlists and tags. Serialize writes each present
 * property as a flex-int id followed by its value and ends with a 0 id. Populate walks the same
 * id/value pairs in a byte array until it reads that 0. List elements are nested objects that go
 * through the shared IRemotingContext in both directions, and Call turns down every method.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using Base;
using System.IO;
using System.Linq;

/// <summary>
/// Holds no state apart from _cx, so each call works only on the object, byte array, pos or stream
/// passed to it.
/// </summary>
public class Eldelin_Broker_Api_EditExplicitTagParameters_Adapter : ITypeAdapter {
    /// <summary>
    /// GetObject reads one nested object from the byte array and moves pos past it; PutObject
    /// writes one to the stream.
    /// </summary>
    private readonly IRemotingContext _cx;
    /* ctor */ public Eldelin_Broker_Api_EditExplicitTagParameters_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Bounds a list's starting capacity by the bytes left after pos, so a large count read from
    /// the input does not by itself reserve a large array. A negative count, or pos past the end,
    /// gives 0. Example: count 1000000, r.Length 100 and pos 40 give Math.Min(1000000, 60) = 60.
    /// The loop still reads c elements, so the list grows past this capacity when more are present.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos) {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }
    /// <summary>
    /// Returns a new parameters object for Populate to fill; oid plays no part in it.
    /// </summary>
    public object Create(long oid) {
        return new EditExplicitTagParameters();
    }
    /// <summary>
    /// Reads id/value pairs starting at pos and leaves pos just past the closing 0. Each id indexes
    /// props, and the switch runs on the mapped LocalId rather than on the raw id. Ids may come in
    /// any order. An id that repeats overwrites the earlier value, and for a list it replaces the
    /// old list with a new one. Properties that never appear keep whatever value obj already had.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        EditExplicitTagParameters o = (EditExplicitTagParameters)obj;
        // ReadFlexInt advances pos, and the pattern binds id and ends the loop when it is 0, the
        // terminator Serialize writes last.
        while (RemotingUtils.ReadFlexInt(r, ref pos) is var id and not 0) {
            var prop = props[id];
            switch (prop.LocalId) {
                // A mapping whose LocalId this adapter does not handle is passed to prop.Skip,
                // which moves pos past its value so the next id lines up.
                default: { prop.Skip(r, ref pos); break; }
                case 1: {
                    // The flag is stored as sent; Serialize sends it only when true, so a false
                    // value is normally conveyed by its absence.
                    o.ClearAlbums = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 2: {
                    // The integer ahead of the count matches Serialize's
                    // BeginLengthPrefix/EndLengthPrefix wrapper around the list. It is read only
                    // to step pos past it, and its value is not checked against anything.
                    RemotingUtils.ReadInteger(r, ref pos);
                    // c is the element count. Zero gives an empty, non-null list, and a negative
                    // value also gives an empty list because the loop body never runs.
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveAlbums = new List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            // GetObject reads one nested object and moves pos. The cast throws
                            // InvalidCastException for a non-null object of another type, while a
                            // null is added as a null entry.
                            var v = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                            o.RemoveAlbums.Add(v);
                    }
                    break;
                }
                case 3: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddAlbums = new List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                            o.AddAlbums.Add(v);
                    }
                    break;
                }
                case 4: {
                    o.ClearTracks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 5: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddTracks = new List<Zalsabex.Broker.Api.TrackBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                            o.AddTracks.Add(v);
                    }
                    break;
                }
                case 6: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveTracks = new List<Zalsabex.Broker.Api.TrackBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                            o.RemoveTracks.Add(v);
                    }
                    break;
                }
                case 7: {
                    o.ClearWorks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 8: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddWorks = new List<Zalsabex.Broker.Api.WorkBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                            o.AddWorks.Add(v);
                    }
                    break;
                }
                case 9: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveWorks = new List<Zalsabex.Broker.Api.WorkBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                            o.RemoveWorks.Add(v);
                    }
                    break;
                }
                case 10: {
                    o.ClearPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 11: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddPerformers = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                            o.AddPerformers.Add(v);
                    }
                    break;
                }
                case 12: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemovePerformers = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                            o.RemovePerformers.Add(v);
                    }
                    break;
                }
                case 13: {
                    o.ClearComposers = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 14: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    // Composers use PerformerBase as the element type, the same as the performer
                    // lists in cases 11 and 12.
                    o.AddComposers = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                            o.AddComposers.Add(v);
                    }
                    break;
                }
                case 15: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveComposers = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                            o.RemoveComposers.Add(v);
                    }
                    break;
                }
                case 16: {
                    o.ClearGenres = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 17: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddGenres = new List<Zalsabex.Broker.Api.GenreLite>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                            o.AddGenres.Add(v);
                    }
                    break;
                }
                case 18: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveGenres = new List<Zalsabex.Broker.Api.GenreLite>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                            o.RemoveGenres.Add(v);
                    }
                    break;
                }
                case 19: {
                    o.ClearPlaylists = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 20: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddPlaylists = new List<Zalsabex.Broker.Api.Playlist>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                            o.AddPlaylists.Add(v);
                    }
                    break;
                }
                case 21: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemovePlaylists = new List<Zalsabex.Broker.Api.Playlist>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                            o.RemovePlaylists.Add(v);
                    }
                    break;
                }
                case 22: {
                    o.ClearTags = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 23: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.AddTags = new List<Zalsabex.Broker.Api.TagBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.TagBase)_cx.GetObject(r, ref pos);
                            o.AddTags.Add(v);
                    }
                    break;
                }
                case 24: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c = RemotingUtils.ReadInteger(r, ref pos);
                    o.RemoveTags = new List<Zalsabex.Broker.Api.TagBase>(ListCapacity(c, r, pos));
                    for (int i = 0; i < c; ++i) {
                            var v = (Zalsabex.Broker.Api.TagBase)_cx.GetObject(r, ref pos);
                            o.RemoveTags.Add(v);
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Writes each set property as its id and then its value, in ascending id order from 1 to 24,
    /// and closes with a 0 id so Populate's loop ends. Lists are written only when non-null. An
    /// empty list is still sent with count 0, so the receiver gets an empty list, whereas a null
    /// list is left out and the receiver's property is untouched.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        EditExplicitTagParameters o = (EditExplicitTagParameters)obj;
        // Only a true flag is written; when ClearAlbums is false, nothing at all goes out for id
        // 1.
        if (o.ClearAlbums) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(o.ClearAlbums, stream);
        }
        if (o.RemoveAlbums != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // The count and all elements must be written between BeginLengthPrefix and
            // EndLengthPrefix using the same x. Populate reads one integer ahead of the count to
            // pass over this wrapper.
            var x = RemotingUtils.BeginLengthPrefix(stream);
            // The count goes first so Populate knows how many GetObject calls to make before the
            // next id.
            RemotingUtils.WriteInteger(o.RemoveAlbums.Count, stream);
            foreach (var v in o.RemoveAlbums) {
                // Elements go to PutObject in list order, and Populate adds them back in that same
                // order.
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.AddAlbums != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddAlbums.Count, stream);
            foreach (var v in o.AddAlbums) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearTracks) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(o.ClearTracks, stream);
        }
        if (o.AddTracks != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddTracks.Count, stream);
            foreach (var v in o.AddTracks) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemoveTracks != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemoveTracks.Count, stream);
            foreach (var v in o.RemoveTracks) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearWorks) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(o.ClearWorks, stream);
        }
        if (o.AddWorks != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddWorks.Count, stream);
            foreach (var v in o.AddWorks) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemoveWorks != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemoveWorks.Count, stream);
            foreach (var v in o.RemoveWorks) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearPerformers) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(o.ClearPerformers, stream);
        }
        if (o.AddPerformers != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddPerformers.Count, stream);
            foreach (var v in o.AddPerformers) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemovePerformers != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemovePerformers.Count, stream);
            foreach (var v in o.RemovePerformers) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearComposers) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(o.ClearComposers, stream);
        }
        if (o.AddComposers != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddComposers.Count, stream);
            foreach (var v in o.AddComposers) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemoveComposers != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemoveComposers.Count, stream);
            foreach (var v in o.RemoveComposers) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearGenres) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteBoolean(o.ClearGenres, stream);
        }
        if (o.AddGenres != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddGenres.Count, stream);
            foreach (var v in o.AddGenres) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemoveGenres != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemoveGenres.Count, stream);
            foreach (var v in o.RemoveGenres) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearPlaylists) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteBoolean(o.ClearPlaylists, stream);
        }
        if (o.AddPlaylists != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddPlaylists.Count, stream);
            foreach (var v in o.AddPlaylists) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemovePlaylists != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemovePlaylists.Count, stream);
            foreach (var v in o.RemovePlaylists) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.ClearTags) {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteBoolean(o.ClearTags, stream);
        }
        if (o.AddTags != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.AddTags.Count, stream);
            foreach (var v in o.AddTags) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        if (o.RemoveTags != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            var x = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.RemoveTags.Count, stream);
            foreach (var v in o.RemoveTags) {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, x);
        }
        // The 0 id ends the property run; without it, Populate would keep reading ids from
        // whatever bytes follow.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// This type needs no per-object setup or teardown, so Bind and Unbind do nothing.
    /// </summary>
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    /// <summary>
    /// Every method id is answered with Status.NotSupported through cb_result. args is never read,
    /// so pos stays where it was.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}

/* EOF */
