/*
 * Resolves a reflection Type from a serialized record in the loader's buffer and keeps the
 * record's start offset in Ptr. Tag 1 gives a module index and a type name. Any other tag gives a
 * module index and a metadata token. Both encodings end with a count and that many type
 * references, each resolved recursively through loader.GetTypeRef.
 */
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;

namespace Zendazo.Runtime
{
    public class BrooxTypeRef
    {
        public BrooxTypeRef (BrooxLoader loader, int pos)
        {
            byte[] arrayBytes = loader.BrooxBytes;
            Ptr = pos;
            if (BinaryHelper.ReadByte (arrayBytes, ref pos) == 1) {			
                BrooxModuleRef moduleRef = loader.GetModuleRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                string name = loader.GetString (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                var paramTypes = new List<Type>();
                int paramsCount = BinaryHelper.ReadFlexInt (arrayBytes, ref pos);
                for (int i = 0; i < paramsCount; i++) {
                    BrooxTypeRef paramTypeRef = loader.GetTypeRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                    paramTypes.Add (paramTypeRef.Type);
                }

                // The type is looked up in the module first, then in the whole assembly, so a type
                // from another module of that assembly is still found by name.
                Type = moduleRef.Module.GetType (name);
                if (Type == null)
                    Type = moduleRef.Assembly.GetType (name);
                if (Type == null)
                    throw new InvalidBrooxException ("Type not found: " + name);
                // A zero count leaves the found type unchanged. Otherwise the type is closed over
                // the read types, so the name must denote a generic definition with that many
                // parameters.
                if (paramTypes.Count > 0)
                    Type = Type.MakeGenericType (paramTypes.ToArray ());
                if (Type == null)
                    throw new InvalidBrooxException ("Type could not be instantiated: " + name);
            } else {
                BrooxModuleRef moduleRef = loader.GetModuleRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                int token = BinaryHelper.ReadFlexInt (arrayBytes, ref pos);

                var paramTypes = new List<Type>();
                int paramsCount = BinaryHelper.ReadFlexInt (arrayBytes, ref pos);
                for (int i = 0; i < paramsCount; i++) {
                    BrooxTypeRef paramTypeRef = loader.GetTypeRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                    paramTypes.Add (paramTypeRef.Type);
                }

                // The read types serve as the generic type-argument context for the token, with no
                // method context.
                Type = moduleRef.Module.ResolveType (token, paramTypes.ToArray (), new Type[]{ });
            }
        }

        public int Ptr { get; private set; }

        public Type Type { get; private set; }
    }
}
