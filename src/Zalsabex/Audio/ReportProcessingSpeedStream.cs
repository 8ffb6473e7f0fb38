/*
 * Times each read of the backing stream and reports the audio length read against the time spent
 * to Env. During a read, this instance is set as the thread's current one. Code further down the
 * chain can then call PauseCurrent and ResumeCurrent to leave time out of the count.
 */
namespace Zalsabex.Audio;

using System.Diagnostics;

public class ReportProcessingSpeedStream : AudioStream
{
	private readonly AudioStream _backing;
	private readonly Stopwatch _sw = new Stopwatch();
	
	public ReportProcessingSpeedStream(AudioEnv env, AudioStream stream) : base(env)
	{
		_backing = stream;
		AddSourceAudioStream(stream, true);
		SetPositionNs(stream.PositionNs);
	}

	/// <summary>
	/// Set only inside ReadImp and cleared in finally, so the static Pause/Resume calls do nothing
	/// outside a read or on another thread.
	/// </summary>
	static readonly System.Threading.ThreadLocal<ReportProcessingSpeedStream?> __current = new System.Threading.ThreadLocal<ReportProcessingSpeedStream?>();
	
	public static void PauseCurrent()
	{
		var cur = __current.Value;
		if (cur != null)
			cur.Pause();
	}

	public static void ResumeCurrent()
	{
		var cur = __current.Value;
		if (cur != null)
			cur.Resume();
	}

	int _pause_count;

	public void Pause()
	{
		// Pauses nest: the stopwatch stops on the first Pause and runs again only when the
		// matching last Resume brings the count back to 0.
		if (++_pause_count == 1)
			_sw.Stop();
	}

	public void Resume()
	{
		if (--_pause_count == 0)
			_sw.Start();
	}

	protected override int ReadImp(AudioBuffer buf, int nsamples)
	{
		try
		{
			__current.Value = this;
			_sw.Restart();

			nsamples = _backing.Read(buf, nsamples);
			// An unbalanced count is logged and reset so the next read starts from zero.
			if (_pause_count != 0)
			{
				Base.Log.WriteWarning("detected unmatched Pause/Resume in ReportProcessingSpeedStream");
				_pause_count = 0;
			}
			_sw.Stop();

			// Stopwatch ticks become milliseconds, e.g. 2,000,000 ticks at 10,000,000 Hz is 200
			// ms.
			var processing_time_ms = (double)_sw.ElapsedTicks / (double)Stopwatch.Frequency * 1000.0;

			var stream_ms = (_backing.Format.SamplesToNs(nsamples) / 1e6);

			Env.NotifyProcessingSpeed(stream_ms, processing_time_ms);
			return nsamples;
		}
		finally
		{
			__current.Value = null;
		}
	}

	public override void DisposeImp()
	{
		_backing.Dispose();
	}

	public override bool CanRead
	{
		get
		{
			return _backing.CanRead;
		}
	}

	public override StreamFormat Format
	{
		get
		{
			return _backing.Format;
		}
	}

	public override string Description
	{
		get
		{
			return _backing.Description;
		}
	}

	public override long InherentDelayNs
	{
		get
		{
			return _backing.InherentDelayNs;
		}
	}

	public override long? DurationSamples
	{
		get
		{
			return _backing.DurationSamples;
		}
	}
}
