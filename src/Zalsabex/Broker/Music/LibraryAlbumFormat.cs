/*
 * Describes an album's audio format built from a packed integer format code plus a separate MQA
 * sample rate, channel layout and bitrate. TinyFileFormat decodes that code into file format,
 * sample rate, bit depth and channel count, and FormatString passes every derived value to
 * AlbumFormatText.Compact to build one display string. A zero code is stored as null, so the
 * code-derived properties then return null or false.
 */
namespace Zalsabex.Broker.Music
{

public struct LibraryAlbumFormat: Zalsabex.Broker.Api.AlbumFormat
{
	public LibraryAlbumFormat(
		bool is_mixed,
		int tinyformat,
		int? mqasamplerate,
		Zalsabex.Audio.StreamChannelLayout channellayout,
		int? bitrate)
	{
		_is_mixed = is_mixed;
		// Zero means no format code, so it becomes null rather than being decoded.
		_tinyformat = tinyformat == 0 ? (int?) null : tinyformat;
		_mqasamplerate = mqasamplerate;
		_channellayout = channellayout;
		_bitrate = bitrate;
	}

	public bool IsLossless
	{
		get
		{
			var format = Format;
			if (format != null)
			{
				// Aac is lossy and falls through to false, as does any format not listed here.
				switch (format.Value)
				{
				case Zalsabex.Broker.Api.FileFormat.Aac:
					break;

				case Zalsabex.Broker.Api.FileFormat.Aiff:
				case Zalsabex.Broker.Api.FileFormat.Flac:
				case Zalsabex.Broker.Api.FileFormat.Alac:
				case Zalsabex.Broker.Api.FileFormat.Wav:
				case Zalsabex.Broker.Api.FileFormat.Dsf:
				case Zalsabex.Broker.Api.FileFormat.Dff:
					return true;
				}
			}
			return false;
		}
	}

	public bool IsStreaming
	{
		get
		{
			if (_tinyformat == null)
				return false;

			// When the code decodes to no known format, the album is not counted as streaming.
			var tinyformat = TinyFileFormat.GetFileFormat(_tinyformat.Value);
			if (tinyformat != null)
			{
				switch (tinyformat.Value)
				{
				case MusicDb.FileFormat.Amazon:
				case MusicDb.FileFormat.Tidal:
				case MusicDb.FileFormat.Granite:
					return true;
				}
			}
			return false;
		}
	}

	public bool IsMixed => _is_mixed;

	public int? MQASampleRate => _mqasamplerate;

	public Zalsabex.Broker.Api.FileFormat? Format => _tinyformat == null ? (Zalsabex.Broker.Api.FileFormat?) null
		: TinyFileFormat.GetFileFormat(_tinyformat.Value).ToApi();

	public int? LossyBitRate => _bitrate;

	public int? SampleRate => _tinyformat == null ? (int?) null 
		: TinyFileFormat.GetSampleRate(_tinyformat.Value);

	public int? BitsPerSample => _tinyformat == null ? (int?) null 
		: TinyFileFormat.GetBitsPerSample(_tinyformat.Value);

	public int? Channels => _tinyformat == null ? (int?) null 
		: TinyFileFormat.GetChannels(_tinyformat.Value);

	/// <summary>
	/// An Unknown layout becomes null, so the layout is left out of FormatString.
	/// </summary>
	public string? ChannelLayout => _channellayout == Zalsabex.Audio.StreamChannelLayout.Unknown ? null : Zalsabex.Audio.StreamChannelLayoutUtils.ToDisplayString(_channellayout);

	public string? FormatString => Zalsabex.Broker.Api.AlbumFormatText.Compact(
		IsMixed,
		IsStreaming,
		MQASampleRate,
		Format?.ToString(),
		SampleRate,
		BitsPerSample,
		Channels,
		ChannelLayout,
		LossyBitRate);

	#region Private

	bool _is_mixed;
	int? _tinyformat;
	int? _mqasamplerate;
	Zalsabex.Audio.StreamChannelLayout _channellayout;
	int? _bitrate;

	#endregion
}

}
