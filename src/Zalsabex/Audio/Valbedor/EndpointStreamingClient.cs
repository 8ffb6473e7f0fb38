/*
 * Sends single-line text requests to a remote endpoint and turns the replies into callbacks
 * through the ProtocolUtils parsers. The requests cover format preparation, clock sync, unicast
 * and multicast stream start, pause and unpause, flush, echo and buffer fullness. The stream-start
 * callbacks accept several reply kinds and map each one to an EndpointFeedback value. Incoming "d"
 * and "o" requests from the remote are split into a stream id and a sample count, raised as
 * PullData or ReportDropout, then acked. Any other request goes to CommonProtocol, which answers
 * ping, close and quit. A reply the parsers can't match throws LineParseException from inside the
 * callback.
 */
using System.Net;
using System.Text;
using System.Net.Sockets;
using Eldelin;

namespace Zalsabex.Audio.Valbedor;

// Object for remote clients (ie Zalsabex, etc) talking to End Points.
public class EndpointStreamingClient : CommonProtocol, IEndpointStreaming {
	/// <summary>
	/// Raised with the parsed values when the remote sends "d&lt;streamid&gt;,&lt;samples&gt;";
	/// ReportDropout below is raised the same way for "o&lt;streamid&gt;,&lt;samples&gt;".
	/// </summary>
	public event EndpointStreamingPullDelegate PullData;
	public event EndpointStreamingReportDropoutDelegate ReportDropout;

	////////////////////////////////////////////////////
	//
	// Ctor
	//
	////////////////////////////////////////////////////
	public EndpointStreamingClient( Socket sock, bool ownssocket ) : base(sock,ownssocket)
	{
	}

	////////////////////////////////////////////////////
	//
	// Initiated requests to remote
	//
	////////////////////////////////////////////////////
	public void DataWasTransmitted(	int streamid, int seq )
	{
		// For example, stream 3 and seq 17 give "d3,17". Unlike the other requests, no response
		// handler is passed.
		SendUnsolicited("d" + streamid + "," + seq, true);
	}

	public void Prepare( EndpointStreamingParams sparams, EndpointPrepareDelegate cb_prepare ) {
		// Builds "P" followed by comma-separated key=value pairs. For example, PCM at 48000 Hz, 16
		// bits and 2 channels gives "Pformat=pcm,samplerate=48000,bitspersample=16,channels=2",
		// and dts=1 and remoteclock=1 are appended only when their flags are set.
		StringBuilder b = new StringBuilder("P");

		if (sparams.Format == EndpointStreamingFormat.Pcm) {
			b.Append("format=pcm");
			b.Append(",samplerate=" + sparams.SampleRate);
			b.Append(",bitspersample=" + sparams.BitsPerSample);
			b.Append(",channels=" + sparams.Channels);
			
			if (sparams.IsDts)
				b.Append(",dts=1");

			if (sparams.IsRemoteClock)
				b.Append(",remoteclock=1");
		} else
		{
			// Any format other than Pcm throws before anything is sent.
			throw new NotSupportedException();
		}

		SendRequest( b.ToString(),
			(res,isf) => {
				string [] tokens = new string[1];
				// The one-element array only serves as an out target. A reply of "ack48" calls
				// cb_prepare(true, 48), "nak" calls cb_prepare(false, 0), and anything else
				// throws.
				if (ProtocolUtils.Parse("ack", out tokens[0], res))
					cb_prepare(true, int.Parse(tokens[0]));
				else if (ProtocolUtils.Parse("nak", res))
					cb_prepare(false, 0);
				else
					throw new LineParseException("invalid prepare response: " + res);
			} );
	}

	// After stopping playback, the connection must be muted for several seconds for
	// some endpoints before streaming can resume.
	public void UnmuteIfMuted()
	{
		SendRequest("U");
	}
	
