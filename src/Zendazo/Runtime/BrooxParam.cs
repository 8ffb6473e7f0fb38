/*
 * Reads a parameter record made of a string index for Name and a code index for Code, both looked
 * up through the loader.
 */
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;
using System.Text;

namespace Zendazo.Runtime
{
    public class BrooxParam
    {
        /// <summary>
        /// Here pos is by ref, so the caller's offset moves past both indexes.
        /// </summary>
        public BrooxParam (BrooxLoader loader, ref int pos)
        {
            byte[] arrayBrooxBytes = loader.BrooxBytes;
            Name = loader.GetString (BinaryHelper.ReadFlexInt (arrayBrooxBytes, ref pos));
            Code = loader.GetCode (BinaryHelper.ReadFlexInt (arrayBrooxBytes, ref pos));
        }

        public string Name { get; private set; }
        public BrooxCode Code { get; private set; }
    }
}
