/*
 * Output kinds numbered by position, from Valbedor 0 to Local_MSB_ProISL 37. Inserting a member
 * shifts every later value; Raat is 13 only because thirteen members precede it.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum OutputSignalPathElementType
	{
		Valbedor,
		AirPlay,
		Songcast,
		ZalsabexSpeakers,
		Local_SharedMode_CoreAudio,
		Local_ExclusiveMode_CoreAudio,
		Local_SharedMode_Wasapi,
		Local_ExclusiveMode_Wasapi,
		Local_SharedMode_Android,
		Local_ExclusiveMode_Android,
		Local_Lossless,
		Local_Asio,
		Jalvono,
		Raat,
		Squeezebox,
		Local_Alsa,
		Local_Digital,
		Local_Analog,
		Local_Analog_Digital,
		Local_Usb,
		Local_Other,
		HQPlayer,
		Local_AES,
		Local_I2S,
		Welratra,
		Local_Ravenna,
		Local_Speakers,
		Local_Headphones,
		Local_BluOS,
		Telnorex,
		Galvelin,
		Local_CoreAudio_iOS,
		SongcastDirect,
		Cast,
		Local_ExclusiveMode_Android_AA,
		Local_SharedMode_Android_AA,
		Bluetooth,
		Local_MSB_ProISL,
	}
	#endregion
}
