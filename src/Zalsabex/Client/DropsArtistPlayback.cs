/*
 * Keeps at most one Drops playback session alive at a time, identified by the
 * performer-and-profile key from DropsStrip.Key. Open builds a player, deck and store watch for a
 * new key after closing the previous session. Leave and Close tear the session down, unsubscribing
 * from the deck and hiding the essentials zone that OnOpenChanged raised for it.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// One <see cref="DropClipPlayer"/> and one <see cref="DropsDeck"/> per watch page,
    /// shared by every artist page with that key. Opening another watch page closes this one.
    /// </summary>
    internal static class DropsArtistPlayback
    {
        static string _key;
        static DropsDeck _deck;
        static IDisposable _watch;

        /// <summary>
        /// Opens, or reuses, the key's session. Only this exact performer and profile key
        /// decides whether the active session survives.
        /// </summary>
        public static DropsDeck Open(Library library, long performerId, Profile profile, string artist)
        {
            string key = DropsStrip.Key(performerId, profile);
            // A repeat Open for the same key returns the existing deck as it is, without passing
            // on this call's library or artist.
            if (key == _key)
                return _deck;
            Close();
            EssentialsVolume.Apply();
            var player = new DropClipPlayer(
                LocalAudioAccess.LocalAudioOutput,
                LocalAudioAccess.LocalAudioDecoder);
            // The refresh callback captures this key, so a refresh requested by the playback
            // refreshes this performer's strip.
            var playback = new DropsNativePlayback(player, done => DropsStrip.Refresh(library, performerId, profile, key, done), null, null, null);
            var deck = new DropsDeck(library, playback, player, artist);
            deck.OpenChanged += OnOpenChanged;
            var current = DropsStrip.Store.Kept(key);
            // Shows whatever the store has kept right away, with null cards and not live when
            // nothing is kept. Later store updates arrive through the watch with the final flag
            // set to true.
            deck.Show(current?.Cards, current?.UrlsExpireUtc, current?.Live ?? false, false);
            _watch = DropsStrip.Store.Watch(key, view => deck.Show(view.Cards, view.UrlsExpireUtc, view.Live, true));
            _key = key;
            _deck = deck;
            return deck;
        }

        public static void Leave(string key)
        {
            // Matching the key means a Leave from an older page cannot close a session that a
            // newer page opened.
            if (key == _key)
                Close();
        }

        static void OnOpenChanged(DropsDeck deck)
        {
            var zones = RootBase.Instance?.Zones;
            if (zones == null)
                return;
            if (deck.PlayerOpen)
                zones.ShowEssentials(new EssentialsZone(deck));
            else
                zones.HideEssentials(deck);
        }

        /// <summary>
        /// Disposes the watch before the deck so no store update reaches a disposed deck. With no
        /// session open it only resets the fields.
        /// </summary>
        static void Close()
        {
            if (_deck != null)
                Log.WriteInfo("[Drops][player] the artist's page was left; its drops stop");
            _watch?.Dispose();
            _deck?.Dispose();
            if (_deck != null)
            {
                _deck.OpenChanged -= OnOpenChanged;
                RootBase.Instance?.Zones?.HideEssentials(_deck);
            }

            _key = null;
            _watch = null;
            _deck = null;
        }
    }
}
