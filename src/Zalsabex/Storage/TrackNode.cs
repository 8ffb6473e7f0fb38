using System;
using System.IO;
using System.Security.Cryptography;
using Base;
using Zalsabex.Logging;
using Zalsabex.Media;
using Status = Zalsabex.Media.Status;

namespace Zalsabex.Storage
{
    /// <summary>
    /// One imported audio file with its times, import fields and content signature.
    /// </summary>
    class TrackNode
    {
        private byte[] _sig;

        public System.Sooid Key { get; private set; }
        public string Path;
        public long CreationTime;
        public long ModificationTime;
        public UInt32 Seq;

        // Iffy data, for managing playlist conversion
        public string ITunesImportDate;

        // iTunes filter fields
        public string Composer;
        public string Grouping;
        public string PlayCount;
        public bool   IsPodcast;
        public bool   IsAudioBook;
        public bool   IsOtherNonmusic;

        public byte[] Signature
        {
            get
            {
                // Fetched lazily, since signing means opening the file and reading its tags.
                if(_sig == null)
                    UpdateSignature();
                return _sig;
            }
        }
        /// <summary>
        /// Gives the signature without any file access; null when not yet computed.
        /// </summary>
        public byte[] Signature_NoLoad { get { return _sig; }}
        public static ITunesCache ITunesCache;

        public TrackNode(Sooid key, long ctime, long mtime) : this(key, null, ctime, mtime, null, null, null, null, null, 0) {}

        public TrackNode(Sooid key, string path, string importdate, string modifieddate, string composer, string grouping, string playcount) : this(key, path, 0, 0, importdate, composer, grouping, playcount, null, 0)
        {
            long c_ticks, m_ticks;
            // File times come from the file system; a parseable modified date in the XML can only
            // push the modification time later, never earlier.
            Base.IO.LongPathFileInfo.GetStatTicks(Path, out c_ticks, out m_ticks);
            CreationTime = c_ticks;
            // Throws on an unparseable date, which the scanner logs as an invalid track.
            long modifieddate_ticks = modifieddate != null ? DateTime.Parse(modifieddate).ToUniversalTime().Ticks : 0;
            ModificationTime = Math.Max(m_ticks, modifieddate_ticks);
        }

        public TrackNode(Sooid key, string path, long ctime, long mtime, string importdate, string composer, string grouping, string playcount, byte[] sig, UInt32 seq)
        {
            this.Key = key;
            this.Path = path;
            this.CreationTime = ctime;
            this.ModificationTime = mtime;
            this.ITunesImportDate = importdate;
            this.Composer = composer;
            this.Grouping = grouping;
            this.PlayCount = playcount;
            this.Seq = seq;
            this._sig = sig;
            this.IsPodcast = false;
            this.IsAudioBook = false;
            this.IsOtherNonmusic = false;
        }

        public void UpdateSignature(Tags tags)
        {
            ITunesCache.ResetUnloadCountdown();
            byte[] sig = tags.AudioSignature;
            // Falls back from the audio-only signature to a whole-file one; if both are missing
            // the signature stays null and the lazy getter retries on the next read.
            if(sig == null)
            {
                ITunesStorage.Logger.WriteWarning("unknown audio signature, track identity may waver: {0}", Path);
                sig = tags.FileSignature;
                if(sig == null)
                {
                    ITunesStorage.Logger.WriteCritical("tagtool did not provide file_signature for: " + Path);
                }
            }
            _sig = sig;
        }

        public void UpdateSignature()
        {
            // The TrackNode is not loaded, and a signature has been requested.
            // We need to crack open the file to get a signature from it -
            // unfortunately this is substantive work.

            try
            {
                using(var mediafile = this.OpenMediaFile())
                {
                    var tags = new Tags();
                    Status tags_status = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(Path, mediafile, out tags);
                    if(tags_status != Status.Success)
                    {
                        // if this happens frequently for a certain type of media we may need to
                        // implement some kind of alternative
                        ITunesStorage.Logger.WriteWarning("Failed to read tags (for signature) from '"+Path+"': "+tags_status);
                    }
                    else
                    {
                        // XXX: Yikes, we don't really want to cache this info, either, because it can be a lot of memory
                        // bloat at scale. Basically this is to preserve the behaviour for the original system, but we can
                        // probably do better like defer wholesale file tag extraction.
                        UpdateSignature(tags);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteException("Updating signature",ex);
                // Guess it's unplayable
            }
        }

        public Media.MediaFile OpenMediaFile()
        {
            Media.MediaFile result = null;
            // Null means the file could not be opened; callers must check before using it.
            var status = Media.MediaFile.TryCreate(Path, out result, null);

            if(status != Status.Success)
            {
                return null;
            }

            return result;
        }
    }
}
