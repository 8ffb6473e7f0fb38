/*
 * Bridges ImageFeatures objects to the broker's remoting layer. Create and Populate hand work to a
 * proxy bound to the shared context. Serialize writes the object as tagged fields closed by tag 0.
 * Call has only a default case, so it rejects every method id.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Base;

public class Eldelin_Broker_Api_ImageFeatures_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_ImageFeatures_Adapter(IRemotingContext cx)
        {
		_cx = cx;
        }

        public object Create(long oid)
        {
		return new Eldelin_Broker_Api_ImageFeatures_Proxy(_cx, oid);
        }

        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
		var proxy = (Eldelin_Broker_Api_ImageFeatures_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, System.IO.Stream stream)
        {
		var target = (Zalsabex.Broker.Api.ImageFeatures)obj;
                // A null Faces list writes nothing but the closing 0, while an empty list still
                // writes tag 1 with a count of 0.
                if (target.Faces != null)
                {
                        RemotingUtils.WriteFlexInt(1, stream);
                        // The marker returned here goes back to EndLengthPrefix once the count and
                        // all rectangles are written. The whole list sits inside one prefix, and
                        // each rectangle sits inside its own nested prefix.
                        int _length_prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(target.Faces.Count, stream);
			foreach (var _i in target.Faces)
			{
				int _lp = RemotingUtils.BeginLengthPrefix(stream);
				{ ((ICustomValue<Zalsabex.Broker.Api.Rect>)CustomValues.Eldelin_Broker_Api_Rect_CustomValue).WriteTo(_i, stream); }
				RemotingUtils.EndLengthPrefix(stream, _lp);
			}
                        RemotingUtils.EndLengthPrefix(stream, _length_prefix);
                }
                RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
                var target = (Zalsabex.Broker.Api.ImageFeatures)obj;
                switch (methodid)
                {
                        default:
                        {
                                throw new MissingMethodException("unknown method id: " + methodid.ToString());
                        }
                }
        }
}
