/*
 * Defines integer command codes in two separate groups, SERVERCMD_ and CLIENTCMD_. Each group is
 * numbered from 1, so the same number appears in both and a code only has meaning within its
 * group.
 */
namespace Eldelin.Broker.Remoting
{
  public static class Commands
  {
    public const int SERVERCMD_PING = 1;
    public const int SERVERCMD_GETSVC = 2;
    public const int SERVERCMD_CALL = 3;
    public const int SERVERCMD_GCOBJS = 4;
    public const int SERVERCMD_DEFTYPE = 5;
    public const int SERVERCMD_DEFMETHOD = 6;
    public const int SERVERCMD_SENDMSG = 7;

    /// <summary>
    /// Numbering restarts at 1 here, so CLIENTCMD_PING and SERVERCMD_PING share the value 1.
    /// </summary>
    public const int CLIENTCMD_PING = 1;
    public const int CLIENTCMD_EVENT = 2;
    public const int CLIENTCMD_PUSHOBJ = 3;
    public const int CLIENTCMD_PUSHSTUB = 4;
    public const int CLIENTCMD_UPDATEOBJ = 5;
    public const int CLIENTCMD_FLUSH = 6;
    public const int CLIENTCMD_DEFTYPE = 7;
    public const int CLIENTCMD_DEFEVENT = 8;
    public const int CLIENTCMD_FLUSHRESUME = 9;
  }
}
