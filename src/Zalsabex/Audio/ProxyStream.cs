/*
 * Forwards reads, format, description, delay, duration and disposal unchanged to a single backing
 * stream. Subclasses may use the constructor without a stream. They must then call SetStream
 * before any member that reads _backing is used.
 */
namespace Zalsabex.Audio;



public class ProxyStream : AudioStream
{
	private AudioStream _backing;

	public ProxyStream(AudioEnv env) : base(env)
	{
	}

	protected void SetStream(AudioStream backing)
	{
		// Registers the stream as a source and takes over its current position, so the proxy
		// starts where the backing stream is.
		_backing = backing;
		AddSourceAudioStream(backing, true);
		SetPositionNs(backing.PositionNs);
	}

	public ProxyStream(AudioEnv env, AudioStream backing) : base(env)
	{
		SetStream(backing);
	}
	
	protected override int ReadImp(AudioBuffer buf, int nsamples)
	{
		return _backing.Read(buf, nsamples);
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
