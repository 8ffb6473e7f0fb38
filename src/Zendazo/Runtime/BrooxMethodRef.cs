/*
 * Resolves a reflection method or constructor from a serialized record in the loader's byte
 * buffer. A leading tag byte picks the encoding. Tag 1 gives a declaring type, a name and
 * parameter types as indexes into the loader's tables. Any other tag gives a module index and a
 * metadata token. All resolution happens in the constructor, and a failed lookup throws
 * InvalidBrooxException.
 */
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Zendazo.Runtime
{
    public class BrooxMethodRef
    {
        /// <summary>
        /// pos is passed by value, so reads move only this local copy and the caller's offset stays
        /// at the record start.
        /// </summary>
        public BrooxMethodRef (BrooxLoader loader, int pos)
        {
            byte[] arrayBytes = loader.BrooxBytes;
            Ptr = pos;
            if (BinaryHelper.ReadByte (arrayBytes, ref pos) == 1) {			
                Type type = loader.GetTypeRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos)).Type;
                string name = loader.GetString (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                var paramTypes = new List<Type>();
                int paramsCount = BinaryHelper.ReadFlexInt (arrayBytes, ref pos);
                for (int i = 0; i < paramsCount; i++) {
                    BrooxTypeRef paramTypeRef = loader.GetTypeRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                    paramTypes.Add (paramTypeRef.Type);
                }

                // The name ".ctor" selects GetConstructor. Any other name uses GetMethod, which
                // needs an exact parameter-type match.
                if (name == ".ctor")
                    Method = type.GetConstructor (paramTypes.ToArray ());
                else
                    Method = type.GetMethod (name, paramTypes.ToArray ());
                if (Method == null)
                    throw new InvalidBrooxException (string.Format ("failed to resolve method {0} in {1}", name, type));
            } else {
                BrooxModuleRef moduleRef = loader.GetModuleRef (BinaryHelper.ReadFlexInt (arrayBytes, ref pos));
                int token = BinaryHelper.ReadFlexInt (arrayBytes, ref pos);
                // Empty arrays are passed, so the token is resolved with no generic type or method
                // context.
                Method = moduleRef.Module.ResolveMethod (token, new Type[] { }, new Type[] { });
                if (Method == null)
                    throw new InvalidBrooxException (string.Format ("failed to resolve method {0} in {1}", token, moduleRef.Module));
            }
        }

        public int Ptr { get; private set; }

        public MethodBase Method { get; private set; }
    }
}
