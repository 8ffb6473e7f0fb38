/*
 * Bridges the PerformerQueryInfo API type and the remoting layer in both directions, with every
 * step going through the shared context _cx. Create makes a proxy for a remote object id, and
 * Populate hands incoming property bytes to that proxy. Serialize writes a local object's non-null
 * properties as numbered fields ended by a zero tag. Call maps an incoming method id to a method
 * on a local object: it reads the query string from the request bytes and sends back a
 * length-prefixed, counted list through the result callback, or passes on the failure. Bind and
 * Unbind do nothing.
 */
#pragma warning disable
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PerformerQueryInfo_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context supplied by the caller; Create hands it to each proxy, and PutObject on it
    /// writes nested values both in Serialize and in call replies.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerQueryInfo_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a new proxy on every call with no lookup, so two calls with the same oid give two
    /// distinct proxy instances.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerQueryInfo_Proxy(_cx, oid);
    }

    /// <summary>
    /// obj must be a proxy made by Create, or the cast throws InvalidCastException; pos is passed
    /// by ref so the caller's read position moves past whatever the proxy consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PerformerQueryInfo_Proxy p = (Eldelin_Broker_Api_PerformerQueryInfo_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Fields go out in a fixed order from tag 1 to tag 13, each as a tag number followed by its
    /// value, and null properties are skipped entirely rather than written as null. For example,
    /// with only Types and Countries set, the output is tag 1, Types, tag 13, Countries, tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        // Casts to the API type rather than the proxy type, so serializing needs a real
        // PerformerQueryInfo instance.
        Zalsabex.Broker.Api.PerformerQueryInfo p = (Zalsabex.Broker.Api.PerformerQueryInfo)obj;
        if (p.Types != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(p.Types, stream, false);
        }

        if (p.YearsActive != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(p.YearsActive, stream, false);
        }

        if (p.YearsAlive != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(p.YearsAlive, stream, false);
        }

        if (p.AlbumCount != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(p.AlbumCount, stream, false);
        }

        if (p.Locations != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(p.Locations, stream, false);
        }

        if (p.AllGenres != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(p.AllGenres, stream, false);
        }

        if (p.ToplevelGenres != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(p.ToplevelGenres, stream, false);
        }

        if (p.Periods != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(p.Periods, stream, false);
        }

        if (p.ComposerTags != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(p.ComposerTags, stream, false);
        }

        if (p.PerformerTags != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(p.PerformerTags, stream, false);
        }

        if (p.BirthPlaces != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(p.BirthPlaces, stream, false);
        }

        if (p.DeathPlaces != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(p.DeathPlaces, stream, false);
        }

        if (p.Countries != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(p.Countries, stream, false);
        }

        // Tag 0 closes the field list and is written even when every property is null, in which
        // case it is the only thing written.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Nothing is recorded or released when an object is bound or unbound for this type.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// The reply reaches the caller only through cb_result, whenever the invoked method calls its
    /// callback, so Call may return before any result is delivered.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.PerformerQueryInfo p = (Zalsabex.Broker.Api.PerformerQueryInfo)obj;
        switch (methodid)
        {
            case 964:
                {
                    // Reads the single query argument, moving pos past it, before the method is
                    // invoked.
                    string query = RemotingUtils.ReadString(r, ref pos);
                    p.GetComposerTags(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                // The reply is a length-prefixed block holding the item count
                                // followed by each item. The marker returned here has to reach
                                // EndLengthPrefix after the last item, so that the prefix covers
                                // the count and every item; three tags, for example, give a count
                                // of 3 and then three objects inside one block.
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                // ToArray copies the finished stream, prefix included, so the
                                // bytes stay valid after the using block disposes the stream.
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            // On failure no payload is written; the failed result is wrapped as a
                            // Result<byte[]> and passed straight on.
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    // The break runs right after GetComposerTags is started, not after its
                    // callback.
                    break;
                }

            case 965:
                {
                    string query = RemotingUtils.ReadString(r, ref pos);
                    // Same request and reply layout as the composer-tags case, calling
                    // GetPerformerTags instead.
                    p.GetPerformerTags(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    break;
                }

            case 966:
                {
                    string query = RemotingUtils.ReadString(r, ref pos);
                    // Same layout again, but the items are string histograms returned by
                    // GetBirthPlaces.
                    p.GetBirthPlaces(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<string> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    break;
                }

            case 967:
                {
                    string query = RemotingUtils.ReadString(r, ref pos);
                    // Same string-histogram reply, filled from GetDeathPlaces.
                    p.GetDeathPlaces(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<string> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    break;
                }

            case 968:
                {
                    string query = RemotingUtils.ReadString(r, ref pos);
                    // Same string-histogram reply, filled from GetCountries.
                    p.GetCountries(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<string> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    break;
                }

            case 969:
                {
                    string query = RemotingUtils.ReadString(r, ref pos);
                    // Same layout, with the items being genre histograms from GetGenres.
                    p.GetGenres(query, new ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>>>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream wri = new MemoryStream())
                            {
                                int _wri0 = RemotingUtils.BeginLengthPrefix(wri);
                                RemotingUtils.WriteInteger(result.Value.Count, wri);
                                foreach (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite> ri in result.Value)
                                {
                                    _cx.PutObject(ri, wri, false);
                                }

                                RemotingUtils.EndLengthPrefix(wri, _wri0);
                                cb_result(new Result<byte[]>(wri.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    }));
                    break;
                }

            case 970:
                {
                    ((IDisposable)p).Dispose();
                }
                break;

            default:
                // An unknown id throws rather than reporting through cb_result, so the caller gets
                // an exception instead of a failed result.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
