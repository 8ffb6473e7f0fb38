/*
 * Plain exception subclass with default and message constructors; it adds no state.
 */
namespace Zalsabex.Audio;

using System;

public class MissingCodecException : Exception
{
	public MissingCodecException() : base()
	{
	}

	public MissingCodecException(string s) : base(s)
	{
	}
}
