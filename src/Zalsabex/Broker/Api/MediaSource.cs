using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	/// <summary>
	/// Bit flags that can be combined; the gaps at bits 1, 2 and 6 are unused. None is bit 4 and
	/// not zero, so test it with an exact compare. Library is Local under the name that other
	/// versions' files use for an object of the local library.
	/// </summary>
	[Flags]
	public enum MediaSource
	{
		Local = 1 << 0,
		Library = Local,
		MetadataService = 1 << 3,
		None = 1 << 4,
		IHeartRadio = 1 << 5,
		Tidal = 1 << 7,
		Qobuz = 1 << 8,
		Streaming = 1 << 9,
		Hiro = 1 << 10,
		KKBox = 1 << 11,
		Zenvenex = 1 << 12,
		BROWSER = 1 << 13,
		InternetRadioZalsabex = 1 << 14,
	}
	#endregion
}