	protected override bool RequestSilenceTrace( string line )
	{
		// Silence traffic that's not just useful for debugging problems

		// d is reported right away
		if (line.StartsWith('d')) {
			return true;
		} else
		{
			return base.RequestSilenceTrace(line);
		}
	}
	public void EchoRequested( int streamid, int seq, string echodata)
	{
		SendRequest("E" + streamid + "," + seq + "," + echodata);
	}

	////////////////////////////////////////////////////
	//
	// Public Initiated requests to remote
	//
	////////////////////////////////////////////////////
	public void SynchronizeClock( IPEndPoint ep, Action<bool> cb_success )
	{
		// An endpoint prints as address:port after the "c". The reply must be exactly "ack" or
		// "nak", or ParseAckNak throws.
		SendRequest( "c" + ProtocolUtils.EndpointToString(ep), (res, isf) => {
			cb_success( ProtocolUtils.ParseAckNak(res) );
		});
	}


	public void StartUnicastStreaming(int streamid, IPEndPoint nakaddr, Action<EndpointFeedback> cb_feedback)
	{
		// Only the port of nakaddr is sent, so stream 2 with port 5000 gives "u2,5000".
		var cmd = "u" + streamid + "," + nakaddr.Port;
		Debug.WriteTrace("SENT REQUEST " + cmd);

		SendRequest( cmd, true,
			(res,isf) => {
				// Time replies are left out of the trace, while every other reply is logged.
				if (!res.StartsWith('t'))
					Debug.WriteTrace("GOT RESPONSE " + res);

				string []tokens = new string[1];
				// Replies are matched by prefix: "done" gives Done, "ack<n>" gives
				// StartSendingData(n), "t<n>" gives Time(n) and "e<data>" gives Echo. For example,
				// "t123456" gives Time(123456).
				if (ProtocolUtils.Parse("done", res)) {
					cb_feedback(EndpointFeedback.Done());
				}
				else if (ProtocolUtils.Parse("ack", out tokens[0], res))
					cb_feedback(EndpointFeedback.StartSendingData(int.Parse(tokens[0])));
				else if (ProtocolUtils.Parse("t", out tokens[0], res))
					cb_feedback(EndpointFeedback.Time(long.Parse(tokens[0])));
				else if (ProtocolUtils.Parse("e", out tokens[0], res))
					cb_feedback(EndpointFeedback.Echo(tokens[0]));
				else
					throw new LineParseException("invalid start unicast streaming response: " + res);				
		} );
	}

	/// <summary>
	/// Sends the same "E&lt;streamid&gt;,&lt;seq&gt;,&lt;echodata&gt;" line as EchoRequested.
	/// </summary>
	public void SendEcho(int streamid, int seq, string echodata)
	{
		SendRequest( "E" + streamid + "," + seq + "," + echodata);
	}

	public void StartMulticastStreaming( bool ismaster, int streamid, IPEndPoint ep, int buffersize,
		EndpointTransmitMode txmode, Action<EndpointFeedback> cb_feedback)
	{
		// Unicast sends only the port, so a master on stream 4 with port 6000 and buffer 8192
		// gives "mmaster,4,6000,8192". Other modes send address:port in that position.
		var cmd = "m" + (ismaster ? "master," : "slave,") + streamid + "," +
			( txmode == EndpointTransmitMode.Unicast ? ep.Port.ToString() : ProtocolUtils.EndpointToString(ep) ) + "," + buffersize;
		Debug.WriteTrace("SENT REQUEST " + cmd);

		SendRequest( cmd, true,
			(res,isf) => {
				if (!res.StartsWith('t'))
					Debug.WriteTrace("GOT RESPONSE " + res);

				string []tokens = new string[1];

				if (ProtocolUtils.Parse("done", res)) {
					cb_feedback(EndpointFeedback.Done());
				}
				else if (ProtocolUtils.Parse("ack", out tokens[0], res))	{
					// In unicast mode the ack carries a number that goes to StartSendingData. In
					// other modes any ack payload is ignored.
					if (txmode == EndpointTransmitMode.Unicast)
						cb_feedback(EndpointFeedback.StartSendingData(int.Parse(tokens[0])));
					else	
						cb_feedback(EndpointFeedback.StartSendingData());
				}
				else if (ProtocolUtils.Parse("t", out tokens[0], res))
					cb_feedback(EndpointFeedback.Time(long.Parse(tokens[0])));
				else if (ProtocolUtils.Parse("e", out tokens[0], res))
					cb_feedback(EndpointFeedback.Echo(tokens[0]));
				else if (ProtocolUtils.Parse("G", out tokens[0], res))
					cb_feedback(EndpointFeedback.StartPlayback(long.Parse(tokens[0])));
				else
					throw new LineParseException("invalid start multicast streaming response: " + res);				
		} );
	}

