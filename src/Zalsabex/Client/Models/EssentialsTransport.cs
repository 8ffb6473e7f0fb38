/*
 * Carries the playback flags and which transport commands are allowed, and tracks whether Zalsabex
 * or the drop started playing last.
 */
namespace Zalsabex.Client.Models;

public readonly record struct EssentialsTransport(
    bool Playing,
    bool PlayAllowed,
    bool PauseAllowed,
    bool PreviousAllowed,
    bool NextAllowed);

/// <summary>
/// Tracks whether Zalsabex started playback after the drop did, so a drop start is reported only
/// then.
/// </summary>
public sealed class EssentialsStartOrder
{
    private bool _dropPlaying;
    private int _generation;

    public bool ZalsabexStartedLast { get; private set; }

    /// <summary>
    /// Open must run first: it sets the drop baseline and clears the flag.
    /// </summary>
    public void Open(bool dropPlaying, int generation)
    {
        _dropPlaying = dropPlaying;
        _generation = generation;
        ZalsabexStartedLast = false;
    }

    /// <summary>
    /// Returns true only on the first call since Open, or since DropChanged last cleared the flag.
    /// </summary>
    public bool ZalsabexStarted()
    {
        if (ZalsabexStartedLast) return false;
        ZalsabexStartedLast = true;
        return true;
    }

    /// <summary>
    /// Returns true, and clears the flag, only when the drop starts playing (from not playing, or
    /// under a new generation) after Zalsabex started last.
    /// </summary>
    public bool DropChanged(bool playing, int generation)
    {
        var stopped = playing && (!_dropPlaying || generation != _generation);
        _dropPlaying = playing;
        _generation = generation;
        if (!stopped || !ZalsabexStartedLast) return false;
        ZalsabexStartedLast = false;
        return true;
    }
}
