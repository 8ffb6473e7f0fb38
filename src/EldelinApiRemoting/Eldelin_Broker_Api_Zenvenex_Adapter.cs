/*
 * Adapts the Zenvenex broker API object to a tagged binary remoting format, in both directions. On
 * the side that holds the real object, Serialize writes its non-default properties as numbered
 * tags ending with tag 0. Call decodes a method id and its arguments from a byte buffer, invokes
 * the matching Zenvenex method, and returns the result as bytes through a callback. On the other
 * side, Create builds a proxy for an object id, and Populate forwards incoming property data to
 * that proxy. The shared IRemotingContext is the only state; it encodes and decodes nested objects
 * and is handed to every proxy.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

/// <summary>
/// Maps the Zenvenex service object to the remoting wire format. Serialize writes its state as tagged
/// fields, and Call dispatches numbered remote calls to it, returning each result as bytes through
/// a callback.
/// </summary>
public class Eldelin_Broker_Api_Zenvenex_Adapter : ITypeAdapter
{
    /// <summary>
    /// The context given to the constructor. Serialize and Call use it for every value that is not
    /// a plain int, bool or string: PutObject encodes such a value and GetObject decodes one.
    /// Create also passes it on to each proxy.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Zenvenex_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Zenvenex_Proxy(_cx, oid);
    }

    /// <summary>
    /// Forwards property data unchanged to the proxy, together with the shared read position.
    /// Because of the cast, obj must be a proxy built by Create, and any other type throws
    /// InvalidCastException. pos is passed by ref, so the proxy's reads advance the caller's
    /// position.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var o = (Eldelin_Broker_Api_Zenvenex_Proxy) obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Serialize expects an object of type Zalsabex.Broker.Api.Zenvenex, and any other type
        // makes this cast throw.
        var o = (Zalsabex.Broker.Api.Zenvenex) obj;

        // Each field is written as a FlexInt tag followed by its value, and only when the value
        // differs from its type's default (enum 0, null or false). For example, if only Username
        // is set and IsStreamingCapable is true, the output is tag 2, the string, tag 4, true, and
        // then the closing tag 0. The tag numbers fix what each field means on the wire.
        if (o.LoginStatus != (Zalsabex.Broker.Api.LoginStatus) 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            // The enum travels as its integer value, so reordering or renumbering LoginStatus
            // members changes what peers decode. Value 0 is never written, because the reader
            // assumes it when tag 1 is absent.
            RemotingUtils.WriteInteger((int) o.LoginStatus, stream);
        }
        // Strings are written only when non-null. The same rule covers UserId under tag 3 and
        // SubscriptionType under tag 5.
        if (o.Username != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Username, stream);
        }
        if (o.UserId != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(o.UserId, stream);
        }
        // Booleans are written only when true, so a false flag produces no bytes. The value that
        // follows tag 4, 6 or 7 is therefore always true.
        if (o.IsStreamingCapable != false) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(o.IsStreamingCapable, stream);
        }
        if (o.SubscriptionType != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.SubscriptionType, stream);
        }
        if (o.HasValidSubscription != false) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(o.HasValidSubscription, stream);
        }
        if (o.SupportsDesiredStreamFormat != false) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(o.SupportsDesiredStreamFormat, stream);
        }
        // Tag 8 is the only field whose value is a nested object. It goes through the context's
        // PutObject rather than a RemotingUtils writer, so its byte layout is decided by the
        // context.
        if (o.AvailableDesiredStreamFormat != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(o.AvailableDesiredStreamFormat, stream);
        }
        // This follows the LoginStatus rule: the enum is sent as its int value under tag 9 and
        // left out when it is 0.
        if (o.DesiredStreamFormat != (Zalsabex.Broker.Api.ZenvenexStreamFormat) 0) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger((int) o.DesiredStreamFormat, stream);
        }

        // Tag 0 ends the field list and is written every time. An object whose state is all
        // defaults therefore serializes to this terminator alone.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Binding needs no work here, because the adapter keeps no per-object state.
    /// </summary>
    public void Bind(object obj)
    {
    }

    /// <summary>
    /// For the same reason, nothing is released on unbind.
    /// </summary>
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Dispatches one remote call. methodid picks the Zenvenex method, and the arguments are
    /// decoded from r in the order the caller wrote them, starting at pos and leaving pos just past
    /// the last argument. Most cases pass a lambda to the service method and call cb_result from
    /// inside it, so the reply may come after Call has returned. A successful result becomes
    /// serialized bytes, while a failed one is wrapped into a Result&lt;byte[]&gt; with no value
    /// written.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The object is cast once, and every case calls its method on this service instance.
        var t = (Zalsabex.Broker.Api.Zenvenex) obj;

        switch (methodid) {
            // Cases 1083 to 1088, 1094 and 1100 to 1102 share one shape. Two ints are read in
            // order as p1 and then p2, and the whole result value is written with a single
            // PutObject call. Since both arguments are plain ints, swapping the two reads would
            // silently swap the arguments.
            case 1083: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    // The arguments are passed in the order they were read. The lambda runs
                    // whenever the service reports its result, which may be after this case has
                    // already hit break.
                    t.GetFeaturedReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            // The MemoryStream belongs to this reply only. ToArray copies its
                            // contents before the using block disposes it, so the bytes handed to
                            // cb_result stay valid afterwards.
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            // On failure nothing is serialized. The failed result goes to the
                            // Result<byte[]> constructor, so the caller receives a failure instead
                            // of bytes.
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1084: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetRecentlyPlayedReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1085: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetRecentReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1086: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetPopularReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1087: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetRecommendedArtists(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1088: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetRecommendedReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1089: {
                    // Cases that take a performer decode it first with the context's GetObject and
                    // cast it. If the decoded object is of another type, the cast throws
                    // InvalidCastException before the service is called. Here two ints follow the
                    // performer.
                    var p1 = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetArtistRecentReleases(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1090: {
                    // The layout matches case 1089: a performer object, then two ints.
                    var p1 = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetArtistReleases(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1091: {
                    var p1 = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);

                    // Unlike most cases, this reply is a list built by hand. BeginLengthPrefix
                    // returns a position that EndLengthPrefix later receives, and between them the
                    // code writes the element count and then each string inline. For example, a
                    // result of two strings gives the count 2, followed by both strings in list
                    // order.
                    t.GetArtistPerformanceYears(p1, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                                RemotingUtils.WriteInteger(result.Value.Count, stream);

                                foreach (var r400 in result.Value) {
                                    RemotingUtils.WriteString(r400, stream);
                                }

                                RemotingUtils.EndLengthPrefix(stream, lenpos);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1092: {
                    var p1 = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
                    // The arguments here are mixed: a performer object, a string, then two ints.
                    // The reads must follow exactly this sequence.
                    string p2 = RemotingUtils.ReadString(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);
                    int p4 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetArtistShowsByYear(p1, p2, p3, p4, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1093: {
                    // The layout matches case 1089: a performer object followed by two ints.
                    var p1 = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetPopularArtistReleases(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1094: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetFavoriteReleases(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1095: {
                    // The first argument is a plain string read with ReadString, not an object
                    // decoded through the context.
                    string p1 = RemotingUtils.ReadString(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetSongReleases(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1096: {
                    // The int list is encoded as a leading integer, then the element count, then
                    // that many integers. All three parts must be read so that pos lands on p2.
                    // For example, a count of 3 reads three more ints before p2 and p3. The count
                    // also sets the List capacity, and List<int> throws
                    // ArgumentOutOfRangeException for a negative capacity.
                    int p1n = RemotingUtils.ReadInteger(r, ref pos);
                    System.Collections.Generic.IList<int> p1;
                    int p1c = RemotingUtils.ReadInteger(r, ref pos);
                    p1 = new System.Collections.Generic.List<int>(p1c);
                    for (int p1i = 0; p1i < p1c; p1i++) {
                        int p1j = RemotingUtils.ReadInteger(r, ref pos);
                        p1.Add(p1j);
                    }

                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetReleasesByVenues(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1097: {
                    string p1 = RemotingUtils.ReadString(r, ref pos);
                    // The token arrives as an object decoded by the context and is unboxed to
                    // CancellationToken. Search is given no callback here, and this case does not
                    // call cb_result.
                    var p2 = (System.Threading.CancellationToken) _cx.GetObject(r, ref pos);

                    t.Search(p1, p2);
                }
                break;
            case 1098: {

                    // No arguments are read, so pos stays where it was. The reply is
                    // length-prefixed as in case 1091, but each element is written with the
                    // context's PutObject instead of WriteString.
                    t.GetAllPerformanceYears(result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                                RemotingUtils.WriteInteger(result.Value.Count, stream);

                                foreach (var r401 in result.Value) {
                                    _cx.PutObject(r401, stream);
                                }

                                RemotingUtils.EndLengthPrefix(stream, lenpos);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1099: {
                    // A single int is the only argument, and the result is serialized whole.
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetArtistsByYear(p1, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1100: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetFavoriteArtists(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1101: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetFeaturedArtists(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1102: {
                    int p1 = RemotingUtils.ReadInteger(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetAllArtists(p1, p2, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1103: {
                    // The first argument is an AlbumLite decoded through the context, followed by
                    // two ints.
                    var p1 = (Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(r, ref pos);
                    int p2 = RemotingUtils.ReadInteger(r, ref pos);
                    int p3 = RemotingUtils.ReadInteger(r, ref pos);

                    t.GetSimilarReleases(p1, p2, p3, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1104: {
                    string p1 = RemotingUtils.ReadString(r, ref pos);

                    // StartOauth receives one string argument, and its result value is serialized
                    // whole with PutObject.
                    t.StartOauth(p1, result => {
                        if (result.IsSuccess) {
                            using (var stream = new System.IO.MemoryStream()) {
                                _cx.PutObject(result.Value, stream);
                                cb_result(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1105: {

                    // PollOauth takes no arguments and no callback, so this case leaves pos
                    // unchanged and sends no reply itself.
                    t.PollOauth();
                }
                break;
            case 1106: {

                    // Success carries no value. RemotingUtils.EmptyBytes is sent as the reply
                    // body, so the caller learns only whether the call succeeded.
                    t.RetryOauth(result => {
                        if (result.IsSuccess) {
                            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1107: {

                    // Like case 1105, this reads nothing and sends no reply of its own.
                    t.ClearLogin();
                }
                break;
            case 1108: {
                    // The flag is read with ReadBoolean, the same primitive Serialize uses to
                    // write booleans.
                    bool p1 = RemotingUtils.ReadBoolean(r, ref pos);

                    t.SetDisabled(p1, result => {
                        if (result.IsSuccess) {
                            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            case 1109: {
                    // The format is read as an int and cast to the enum. The cast does not check
                    // that the value is one of the defined ZenvenexStreamFormat members.
                    var p1 = (Zalsabex.Broker.Api.ZenvenexStreamFormat) RemotingUtils.ReadInteger(r, ref pos);

                    // As in cases 1106 and 1108, success is reported with EmptyBytes rather than a
                    // serialized value.
                    t.SetDesiredStreamFormat(p1, result => {
                        if (result.IsSuccess) {
                            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                        } else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                }
                break;
            default:
                // An unrecognized id, such as 1110, throws here instead of replying, and cb_result
                // is never called. Because of the using alias at the top, this is the remoting
                // library's MissingMethodException and not System.MissingMethodException.
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
