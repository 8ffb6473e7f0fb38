/*
 * Source kinds. Discovery maps each one from a type byte minus 48.
 */
namespace Zalsabex.Audio.Telnorex;

public enum SourceType
{
	InputNotAvailable,
	DigitalIn,
	DigitalOut,
	LineIn,
	PhonoIn,
	AnalogOut,
	Noise,
	Sine
}
