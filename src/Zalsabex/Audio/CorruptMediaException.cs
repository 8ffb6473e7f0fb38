/*
 * Plain exception subclass with default and message constructors; it adds no state.
 */
namespace Zalsabex.Audio;

using System;

public class CorruptMediaException : Exception
{
	public CorruptMediaException() : base()
	{
	}

	public CorruptMediaException(string s) : base(s)
	{
	}
}
