/*
 * Moves Image objects across the remoting layer. Create and Populate delegate to a proxy built on
 * the shared context. Serialize writes each non-null property as a flex-int tag and then its
 * value, using tags 1 to 11 in fixed order and ending with tag 0. Nested objects go through the
 * context's PutObject rather than a direct writer. Call has no method cases, so any id ends in
 * MissingMethodException.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Base;

public class Eldelin_Broker_Api_Image_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Image_Adapter(IRemotingContext cx)
        {
		_cx = cx;
        }

        public object Create(long oid)
        {
		return new Eldelin_Broker_Api_Image_Proxy(_cx, oid);
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
		var proxy = (Eldelin_Broker_Api_Image_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, System.IO.Stream stream)
        {
		var target = (Zalsabex.Broker.Api.Image)obj;
                // Each property is skipped when null, so a reader sees only the tags present. An
                // empty string is not null and is still written.
                if (target.Url != null)
                {
                        RemotingUtils.WriteFlexInt(1, stream);
                        RemotingUtils.WriteString(target.Url, stream);
                }
                if (target.TempKey != null)
                {
                        RemotingUtils.WriteFlexInt(2, stream);
                        RemotingUtils.WriteString(target.TempKey, stream);
                }
                if (target.Broker != null)
                {
                        RemotingUtils.WriteFlexInt(3, stream);
                        _cx.PutObject(target.Broker, stream, false);
                }
                if (target.ImageId != null)
                {
                        RemotingUtils.WriteFlexInt(4, stream);
                        // Fields 4 to 9 are checked against null and then written with the
                        // Optional writers, so those writers only ever receive a value here.
                        RemotingUtils.WriteOptionalLong(target.ImageId, stream);
                }
                if (target.Seq != null)
                {
                        RemotingUtils.WriteFlexInt(5, stream);
                        RemotingUtils.WriteOptionalInteger(target.Seq, stream);
                }
                if (target.OriginalWidth != null)
                {
                        RemotingUtils.WriteFlexInt(6, stream);
                        RemotingUtils.WriteOptionalInteger(target.OriginalWidth, stream);
                }
                if (target.OriginalHeight != null)
                {
                        RemotingUtils.WriteFlexInt(7, stream);
                        RemotingUtils.WriteOptionalInteger(target.OriginalHeight, stream);
                }
                if (target.Sizes != null)
                {
                        RemotingUtils.WriteFlexInt(8, stream);
                        RemotingUtils.WriteOptionalInteger(target.Sizes, stream);
                }
                if (target.OriginalFormat != null)
                {
                        RemotingUtils.WriteFlexInt(9, stream);
                        // The cast to int? lets OriginalFormat share the optional integer writer,
                        // so tag 9 is followed by its integer value.
                        RemotingUtils.WriteOptionalInteger((int?)target.OriginalFormat, stream);
                }
                if (target.OriginalFeatures != null)
                {
                        RemotingUtils.WriteFlexInt(10, stream);
                        // Broker (tag 3) and OriginalFeatures (tag 10) are written by the
                        // context's PutObject into the same stream, before the next tag.
                        _cx.PutObject(target.OriginalFeatures, stream, false);
                }
                if (target.DefaultAspect != null)
                {
                        RemotingUtils.WriteFlexInt(11, stream);
                        RemotingUtils.WriteString(target.DefaultAspect, stream);
                }
                // Tag 0 closes the field list because real tags start at 1. An Image with every
                // property null serializes to this single terminator.
                RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// The switch holds only its default case, so every method id throws MissingMethodException
        /// and cb_result is never called.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
                var target = (Zalsabex.Broker.Api.Image)obj;
                switch (methodid)
                {
                        default:
                        {
                                throw new MissingMethodException("unknown method id: " + methodid.ToString());
                        }
                }
        }
}
