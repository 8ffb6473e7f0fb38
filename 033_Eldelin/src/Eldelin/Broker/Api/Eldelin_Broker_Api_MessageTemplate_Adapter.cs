using System.Linq;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for MessageTemplate.
    /// </summary>
    public class Eldelin_Broker_Api_MessageTemplate_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
    {
        private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_MessageTemplate_Adapter (Eldelin.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new MessageTemplate.</summary>
        public object Create (long oid)
        {
            return new Eldelin.Broker.Api.MessageTemplate ();
        }

        ///<summary>Populate a MessageTemplate using the provided byte buffer.</summary>
        public void Populate (Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Both fields are strings, and a missing tag leaves the field
            // as it was.
            Eldelin.Broker.Api.MessageTemplate o = (Eldelin.Broker.Api.MessageTemplate)obj;
            int prop;
            while ((prop = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // key
                    // The key and the template JSON are read as plain strings and are not
                    // validated here.
                    o.Key = Eldelin.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 2: // template_json
                    o.TemplateJson = Eldelin.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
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
            Eldelin.Broker.Api.MessageTemplate o = (Eldelin.Broker.Api.MessageTemplate)obj;
            // A null key is omitted. An empty string is still written.
            if (o.Key != null /* a key that has been registered with the MessageTemplateService */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString (o.Key, stream);
            }

            // The template JSON is sent as an opaque string. This adapter does not parse it.
            if (o.TemplateJson != null /* json that is deserialized into an instance of UIElement to for a graphical element. */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString (o.TemplateJson, stream);
            }

            // The zero tag closes the property list for Populate.
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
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
