using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for MessageTemplate.
    /// </summary>
    public class Eldelin_Broker_Api_MessageTemplate_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_MessageTemplate_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new MessageTemplate.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.MessageTemplate ();
        }

        ///<summary>Populate a MessageTemplate using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Both fields are strings, and a missing tag leaves the field
            // as it was.
            Zalsabex.Broker.Api.MessageTemplate o = (Zalsabex.Broker.Api.MessageTemplate)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // key
                    // The key and the template JSON are read as plain strings and are not
                    // validated here.
                    o.Key = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 2: // template_json
                    o.TemplateJson = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a MessageTemplate into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.MessageTemplate o = (Zalsabex.Broker.Api.MessageTemplate)obj;
            // A null key is omitted. An empty string is still written.
            if (o.Key != null /* a key that has been registered with the MessageTemplateService */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.Key, stream);
            }

            // The template JSON is sent as an opaque string. This adapter does not parse it.
            if (o.TemplateJson != null /* json that is deserialized into an instance of UIElement to for a graphical element. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.TemplateJson, stream);
            }

            // The zero tag closes the property list for Populate.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a MessageTemplate.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a MessageTemplate.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>MessageTemplate has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_MessageTemplate_Adapter
} // End of namespace Eldelin.Broker.Api
