/*
 * Keeps a client-side copy of a remote category object's id, name, image and description, and
 * answers the RadioCategory interface from that copy. Populate decodes index/value pairs from a
 * byte buffer into the backing fields. When the fill is an update, it first calls the base
 * WriteBarrier and then Reset. Unlike the stream proxy, it raises no change event. The image is
 * not decoded in place but resolved through the remoting context as another object.
 */
namespace Eldelin.Broker.Api
{
    using Eldelin.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker.Api;
    using Image = Zalsabex.Broker.Api.Image;
    using Zalsabex.Broker.Remoting;
    using Eldelin.Concurrency;

    public class Eldelin_Broker_Api_RadioCategory_Proxy : 
        SharedObject<Eldelin_Broker_Api_RadioCategory_Proxy, RemotingThread>, 
        RadioCategory, IReferenceTypeProxy
    {
        private readonly IRemotingContext _cx;
        // 1
        private Sooid _backing__Eldelin_Broker_Api_RadioCategory_categoryid;
        // 2
        private string _backing__Eldelin_Broker_Api_RadioCategory_name;
        // 3
        private Image _backing__Eldelin_Broker_Api_RadioCategory_image;
        // 4
        private string _backing__Eldelin_Broker_Api_RadioCategory_description;
        private readonly long _oid;

        internal Eldelin_Broker_Api_RadioCategory_Proxy(IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }

        protected override Eldelin_Broker_Api_RadioCategory_Proxy Copy()
        {
            // Shallow copy: the clone shares the context and the same Image and string references.
            Eldelin_Broker_Api_RadioCategory_Proxy proxy = (Eldelin_Broker_Api_RadioCategory_Proxy) base.MemberwiseClone();
            return proxy;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get
            {
                return this._cx;
            }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get
            {
                return this._oid;
            }
        }

        /// <summary>
        /// Clears all four values, including the image reference, so an update that omits a value
        /// leaves it empty.
        /// </summary>
        internal void Reset()
        {
            this._backing__Eldelin_Broker_Api_RadioCategory_categoryid = default(Sooid);
            this._backing__Eldelin_Broker_Api_RadioCategory_name = null;
            this._backing__Eldelin_Broker_Api_RadioCategory_image = null;
            this._backing__Eldelin_Broker_Api_RadioCategory_description = null;
        }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // Only updates pass through WriteBarrier and Reset; an initial fill writes straight
            // into the fields.
            if (!initial)
            {
                base.WriteBarrier(false);
                this.Reset();
            }
            int idx;
            // Reads until index 0. Each nonzero index selects a PropertyMapping whose LocalId
            // picks the field, and ids outside 1 to 4 are skipped through the mapping.
            while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                PropertyMapping mapping = props[idx];
                switch (mapping.LocalId)
                {
                    case 1:
                        this._backing__Eldelin_Broker_Api_RadioCategory_categoryid = RemotingUtils.ReadSooid(r, ref pos);
                        break;

                    case 2:
                        this._backing__Eldelin_Broker_Api_RadioCategory_name = RemotingUtils.ReadString(r, ref pos);
                        break;

                    case 3:
                        // The context reads the reference at pos and returns an object; the cast
                        // throws InvalidCastException if that object is non-null and not an Image.
                        this._backing__Eldelin_Broker_Api_RadioCategory_image = (Image) this._cx.GetObject(r, ref pos);
                        break;

                    case 4:
                        this._backing__Eldelin_Broker_Api_RadioCategory_description = RemotingUtils.ReadString(r, ref pos);
                        break;

                    default:
                        mapping.Skip(r, ref pos);
                        break;
                }
            }
        }

        /// <summary>
        /// Every id reaches the default branch and throws, since this type handles no events.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            int num;
            switch ((num = eid))
            {
                default:
                {
                    throw new MissingEventException("unknown event id: " + eid);
                }
            }
        }

        Sooid RadioCategory.CategoryId
        {
            get
            {
                // Like the other three getters, this returns the field through the base Read with
                // a selector over the instance.
                return base.Read<Sooid>(self => self._backing__Eldelin_Broker_Api_RadioCategory_categoryid);
            }
        }

        string RadioCategory.Name
        {
            get
            {
                return base.Read<string>(self => self._backing__Eldelin_Broker_Api_RadioCategory_name);
            }
        }

        Image RadioCategory.Image
        {
            get
            {
                return base.Read<Image>(self => self._backing__Eldelin_Broker_Api_RadioCategory_image);
            }
        }

        string RadioCategory.Description
        {
            get
            {
                return base.Read<string>(self => self._backing__Eldelin_Broker_Api_RadioCategory_description);
            }
        }
    }
}
