/*
 * Plain exception subclass that takes only a message string.
 */
namespace Zalsabex.Audio;

using System;

public class WaveCodecException : Exception
{
    public WaveCodecException(string s) : base(s)
    {
    }
}
