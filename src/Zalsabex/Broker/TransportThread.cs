/*
 * Five empty classes that serve only as type markers. MiscThread is the THREAD argument in
 * Updates.
 */
namespace Zalsabex.Broker;

public class TransportThread
{
}


public class ZalsabexApiThread
{
}


public class MobileThread
{
}


public class MiscThread
{
}


public class RemotingThread
{
}
