/*
 * Records which track numbers from 1 up to a fixed limit have been seen, as bits in one 64-bit
 * mask, or in a low and a high mask when the limit is above 64, and tells whether the marks form
 * an unbroken run from 1. MarkTrack sets bits and records the largest number, HasTrack reads bits,
 * and IsContiguous tests the masks. The static helper uses all three to accept a list only when it
 * is exactly 1..n with no repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Metadata;

/// <summary>
/// utility to determine if a list of track numbers is contiguous or have gaps. **check TrackCount before using numbers to absolute index an array**
/// </summary>
public class Contiguator
{
    private int upperlimit;
    /// <summary>
    /// With a limit of 64 or less only tracks is used; above that, trackslo holds tracks 1-64 and
    /// trackshi holds tracks 65-128.
    /// </summary>
    private ulong tracks, trackshi, trackslo;
    private int highestvalue;

    public Contiguator(int trackcount)
    {
        // Zero or negative counts are accepted but leave no valid track number, so MarkTrack and
        // HasTrack then always throw.
        if (trackcount > 128)
        {
            throw new ArgumentException("cannot use contiguator with more than 128 tracks");
        }

        upperlimit = trackcount;
    }

    public void MarkTrack(int tracknumber)
    {
        if (tracknumber < 1 || tracknumber > upperlimit)
        {
            throw new ArgumentException("tracknumber is out of range");
        }

        // adjust track number back to 0-based for trivial bit-shifting
        int t = tracknumber - 1;

        if (upperlimit <= 64)
        {
            tracks |= 1ul << t;
        }
        else
        {
            if (t < 64)
            {
                trackslo |= 1ul << t;
            }
            else
            {
                trackshi |= 1ul << (t - 64);
            }
        }

        if (tracknumber > highestvalue)
        {
            highestvalue = tracknumber;
        }
    }

    /// <summary>
    /// returns true if the track number is already marked as seen, throws an ArgumentException on invalid track numbers
    /// </summary>
    public bool HasTrack(int tracknumber)
    {
        if (tracknumber < 1 || tracknumber > upperlimit)
        {
            throw new ArgumentException("tracknumber is out of range");
        }

        // adjust track number back to 0-based for trivial bit-shifting
        int t = tracknumber - 1;

        if (upperlimit <= 64)
        {
            return (tracks & (1ul << t)) != 0ul;
        }
        else
        {
            if (t < 64)
            {
                return (trackslo & (1ul << t)) != 0ul;
            }
            else
            {
                return (trackshi & (1ul << (t - 64))) != 0ul;
            }
        }
    }

    public bool IsContiguous
    {
        get
        {
            // Example: tracks 1, 2 and 3 give 0b111; plus one is 0b1000, and the AND is zero, so
            // the result is true. Tracks 1 and 3 give 0b101; plus one is 0b110, and the AND is
            // 0b100, so the result is false. With nothing marked the mask is 0 and the result is
            // true.
            if (upperlimit <= 64)
            {
                // Clever bit twiddling to determine if the number
                // is 11111111...111 (binary) (aka: ((2^N)-1) for some N in ulong), which would
                // indicate that we've seen all tracks
                return ((tracks + 1ul) & tracks) == 0ul;
            }
            else
            {
                // The run is unbroken only if the low mask is full or the high mask is empty, and
                // in either case the other mask must be a run of ones from its lowest bit.
                if (trackslo == ulong.MaxValue) // 64 bits all 1's
                {
                    // we have all 1's in the low dword, so check the high dword using the same method
                    // as above
                    ulong v = trackshi + 1;

                    return (v & (v - 1)) == 0ul;
                }
                else if (trackshi == 0ul) // 64 bits all 0's
                {
                    // we have all 0's in the high dword, so check the low dword using the same method
                    // as above
                    ulong v = trackslo + 1;

                    return (v & (v - 1)) == 0ul;
                }
                else
                {
                    // we could combine the two checks, but this should be a rare case and we already
                    // understand the complexity of the arrangement of the 64 bit dwords
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the count of tracks needed for indexing into an array.  This may be
    /// more than the number of tracks actually seen by the `MarkTrack` function.  The maximum
    /// track number you give this class.  E.g. (1, 3, 50), TrackCount will return 50.
    /// </summary>
    public int TrackCount => highestvalue;

    /// <summary>
    /// easy to use function to  determine if a bunch of tracks are contiguous and unique
    /// </summary>
    public static bool AreTracksContiguousAndUnique(IEnumerable<int> tracknumbers)
    {
        // The sequence is enumerated twice, here and in the loop below, so it must yield the same
        // items both times.
        int numTracks = tracknumbers.Count();

        if (numTracks < 2 || numTracks > 99)
        {
            return false;
        }

        // With the limit equal to the list length, n distinct numbers that all pass must be
        // exactly 1..n. For example, {1,2,4} has a count of 3, so 4 throws and the result is
        // false.
        Contiguator c = new(numTracks);

        foreach (int n in tracknumbers)
        {
            try
            {
                if (c.HasTrack(n))
                {
                    return false;
                }

                c.MarkTrack(n);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        return c.IsContiguous;
    }
}
