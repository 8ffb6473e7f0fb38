/*
 * Declares three empty public classes that carry no fields, methods or behaviour.
 */
using Eldelin.Common;
using Eldelin.Concurrency;
using Eldelin.Core;
using Eldelin.SharedNode.Core;

namespace Eldelin.Broker
{
    public class MobileThread
    {
        
    }

    public class MiscThread
    {

    }

    public class RemotingThread
    {

    }

}
