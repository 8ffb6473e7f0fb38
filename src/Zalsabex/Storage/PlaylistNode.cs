/*
 * Holds a playlist as a key, a name and an ordered TrackNode list, with a SHA-1 signature computed
 * on demand and an equality check on the name and track keys in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Zalsabex.Storage
{
    class PlaylistNode
    {
        private byte[] _sig;

        public System.Sooid Key { get; private set; }

        public string Name;
        public List<TrackNode> Tracks;
        public UInt32 Seq;
        /// <summary>
        /// Computed on first read if none was passed in. Later changes to Name or Tracks are not
        /// reflected until UpdateSignature runs again.
        /// </summary>
        public byte[] Signature
        {
            get {
                if(_sig == null)
                    UpdateSignature();
                return _sig;
            }
        }
        /// <summary>
        /// Gives the stored signature without computing one, so it is null until something sets it.
        /// </summary>
        public byte[] Signature_NoLoad { get { return _sig; }}
        public static ITunesCache ITunesCache;

        public PlaylistNode(System.Sooid key, string name, List<TrackNode> tracks) : this(key, name, tracks, null, 0) {}

        public PlaylistNode(System.Sooid key, string name, List<TrackNode> tracks, byte[] sig, UInt32 seq)
        {
            this.Key = key;
            this.Name = name;
            this.Tracks = tracks;
            this._sig = sig;
            this.Seq = seq;
        }

        /// <summary>
        /// Hashes the name followed by "|" and each track path, e.g. Mix|C:\a.mp3|C:\b.mp3. ASCII
        /// encoding turns any non-ASCII character into '?'.
        /// </summary>
        public void UpdateSignature()
        {
            var sb = new StringBuilder();
            sb.Append(Name);
            foreach(TrackNode track in Tracks)
            {
                sb.Append("|"+track.Path);
            }

            var blob = Encoding.ASCII.GetBytes(sb.ToString());
            _sig = SHA1.HashData(blob);
        }

        public bool Equals(PlaylistNode other)
        {
            if(other == null)
            {
                return false;
            }

            PlaylistNode o = other as PlaylistNode;
            if(Name != o.Name)
            {
                return false;
            }

            if(Tracks.Count != o.Tracks.Count)
            {
                return false;
            }

            // Order matters: the same keys in a different order compare unequal.
            for(int i=0; i<Tracks.Count; i++)
            {
                if(Tracks[i].Key != o.Tracks[i].Key)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
