/*
 * Tracks the bytes held by live and spare layers and hands out spares only by exact pixel size.
 * Recycle moves a layer's bytes from live to spare and queues the layer, and TryTake does the
 * reverse. Evict and Sweep release the oldest spares through the caller's free callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace QuameRio;

/// <summary>Keeps recycled layers for reuse and frees them once they go stale or the budget needs room.</summary>
public sealed class LayerPool<T>
{
    public const long KeepMs = 5000;

    /// <summary>
    /// Appended on Recycle, so when timestamps do not decrease, index 0 is the oldest spare.
    /// </summary>
    private readonly List<(Size Pixels, T Item, long RecycledAtMs)> _spares = new();
    private long _peakBytes;
    private long _peakAtMs;

    public int Count => _spares.Count;

    public long LiveBytes { get; private set; }

    public long SpareBytes { get; private set; }

    public bool Fits(long need)
    {
        return LayerCompositing.FitsBudget(LiveBytes + SpareBytes, need);
    }

    public void Added(Size px)
    {
        LiveBytes += LayerCompositing.Bytes(px);
    }

    public void Recycle(Size px, T item, long nowMs)
    {
        var bytes = LayerCompositing.Bytes(px);
        LiveBytes -= bytes;
        SpareBytes += bytes;
        _spares.Add((px, item, nowMs));
    }

    public bool TryTake(Size px, out T item)
    {
        // Scans from the end, so the most recently recycled match is reused.
        for (var i = _spares.Count - 1; i >= 0; i--)
        {
            if (_spares[i].Pixels == px)
            {
                item = _spares[i].Item;
                _spares.RemoveAt(i);
                var bytes = LayerCompositing.Bytes(px);
                SpareBytes -= bytes;
                LiveBytes += bytes;
                return true;
            }
        }
        item = default!;
        return false;
    }

    /// <summary>Frees the oldest spares until the requested bytes fit.</summary>
    public void Evict(long nowMs, long need, Action<T> free)
    {
        Free(nowMs, need, long.MaxValue, free);
    }

    /// <summary>Frees stale spares and keeps the spare bytes within the recent live peak.</summary>
    public void Sweep(long nowMs, Action<T> free)
    {
        // The peak follows any new high and otherwise resets to the current live bytes once it is
        // KeepMs old. When live bytes drop from 10 MB to 4 MB, spares may hold 10 MB for 5000 ms
        // and then only 4 MB.
        if (LiveBytes >= _peakBytes || nowMs - _peakAtMs >= KeepMs)
        {
            _peakBytes = LiveBytes;
            _peakAtMs = nowMs;
        }
        Free(nowMs, 0, _peakBytes, free);
    }

    private void Free(long nowMs, long need, long maxSpareBytes, Action<T> free)
    {
        if (_spares.Count == 0)
        {
            return;
        }

        var liveFits = LayerCompositing.FitsBudget(LiveBytes, need);
        var freed = 0;
        for (; freed < _spares.Count; freed++)
        {
            var (pixels, item, recycledAtMs) = _spares[freed];
            // Stops at the first spare that is fresh, within the spare cap and not needed for the
            // request. Spares are freed to make room only when the live bytes alone would fit the
            // request.
            if (nowMs - recycledAtMs < KeepMs && SpareBytes <= maxSpareBytes && (!liveFits || Fits(need)))
            {
                break;
            }
            SpareBytes -= LayerCompositing.Bytes(pixels);
            free(item);
        }
        if (freed > 0)
        {
            _spares.RemoveRange(0, freed);
        }
    }
}
