/*
 * Caches a value produced by a caller-supplied loader and reloads it once it is older than a
 * caller-supplied maximum age or after Invalidate has been called. The file also adapts a generic
 * request/response message socket to two payload forms: raw byte arrays, and JDictionary objects
 * carried as one-line UTF-8 JSON. The cache keeps one entry that is replaced whole, and a
 * generation counter that Invalidate increments and that each entry records when it is loaded.
 */
using System;
using System.Text;
using System.Threading;
using Base;
using Zalsabex.JSONExtensions;

namespace Eldelin 
{
    // DalriVik.cs - InvalidatingCache
    public sealed class InvalidatingCache<T> where T : class
    {
        /// <summary>
        /// When nowms is null, Environment.TickCount64 is used as the millisecond clock. maxage is
        /// read again on every Get, so the limit can change at run time.
        /// </summary>
        public InvalidatingCache(Func<T> load, Func<TimeSpan> maxage, Func<long> nowms = null)
        {
            _load   = load;
            _maxage = maxage;
            _nowms  = nowms ?? (() => Environment.TickCount64);
        }

        public T Get()
        {
            long maxagems = (long) _maxage().TotalMilliseconds;
            // A max age of zero or less turns caching off: the generation is bumped so any stored
            // entry goes stale, and load runs on every call without taking the lock.
            if (maxagems <= 0)
            {
                Invalidate();
                return _load();
            }

            // This check runs without the lock. It is repeated under the lock so that concurrent
            // misses run load only once.
            Entry e = _Fresh(maxagems);
            if (e != null) return e.Value;

            lock (_lock)
            {
                e = _Fresh(maxagems);
                if (e != null) return e.Value;

                // The generation is read before loading. If Invalidate runs during the load, the
                // entry keeps the older tag: for example, 3 is read, Invalidate makes it 4, the
                // entry stores 3, and _Fresh rejects it on the next Get.
                long gen = Interlocked.Read(ref _generation);
                T    v   = _load();
                Volatile.Write(ref _entry, new Entry { Value = v, Generation = gen, LoadedAtMs = _nowms() });
                return v;
            }
        }

        public void Invalidate()
        {
            // The stored entry is not cleared; it only stops matching the current generation.
            Interlocked.Increment(ref _generation);
        }

        private Entry _Fresh(long maxagems)
        {
            Entry e = Volatile.Read(ref _entry);
            if (e == null) return null;
            if (e.Generation != Interlocked.Read(ref _generation)) return null;
            // The age limit is inclusive. With a max age of 500 ms and an entry loaded at 1000,
            // the entry is already stale at 1500.
            if (_nowms() - e.LoadedAtMs >= maxagems) return null;
            return e;
        }

        private sealed class Entry
        {
            public T    Value;
            public long Generation;
            public long LoadedAtMs;
        }
        
        private readonly        Func<T>       _load;
        private readonly        Func<TimeSpan> _maxage;
        private readonly        Func<long>    _nowms;
        private readonly        object        _lock       = new object();
        private                 long          _generation = 0;
        private                 Entry         _entry      = null;
    }
}




namespace Eldelin 
{
    // DalriVik.cs - JsonMsgSocket
    public class JsonMsgSocket : MsgSocket<JDictionary,JDictionary, JsonMsgSocket.RequestContext>
    {
        protected override RequestContext _NewRequestContext(int rid)
        {
            return new RequestContext(this, rid);
        }

        protected override JDictionary _ConvertRequestMessage(byte[] msg)
        {
            // The cast throws if the decoded JSON is not a JDictionary.
            return (JDictionary)JSON.JsonDecode(Encoding.UTF8.GetString(msg));
        }

        public delegate void ResponseCallback(JDictionary jobj,bool isfinal);
        public void SendRequest(JDictionary jobj,ResponseCallback callback=null) {
            _SendRequest(
                Encoding.UTF8.GetBytes(jobj.ToOneLine()),
                (res,isfinal)=> {
                    JDictionary d=null;
                    string s="<NULL>";
                    // If decoding fails or the result is not a JDictionary, the response is logged
                    // and dropped, and the callback is not called for it. s stays "<NULL>" if the
                    // UTF-8 decode itself throws.
                    try  {
                        s=Encoding.UTF8.GetString(res);
                        d=(JDictionary)JSON.JsonDecode(s);
                    } catch {
                        Log.WriteError("[JsonMsgSocket] failed to parse response: {0}",s);
                        return;
                    }
                     
                    if (callback!=null) {
                        callback(d,isfinal);
                    }
                });
        }

        public class RequestContext : _RequestContext {
            public RequestContext(JsonMsgSocket msock,int rid) : base(msock,rid) { }
            public void Respond(JDictionary jo)
            {
                // Responses use the same one-line UTF-8 JSON encoding as SendRequest.
                _Respond(Encoding.UTF8.GetBytes(jo.ToOneLine()));
            }

            public void RespondNonFinal(JDictionary jo)
            {
                _RespondNonFinal(Encoding.UTF8.GetBytes(jo.ToOneLine()));
            }
        }
    }
}




namespace Eldelin {

    public class MsgSocket : MsgSocket<byte[],byte[],MsgSocket.RequestContext>
    {
        protected override RequestContext _NewRequestContext(int rid)
        {
            return new RequestContext(this,rid);
        }

        protected override byte[] _ConvertRequestMessage(byte[] msg)
        {
            // The raw form hands request bytes through unchanged.
            return msg;
        }

        public delegate void ResponseCallback(byte[] response, bool isfinal);
        public void SendRequest(byte[] req,ResponseCallback callback = null) {
            // The callback is wrapped so that a null callback is allowed.
            _SendRequest(req, (res, isfinal) => {
                if (callback != null)
                {
                    callback(res, isfinal);
                }
            });
        }

        public class RequestContext : _RequestContext {
            internal RequestContext(MsgSocket msock,int rid) : base(msock,rid) { }
        }
    }
}
