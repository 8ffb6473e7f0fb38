using System;

namespace Zalsabex.Broker.Transport
{
    /// Debounces a member client's pause/play toggle. The first member pause is held for [SettleMs] and forwarded only
    /// if nothing cancels the window in the meantime; a matching play within the window consumes it, so a quick
    /// pause+resume forwards nothing at all.
    internal sealed class MemberPauseSettle
    {
        private readonly Action<int, Action> arm;
        private readonly Action              pause;
        internal const  int                  SettleMs = 1500;
        private          int                 seq;
        private          bool                pending;

        public MemberPauseSettle(Action<int, Action> arm, Action pause)
        {
            this.arm   = arm;
            this.pause = pause;
        }

        /// A member pause arrived. A play/pause toggle while a window is pending is the toggle's other edge: the
        /// window is cancelled and nothing is forwarded. Otherwise a new window is armed.
        public void Hold(string control)
        {
            // A second playpause while a window is pending counts as the toggle's resume edge, so
            // it cancels the window instead of re-arming it.
            if (control == "playpause" && pending) { Pressed(); return; }

            var seq    = ++this.seq;
            this.pending = true;
            // The window's token is captured here: a later Hold or Pressed bumps seq, so an older
            // timer callback finds a mismatch and does nothing, and only the newest window can
            // forward a pause.
            arm(SettleMs, () => { if (seq != this.seq || !this.pending) return; this.pending = false; pause(); });
        }

        /// Cancels a pending window so a held pause cannot fire later.
        public void Pressed() { if (!pending) return; pending = false; ++seq; }

        /// A Playing arrived. Returns whether a window was pending; the window is consumed either way.
        public bool Prevented() { var was = pending; Pressed(); return was; }
    }

    /// Debounces raising `PreventPlayback`: the raise is applied only once the settle window elapses without another
    /// raise or a clear.
    internal sealed class PreventPlaybackSettle
    {
        private readonly Action<int, Action> arm;
        private readonly Action              prevented;
        internal const  int                  SettleMs = 1000;
        private          int                 raised;

        public PreventPlaybackSettle(Action<int, Action> arm, Action prevented)
        {
            this.arm       = arm;
            this.prevented = prevented;
        }

        /// A PreventPlayback raise event. Each one re-arms the window.
        public void Raise()
        {
            var raised = ++this.raised;
            // Only the callback from the last Raise can fire: any later Raise or Clear bumps the
            // counter, so earlier timers see a mismatch and are ignored.
            arm(SettleMs, () => { if (raised == this.raised) prevented(); });
        }

        /// A clear. Cancels the window unconditionally.
        public void Clear() { ++raised; }
    }

    /// What now-playing state was last handed to one member client, so a send can skip restating what the member
    /// already has.
    internal sealed class SentNowPlaying
    {
        private          string? _title, _artist, _album;
        private          Zalsabex.Broker.Api.Image? _image;
        private          int     _image_load;

        public int?        Length { get; private set; }
        public int?        Seek   { get; private set; }

        /// <summary>
        /// String != compares by value, and null equals null, so an unchanged absent field is not a
        /// difference.
        /// </summary>
        public bool TextDiffers(string? title, string? artist, string? album) => _title != title || _artist != artist || _album != album;
        public void SentText(string? title, string? artist, string? album)    { _title = title; _artist = artist; _album = album; }

        /// <summary>
        /// A different instance with the same non-null Url does not count as a change. A null old
        /// image or null old Url always counts, unless both sides are the same reference, such as
        /// null and null.
        /// </summary>
        public bool ImageDiffers(Zalsabex.Broker.Api.Image? image) => !ReferenceEquals(_image, image) && (_image?.Url == null || _image.Url != image?.Url);
        public void SentImage(Zalsabex.Broker.Api.Image? image)    => _image = image;

        /// Tokens ALL image loads, including the no-image path: a load already in flight when the state goes image-less
        /// must not land and set a stale image.
        public int BeginImageLoad()            => ++_image_load;
        /// <summary>
        /// Only the newest token passes, so a load that finishes after a later BeginImageLoad or
        /// Forget must drop its result.
        /// </summary>
        public bool IsLatestImageLoad(int load) => load == _image_load;

        /// A length or seek changed.
        public bool ProgressDiffers(int? length, int? seek) => Length != length || Seek != seek;
        public void SentProgress(int? length, int? seek)    { Length = length; Seek = seek; }

        /// An interrupted lane: no track means no text, no image and no progress; any image load in flight is
        /// invalidated.
        public void Forget() { SentText(null, null, null); _image = null; SentProgress(null, null); _image_load++; }
    }

    internal sealed class SentNowPlayingByMember<T> where T : notnull
    {
        private readonly System.Collections.Generic.Dictionary<T, SentNowPlaying> _sent = new();

        /// <summary>
        /// Creates an empty record the first time a member is seen; it is kept until the dictionary
        /// is dropped.
        /// </summary>
        public SentNowPlaying For(T member) => _sent.TryGetValue(member, out var t) ? t : _sent[member] = new();
        /// <summary>
        /// The entry is reset rather than removed, and its load counter keeps growing, so tokens
        /// handed out before the disconnect stay stale.
        /// </summary>
        public void Disconnected(T member)  { if (_sent.TryGetValue(member, out var t)) t.Forget(); }

        /// Every member is about to be interrupted at once: each member's recorded state is discarded rather than
        /// trusted.
        public void ForgetAll() { foreach (var member in _sent.Values) member.Forget(); }
    }
}
