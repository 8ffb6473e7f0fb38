/*
 * Four colour values, numbered 0–3 to match the two-bit colour fields that Discovery decodes.
 */
namespace Zalsabex.Audio.Telnorex;

public enum Color
{
	Black,
	Gray,
	Orange,
	Red
}
