/*
 * Two mutable snapshot types, ZoneStatusNowPlaying and ZoneStatus, override Equals and GetHashCode
 * to compare by field values. Two separately built snapshots of the same state therefore compare
 * equal. ZoneStatus passes its NowPlaying part to ZoneStatusNowPlaying's own equality and hash.
 * Both hashes combine field hashes with XOR. Every hashed field is also compared in Equals, so
 * equal objects always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Http;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Media;

using Broker = Zalsabex.Broker.Api;
using System.Collections;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Value-equality snapshot of now-playing text, used to tell whether zone status changed.
    /// </summary>
    public sealed class ZoneStatusNowPlaying
    {
		public string									OneLine					{ get; set; }
		public string									TwoLineTitle			{ get; set; }
		public string									TwoLineSubtitle			{ get; set; }
		public string									ThreeLineTitle			{ get; set; }
		public string									ThreeLineSubtitle		{ get; set; }
		public string									ThreeLineSubsubtitle	{ get; set; }
		public string									Title					{ get; set; }
		public string									Channel					{ get; set; }
		public string									Album					{ get; set; }
		public string									AlbumArtist				{ get; set; }
		public string									Artist					{ get; set; }
		public string									Composer				{ get; set; }
		public int?										Length					{ get; set; }
		public Zalsabex.Broker.Api.Image						Image					{ get; set; }
		public IList<Zalsabex.Broker.Api.Image>				ArtistImages			{ get; set; }
		public long?									TrackId					{ get; set; }

        /// <summary>
        /// Starts as an empty list so that a new instance can be hashed and compared without first
        /// setting artist images.
        /// </summary>
        public ZoneStatusNowPlaying() {
            this.ArtistImages               = new List<Zalsabex.Broker.Api.Image>();
        }

        /// <summary>
        /// Null strings hash as "", and a missing Length or TrackId hashes as 0. The three-line
        /// fields and Channel are left out of both hash and equality.
        /// </summary>
        public override int GetHashCode() {
            // Equal field hashes cancel under XOR. If Title and Album both hold the same string,
            // their hashes XOR to 0, the same result as both being null. The ArtistImages fold is
            // also XOR, so it does not depend on order. Null and 0 hash alike for Length and
            // TrackId, but Equals still tells them apart.
            return (OneLine??"").GetHashCode() ^
                   (TwoLineTitle??"").GetHashCode() ^ (TwoLineSubtitle??"").GetHashCode() ^
                   (Title??"").GetHashCode() ^ (Album??"").GetHashCode() ^
                   (AlbumArtist??"").GetHashCode() ^ (Artist??"").GetHashCode() ^
                   (Composer??"").GetHashCode() ^ Length.GetValueOrDefault().GetHashCode() ^
                   TrackId.GetValueOrDefault().GetHashCode() ^ (this.Image==null ? 0 : this.Image.GetHashCode()) ^
                   ArtistImages.Aggregate(0, (b, i) => b ^ i.GetHashCode());
        }
        
        /// <summary>
        /// Artist images must match in the same order, unlike the hash.
        /// </summary>
        public override bool Equals(Object o) {
            // `as` yields null for null or any other type, so the result is false for those.
            // object.Equals treats two nulls as equal but null and "" as different, even though
            // they hash the same. SequenceEqual compares images with their own Equals.
            var b = o as ZoneStatusNowPlaying;
            return
                b!=null &&
                object.Equals(OneLine, b.OneLine) && object.Equals(TwoLineTitle, b.TwoLineTitle) &&
                object.Equals(TwoLineSubtitle, b.TwoLineSubtitle) && object.Equals(Title, b.Title) &&
                object.Equals(Album, b.Album) && object.Equals(AlbumArtist, b.AlbumArtist) &&
                object.Equals(Artist, b.Artist) && object.Equals(Composer, b.Composer) &&
                object.Equals(Length, b.Length) && object.Equals(TrackId, b.TrackId) &&
                object.Equals(this.Image, b.Image) && ArtistImages.SequenceEqual(b.ArtistImages);
        }
    }
    
    /// <summary>
    /// Whole zone status compared by value so repeated identical reports can be detected.
    /// </summary>
    public sealed class ZoneStatus
    {
        public LoopMode                                 Loop                { get; set; }
        public bool                                     Shuffle             { get; set; }
        public ZoneState                                State               { get; set; }
        public ZoneMode                                 Mode                { get; set; }
        public ZoneStatusNowPlaying                     NowPlaying          { get; set; }
        public int?                                     Seek                { get; set; }
        public bool                                     IsPlayAllowed       { get; set; }
        public bool                                     IsPauseAllowed      { get; set; }
        public bool                                     IsNextAllowed       { get; set; }
        public bool                                     IsPreviousAllowed   { get; set; }
        public bool                                     IsSeekAllowed       { get; set; }

        /// <summary>
        /// A null Seek and a null NowPlaying both hash as 0. Bool hashes are 1 or 0 under XOR, so
        /// IsPlayAllowed and IsPauseAllowed both true hash the same as both false. This only adds
        /// collisions; equality is decided in Equals.
        /// </summary>
        public override int GetHashCode() {
            return
                Loop.GetHashCode() ^ Shuffle.GetHashCode() ^
                State.GetHashCode() ^ Mode.GetHashCode() ^
                (NowPlaying==null ? 0 : NowPlaying.GetHashCode()) ^ Seek.GetHashCode() ^
                IsPlayAllowed.GetHashCode() ^ IsPauseAllowed.GetHashCode() ^
                IsNextAllowed.GetHashCode() ^ IsPreviousAllowed.GetHashCode() ^
                IsSeekAllowed.GetHashCode();
        }

        /// <summary>
        /// Seek uses lifted ==, so two nulls match but null and 0 do not. NowPlaying goes through
        /// object.Equals, which treats two nulls as equal and otherwise calls
        /// ZoneStatusNowPlaying.Equals.
        /// </summary>
        public override bool Equals(Object o) {
            var a = o as ZoneStatus;
            return
                a!=null &&
                a.Loop==this.Loop && a.Shuffle==this.Shuffle &&
                a.State==this.State && a.Mode==this.Mode &&
                object.Equals(this.NowPlaying, a.NowPlaying) &&
                a.Seek==this.Seek &&
                a.IsPlayAllowed==IsPlayAllowed && a.IsPauseAllowed==this.IsPauseAllowed &&
                a.IsNextAllowed==this.IsNextAllowed && a.IsPreviousAllowed==this.IsPreviousAllowed &&
                a.IsSeekAllowed==IsSeekAllowed
            ;
        }
    }
}
