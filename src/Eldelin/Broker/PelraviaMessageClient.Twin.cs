/*
 * Wraps one accepted socket as a message connection. The constructor builds buffered decoding and
 * encoding over a single network stream, hooks the supplied callback to the dispatcher, and starts
 * a dedicated reader thread. That thread dispatches requests until reading ends or fails, then
 * disposes the dispatcher and calls Close. Close disposes the stream and raises Closed.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using PELRAVIA;
using Eldelin;
using System.IO;
using Messaging;
using Base;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
	public class PelraviaMessageClient
	{
		public event Callback<PelraviaMessageClient> Closed;
		internal bool IsValid { get { return _sock.Connected; } }

		public PelraviaMessageClient(System.Net.Sockets.Socket sock,MessageDispatchCallback cb) {
			Debug.WriteTrace("[new messageclient: "+sock.RemoteEndPoint.ToString()+"]");
			_sock = sock;
			_sock.Blocking = true;
			sock.NoDelay = true;
			// The stream owns the socket (second argument true), so disposing it in Close also
			// closes the socket.
			_ns = new NetworkStream(sock, true);
			_decoder = new PELRAVIAMessageDecoder(new PELRAVIA.BinaryReader(new BufferedStream(_ns)));
			_encoder = new PELRAVIAMessageEncoder(new PELRAVIA.BinaryWriter(new BufferedStream(_ns)));
			_dispatcher = new Messaging.MessageServer(_decoder, _encoder);
			_dispatcher.DispatchRequest += cb;
			// The reader thread runs with a 256 KB stack.
			_readthread = new Thread(_ReadThread,256*1024);
			_readthread.Start();
		}
		void _ReadThread() {
			try {
				_dispatcher.DispatchRequests();
			}
			catch (InvalidDocumentVersionException x) {
				Debug.WriteWarning(x.Message);
			}
			catch (SocketException){
			}
			catch (System.IO.IOException){
			}
			catch (Exception x) {
				Debug.WriteError("error reading from messageclient "+x.ToString());
			}
			_dispatcher.Dispose();
			Close();
		}
		public void Close() {
			Debug.WriteTrace("[closing messageclient connection]");
			// Disposal errors are ignored so that Closed is still raised.
			try { _ns.Dispose(); } catch{}
			if (Closed != null) {
				Closed(this);
			}
		}
		PELRAVIAMessageDecoder _decoder;
		PELRAVIAMessageEncoder _encoder;
		Stream _ns;
		Thread _readthread;
		MessageServer _dispatcher;
		Socket _sock;
	}
}
