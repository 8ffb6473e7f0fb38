namespace Zalsabex.Broker.Remoting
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

	/// <summary>
	/// The commands RemotingClientV2 sends, under the codes of Commands.SERVERCMD_*.
	/// </summary>
	public enum ServerCmd
	{
		PING = Commands.SERVERCMD_PING,
		SERVICEBROKER = Commands.SERVERCMD_GETSVC,
		CALLMETHOD = Commands.SERVERCMD_CALL,
		OBJECTRELEASE = Commands.SERVERCMD_GCOBJS,
		DEFINETYPE = Commands.SERVERCMD_DEFTYPE,
		DEFINEMETHOD = Commands.SERVERCMD_DEFMETHOD,
		MESSAGE = Commands.SERVERCMD_SENDMSG,
	}

	/// <summary>
	/// The commands RemotingClientV2 receives, under the codes of Commands.CLIENTCMD_*: PUSHSTUB
	/// carries a whole object, POOLSTUB only its id and type, POOLOBJECT a new state of it.
	/// </summary>
	public enum ClientCmd
	{
		PING = Commands.CLIENTCMD_PING,
		EVENT = Commands.CLIENTCMD_EVENT,
		PUSHSTUB = Commands.CLIENTCMD_PUSHOBJ,
		POOLSTUB = Commands.CLIENTCMD_PUSHSTUB,
		POOLOBJECT = Commands.CLIENTCMD_UPDATEOBJ,
		FLUSH = Commands.CLIENTCMD_FLUSH,
		DEFINETYPE = Commands.CLIENTCMD_DEFTYPE,
		DEFINEEVENT = Commands.CLIENTCMD_DEFEVENT,
		RESUME = Commands.CLIENTCMD_FLUSHRESUME,
	}
}