	public void StartMulticastSlaveStream( long time )
	{
		SendRequest("M" + time);
	}


	public void Pause(Action<bool> cb_success )
	{
		// ".1" asks to pause and ".0" asks to unpause; the master and slave variants differ only
		// in the parameters and the reply.
		SendRequest(".1",
			(res,isf) => {
			cb_success( ProtocolUtils.ParseAckNak(res) );
		} );
	}

	public void UnpauseMaster(EndpointUnpauseDelegate cb_unpause )
	{
		SendRequest(".0",
			(res,isf) => {
				// The ack carries two comma-separated numbers, so "ack1000,2000" calls
				// cb_unpause(true, 1000, 2000). Without a comma, Parse throws.
				if (ProtocolUtils.Parse("ack", out var tmp1, out var tmp2, res))
					cb_unpause(true, long.Parse(tmp1), long.Parse(tmp2));
				else if (ProtocolUtils.Parse("nak", res))
					cb_unpause(false, 0, 0);
				else
					throw new LineParseException("invalid unpause response: " + res);
				
		} );
	}
	public void UnpauseSlave( long sample, long time, Action<bool> cb_success )
	{
		// For example, sample 1000 and time 2000 give ".0,1000,2000".
		SendRequest(".0," + sample + "," + time,
			(res,isf) => {
				cb_success( ProtocolUtils.ParseAckNak(res) );
		} );
	}
	public void SendBufferFullness( int size, int max )
	{
		// Sent as "b<size>,<max>", for example "b4096,8192", with no reply handler.
		SendRequest("b" + size + "," + max);
	}
	public void FlushBuffer(Action<bool> cb_success)
	{
		SendRequest("f", (res,isf) => {
			cb_success( ProtocolUtils.ParseAckNak(res) );
		});
	}

	protected override void OnRequestRecieved(string cmd, LineBasedProtocol.SendResponseDelegate responder )
	{
		string p1, p2;
		// "d3,480" raises PullData(3, 480) and then acks. A non-integer field throws before any
		// event or ack, and Parse itself throws when the comma is missing.
		if (ProtocolUtils.Parse("d", out p1, out p2, cmd)) {
			if (!int.TryParse(p1, out var streamid))
				throw new LineParseException("invalid streamid: " + p1);

			if (!int.TryParse(p2, out var missingsamples))
				throw new LineParseException("invalid samples: " + p2);

			if (PullData != null)
				PullData(streamid, missingsamples);

			// The ack is sent only after the subscribers have returned.
			responder("ack", true, false);
		} else if (ProtocolUtils.Parse("o", out p1, out p2, cmd)) {
			// buffer overflow
			if (!int.TryParse(p1, out var streamid))
				throw new LineParseException("invalid streamid: " + p1);

			if (!int.TryParse(p2, out var oversamples))
				throw new LineParseException("invalid samples: " + p2);
			
			if (ReportDropout != null)
				ReportDropout(streamid, oversamples);
			
			responder("ack", true, false);
		} else {
			// CommonProtocol handles "p", "x" and "q" before passing anything else on to
			// LineBasedProtocol.
			base.OnRequestRecieved( cmd, responder );
		}
	}
	
}
