using System;
using System.Collections.Generic;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// One drop on the Drops deck: the server's essential, its cover hue, and the library track it resolves to.
    /// </summary>
    public sealed class DropsDeckCard
    {
        readonly QuameRio.ImageSpec _image;
        string _top;
        DropsCardFace _face;
        TrackLite _track;
        AlbumLite _subscribedAlbum;
        readonly DropsCardLookup<DropsDeckCard> _lookup;
        /// <summary>
        /// Tracks the track-refused mark and any Listen Later tap in flight; it is handed on in
        /// TakeOver.
        /// </summary>
        readonly DropsListenLaterGuard _listenLater = new DropsListenLaterGuard();

        public event Action<DropsDeckCard> Changed;

        internal DropsDeckCard(DropEssential essential, bool textKnown)
        {
            Essential = essential;
            TextKnown = textKnown;
            _lookup = new DropsCardLookup<DropsDeckCard>(this);
            // With no image URL the cover is null, and the palette read below still runs on that
            // null.
            _image = essential.ImageUrl != null ? brooexposure_BROKERDropEssential.CardSpec(essential.ImageUrl) : null;

            CallingThread cx = CallingThread.Current;
            // The colour is read off-thread. A null RGB gives a null hue, and the result is posted
            // back to the thread that made the card.
            ImagePalette.ReadRgbAsync(_image, 24, rgb =>
            {
                double? hue = rgb != null ? DropsHue.Pick(rgb) : null;
                cx.Post(() => SetHue(hue));
            });
        }

        /// <summary>The server record the card shows.</summary>
        internal DropEssential Essential { get; }

        /// <summary>Whether the server delivered the essential's text fields.</summary>
        internal bool TextKnown { get; }

        /// <summary>The cover.</summary>
        public ImageSpec property_image => _image;

        /// <summary>The server key for the drop.</summary>
        public string property_drop_id => Essential.DropId;

        /// <summary>Whether the text fields arrived.</summary>
        public bool property_text_known => TextKnown;

        /// <summary>The track title; null when the server delivered the card bare.</summary>
        public string property_track_title => Essential.TrackTitle;

        /// <summary>The album line, from title and year.</summary>
        public string property_subtitle => DropsDeckRules.Subtitle(Essential.AlbumTitle, Essential.ReleaseYear);

        /// <summary>The bare album title.</summary>
        public string property_album_title => Essential.AlbumTitle;

        /// <summary>The sharer label.</summary>
        public string property_sharer => DropsDeckRules.Sharer(Essential.Sharer?.Username);

        /// <summary>The clip length in milliseconds, or 0 when the server named none.</summary>
        public int property_clip_ms => Essential.ClipLengthMs.GetValueOrDefault();

        /// <summary>The per-essential hue; null while extraction is pending or failed.</summary>
        public string property_background_top => _top;

        /// <summary>The card's playback posture.</summary>
        public string property_face => Face(_face);

        /// <summary>The resolved track's album; null while the track is unresolved or has none.</summary>
        public AlbumLite property_album => _track?.Album;

        /// <summary>The resolved track; null while it is unresolved or when resolution failed.</summary>
        public TrackLite property_track => _track;

        // Read through the base type, which declares the key.
        public long property_track_id => ((TrackBase)_track)?.TrackId ?? default;

        /// <summary>Whether the resolved track has an album.</summary>
        public bool property_album_known => _track?.Album != null;

        /// <summary>
        /// Whether the Listen Later control can act: the resolved library track, or its album when the track was refused.
        /// </summary>
        public bool property_listen_later_ready => DropsCardLinks.ListenLaterReady(TrackUsable, _track?.Album != null);

        /// <summary>
        /// Whether the card's target object is in Listen Later right now — the flag the control's pressed state reads.
        /// </summary>
        public bool property_in_listen_later =>
            ListenLaterTarget() switch
            {
                DropsListenLaterTarget.Track => brooexposure_BROKERTrackLite.property_get_is_listen_later(_track),
                DropsListenLaterTarget.Album => brooexposure_BROKERAlbumLite.property_get_is_listen_later(_track.Album),
                _ => false,
            };

        internal bool Settled => _lookup.Settled;
        internal bool Resolving => _lookup.Resolving;

        // Cleared once the server has refused this drop's track on Listen Later, so the target switches to the album for the rest of the card's life.
        bool TrackUsable => _track != null && !_listenLater.TrackRefused;

        DropsListenLaterTarget ListenLaterTarget() =>
            DropsCardLinks.ListenLaterTarget(TrackUsable, _track?.Album != null);

        /// <summary>
        /// Resolves the library track once; calls done on every outcome.
        /// </summary>
        internal void Resolve(Library library, Action<DropsDeckCard> done)
        {
            // A second or released start goes no further and reports straight away with this card.
            if (!_lookup.Start())
            {
                done(this);
                return;
            }
            library.GetDropsTrack(Essential.ZalsabexTrackId, res =>
            {
                // The answer goes to whichever card now holds the lookup, which after TakeOver can
                // be a newer card.
                var card = _lookup.Receiver();
                card.Answer(res.IsSuccess ? res.Value : null, res.Status);
                done(card);
            });
        }

        void Answer(TrackLite track, object status)
        {
            // Only the first settle counts, so late or repeat answers are dropped.
            if (!_lookup.Settle()) return;
            if (track != null)
            {
                Subscribe(track);
                Log.WriteInfo(
                    @"[Drops][links] card {0}: track resolved, album {1}",
                    Essential.DropId,
                    _track.Album != null ? @"resolved" : @"missing");
            }
            else
            {
                Log.WriteInfo(@"[Drops][links] card {0}: track not resolved ({1})", Essential.DropId, status);
            }
            Changed?.Invoke(this);
        }

        void Subscribe(TrackLite track)
        {
            // Old handlers are detached first, so re-subscribing never stacks handlers on the same
            // track or album.
            Unsubscribe();
            _track = track;
            _track.Changed += OnTrackChanged;
            if (_track.Album != null)
            {
                _subscribedAlbum = _track.Album;
                _subscribedAlbum.Changed += OnAlbumChanged;
            }
        }

        /// <summary>
        /// Takes over the previous card's lookup and Listen Later state when both cards stand for the same drop,
        /// and follows its track if the lookup was already answered.
        /// </summary>
        internal void TakeOver(DropsDeckCard previous)
        {
            // Lookup state moves first, because whether it was answered decides how the Listen
            // Later state is handed on and whether the track is followed.
            bool answered = _lookup.TakeOver(previous._lookup);
            _listenLater.TakeOver(previous._listenLater, answered);
            if (answered && previous._track != null)
                Subscribe(previous._track);
        }

        void OnTrackChanged(TrackLite track)
        {
            // Follow the track's album when it changes.
            if (_track.Album != _subscribedAlbum)
                Subscribe(_track);
            Changed?.Invoke(this);
        }

        void OnAlbumChanged(AlbumLite album) => Changed?.Invoke(this);

        /// <summary>
        /// Called when the deck is discarded: releases the lookup and stops listening to the track and its album.
        /// </summary>
        internal void Release()
        {
            _lookup.Release();
            Unsubscribe();
        }

        void Unsubscribe()
        {
            if (_track != null) _track.Changed -= OnTrackChanged;
            if (_subscribedAlbum != null) _subscribedAlbum.Changed -= OnAlbumChanged;
            // _track is kept so the card still shows it; only the album reference is cleared.
            _subscribedAlbum = null;
        }

        /// <summary>
        /// Puts the card's target object in this profile's Listen Later list, or takes it back out.
        /// When the server does not find the track, the track is marked refused and its album carries the change.
        /// </summary>
        internal void ToggleListenLater(Library library, Action<string, string> done)
        {
            DropsListenLaterTarget target = ListenLaterTarget();
            // With no target or no Listen Later support, no profile is fetched, and the null
            // profile makes the tap stop.
            Profile profile = target != DropsListenLaterTarget.None && library.SupportsListenLater
                ? RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()
                : null;
            // The guard can refuse a tap, for example while another is in flight. The caller then
            // gets a no-op outcome.
            if (_listenLater.Tap(profile != null) != DropsListenLaterTap.Write)
            {
                Tell(DropsCardLinks.ListenLaterOutcome(DropsListenLaterTarget.None, false, false), done);
                return;
            }

            // Direction comes from the current flag, so the same tap adds or removes.
            bool adding = !property_in_listen_later;
            ListenLaterState state = adding ? ListenLaterState.Pending : ListenLaterState.None;
            if (target == DropsListenLaterTarget.Track)
            {
                // The track is captured so the callback works on the same track even if the card
                // re-subscribes meanwhile.
                TrackLite track = _track;
                library.SetListenLaterState(profile.ProfileId, (TrackBase)track, state, res =>
                {
                    // A not-found on the track moves to the album only when the album exists; the
                    // helper also takes the add/remove direction. The refusal is recorded on the
                    // receiving card so later taps aim at the album.
                    if (DropsCardLinks.FallsBackToAlbum(res.Status == Status.NotFound, track.Album != null, adding))
                    {
                        _lookup.Receiver()._listenLater.RefuseTrack();
                        Log.WriteInfo(@"[Drops][links] card {0}: Listen Later refused the track ({1}), the album carries it", Essential.DropId, res.Status);
                        library.SetListenLaterState(profile.ProfileId, (AlbumBase)track.Album, state,
                            r => Report(DropsListenLaterTarget.Album, adding, r.IsSuccess, done));
                        return;
                    }
                    Report(DropsListenLaterTarget.Track, adding, res.IsSuccess, done);
                });
                return;
            }

            library.SetListenLaterState(profile.ProfileId, (AlbumBase)_track.Album, state,
                res => Report(DropsListenLaterTarget.Album, adding, res.IsSuccess, done));
        }

        /// <summary>
        /// Finishes the Listen Later tap on the card that now receives answers, then tells the caller the outcome.
        /// </summary>
        void Report(DropsListenLaterTarget target, bool adding, bool succeeded, Action<string, string> done)
        {
            DropsListenLaterOutcome outcome = DropsCardLinks.ListenLaterOutcome(target, adding, succeeded);
            // The tap finishes on the card that receives answers, which may differ from this one
            // after TakeOver, and that card raises Changed.
            DropsDeckCard card = _lookup.Receiver();
            _listenLater.Finish(card._listenLater);
            card.Changed?.Invoke(card);
            Tell(outcome, done);
        }

        /// <summary>
        /// Target and change names go out lower-cased, for example "album" and "added".
        /// </summary>
        static void Tell(DropsListenLaterOutcome outcome, Action<string, string> done) =>
            done?.Invoke(outcome.Target.ToString().ToLowerInvariant(),
                         outcome.Change.ToString().ToLowerInvariant());

        internal void SetFace(DropsCardFace face)
        {
            if (face == _face) return;
            _face = face;
            Changed?.Invoke(this);
        }

        void SetHue(double? hue)
        {
            // X6 gives six uppercase hex digits, for example 0x1A2B3C becomes "#1A2B3C".
            _top = hue is double h ? Colour(DropsHue.Top(h)) : null;
            Changed?.Invoke(this);
        }

        static string Colour(uint rgb) => "#" + rgb.ToString("X6");

        static string Face(DropsCardFace f) => f switch
        {
            DropsCardFace.Loading => "loading",
            DropsCardFace.Playing => "playing",
            DropsCardFace.Paused => "paused",
            DropsCardFace.Failed => "failed",
            _ => "plain"
        };
    }
}
