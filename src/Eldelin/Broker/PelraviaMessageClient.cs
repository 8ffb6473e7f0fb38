/*
 * Serves one connected socket. It decodes incoming messages on a dedicated thread and hands them
 * to a caller-supplied dispatch callback through a MessageServer, which also owns the encoder used
 * for replies. The read thread runs until dispatching returns or throws. It then disposes the
 * dispatcher and calls Close, which tears down the stream and raises Closed so owners can drop the
 * client.
 */
using PELRAVIA;
using Messaging;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Base;

namespace Eldelin.Broker
{
    public class PelraviaMessageClient
    {
        private PELRAVIAMessageDecoder _decoder;

        private PELRAVIAMessageEncoder _encoder;

        private Stream _ns;

        private Thread _readthread;

        private MessageServer _dispatcher;

        private System.Net.Sockets.Socket _sock;

        /// <summary>
        /// Reports the socket's own Connected flag.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                return this._sock.Connected;
            }
        }

        public event Callback<PelraviaMessageClient> Closed;

        public PelraviaMessageClient(System.Net.Sockets.Socket sock, MessageDispatchCallback cb)
        {
			Debug.WriteTrace("[new messageclient: " + sock.RemoteEndPoint.ToString() + "]");
            this._sock = sock;
            this._sock.Blocking = true;
            sock.NoDelay = true;
            // Passing true gives the stream ownership of the socket, so disposing _ns in Close
            // also closes the socket.
            this._ns = new NetworkStream(sock, true);
            // The decoder and the encoder each put their own buffer over the same network stream,
            // one for reading and one for writing.
            this._decoder = new PELRAVIAMessageDecoder(new PELRAVIA.BinaryReader(new BufferedStream(this._ns)));
            this._encoder = new PELRAVIAMessageEncoder(new PELRAVIA.BinaryWriter(new BufferedStream(this._ns)));
            this._dispatcher = new MessageServer(this._decoder, this._encoder);
            this._dispatcher.DispatchRequest += cb;
            // 262144 bytes gives the reader thread a 256 KiB maximum stack size.
            this._readthread = new Thread(new ThreadStart(this._ReadThread), 262144);
            this._readthread.Start();
        }

        public void Close()
        {
			Debug.WriteTrace("[closing messageclient connection]");
            // Any failure while disposing is swallowed so that Closed is still raised.
            try
            {
                this._ns.Dispose();
            }
            catch
            {
            }
            if (this.Closed != null)
            {
                this.Closed(this);
            }
        }

        private void _ReadThread()
        {
            try
            {
                this._dispatcher.DispatchRequests();
            }
            catch (InvalidDocumentVersionException dvException)
            {
                Debug.WriteWarning(dvException.Message);
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
				Debug.WriteError("error reading from messageclient " + e.ToString());
            }
            // Every exit from dispatching, whether normal or through one of the caught exceptions,
            // reaches this cleanup and closes the connection.
            this._dispatcher.Dispose();
            this.Close();
        }
    }
}
