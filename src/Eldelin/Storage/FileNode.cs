/*
 * Tracks one file's path, its creation and modification times as stat ticks, a content signature,
 * a sequence number and an unreadable flag. UpdateStatTimes refreshes the times from disk. The
 * UpdateSignature overloads refresh the signature, and the parameterless one routes audio files
 * through tag extraction and other files through direct file signing. When the node has a
 * FileSystemCache owner, every refresh first resets that cache's unload countdown. Equality and
 * hashing cover signature bytes, the computed flag, path, both times and Seq, but not the owner or
 * IsUnreadable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Storage
{
    public class FileNode
    {
        public string Path { get; private set; }
        public long CreationTime { get; set; }
        public long ModificationTime { get; set; }
        /// <summary>
        /// Throws until an UpdateSignature overload has run, even when the constructor was given
        /// signature bytes; such a node must use Signature_NoLoad until it is recomputed.
        /// </summary>
        public byte[] Signature
        {
            get {
                if (!_computed_sig)
                    throw new InvalidOperationException("signature hasn't been computed yet");
                return _sig;
            }
        }
        /// <summary>
        /// Returns whatever bytes are held, which may be null or constructor-supplied bytes that
        /// were never recomputed.
        /// </summary>
        public byte[] Signature_NoLoad { get { return _sig; } }

        /// <summary>Use when the owner is NOT a FileSystemCache.</summary>
        public FileNode(string path)
            : this(null, path, 0, 0, null, 0)
        {
            // This constructor passes zero times, so they are read from disk at once.
            UpdateStatTimes();
        }

        public FileNode(FileSystemCache owner, string path, long ctime, long mtime)
            : this(owner, path, ctime, mtime, null, 0)
        {
        }

        public FileNode(FileSystemCache owner, string path, long ctime, long mtime, byte[] sig, int seq)
        {
            _owner = owner;
            Path = path;
            CreationTime = ctime;
            ModificationTime = mtime;
            Seq = seq;
            _sig = sig;
        }

        public void UpdateStatTimes()
        {
            // Nodes without an owner skip the countdown reset.
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            // Playlist files keep their current times and are never stat-ed.
            if (StorageUtils.IsPlaylistFile(Path))
                return;

            long ctimeticks, mtimeticks;
            Base.IO.LongPathFileInfo.GetStatTicks(Path, out ctimeticks, out mtimeticks);
            CreationTime = ctimeticks;
            ModificationTime = mtimeticks;
        }

        public void UpdateSignature(Media.Tags tags)
        {
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            var sig = tags.AudioSignature;
            // Fallback order is audio signature, then file signature; if both are null the
            // signature is still marked computed, so Signature returns null instead of throwing.
            if (sig == null)
            {
                Debug.WriteWarning("[storage] unknown audio signature, track identity may waver: {0}", Path);
                sig = tags.FileSignature;
                if (sig == null)
                {
                    Debug.WriteCritical("tagtool did not provide file_signature for: " + Path);
                }
            }

            _sig = sig;
            _computed_sig = true;
        }

        public void UpdateSignature(Media.MediaFile file)
        {
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            // Signs the file at Path; a null result is only logged and still counts as computed.
            _sig = Utils.GetFileSignature(Path);
            if (_sig == null)
            {
                Debug.WriteWarning("[storage] Failed to read signature for " + Path);
            }
            this._computed_sig = true;
        }

        public void UpdateSignature()
        {
            try
            {
                using (var file = OpenMediaFile())
                {
                    // Audio files take their signature from extracted tags; any other file type is
                    // signed from the file itself.
                    if (StorageUtils.IsAudioFile(Path))
                    {
                        var tags = new Media.Tags();
                        var csr = Media.ServiceManager.TagExtractionService.GetTags(Path, file, ref tags);
                        // On failed extraction the node is marked unreadable and the computed flag
                        // is left unset, so Signature keeps throwing.
                        if (csr != Media.Status.Success)
                        {
                            Debug.WriteWarning("[storage] Failed to get signature from tags for '" + Path + "': " + csr);
                            IsUnreadable = true;
                            return;
                        }
                        UpdateSignature(tags);
                    }
                    else
                        UpdateSignature(file);
                }
            }
            catch (Exception ex)
            {
                // An exception from opening, extraction or signing also marks the node unreadable
                // without marking the signature computed.
                Base.Log.WriteException("Updating signature", ex);
                IsUnreadable = true;
            }
        }

        public Media.MediaFile OpenMediaFile()
        {
            Media.MediaFile result = null;
            // Any status other than success yields null rather than an exception.
            if (Media.MediaFile.TryCreate(Path, ref result, null) != Media.Status.Success)
                return null;
            return result;
        }

        /// <summary>
        /// Paths compare ordinally and case-sensitively. A node holding stored bytes that were
        /// never recomputed does not equal a node with the same bytes computed, because the
        /// computed flag is compared too.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var other = obj as FileNode;
            if (other == null)
                return false;
            // Signatures are compared by their bytes, so two nodes with equal signature bytes in
            // different arrays are equal.
            return ((_sig == null && other._sig == null) || (_sig != null && other._sig != null && _sig.SequenceEqual(other._sig)))
                && _computed_sig.Equals(other._computed_sig)
                && ((Path == null && other.Path == null) || string.Equals(Path, other.Path, StringComparison.Ordinal))
                && CreationTime.Equals(other.CreationTime)
                && ModificationTime.Equals(other.ModificationTime)
                && Seq.Equals(other.Seq);
        }

        //http://stackoverflow.com/a/263416
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Starts at 17 and folds each field in as hash * 23 + fieldHash, wrapping on
                // overflow; a null signature or path is skipped rather than hashed.
                var hash = 17;
                // Hashes the signature bytes, matching the byte comparison in Equals.
                if (_sig != null) hash = hash * 23 + ((System.Collections.IStructuralEquatable)_sig).GetHashCode(EqualityComparer<byte>.Default);
                hash = hash * 23 + _computed_sig.GetHashCode();
                if (Path != null) hash = hash * 23 + Path.GetHashCode();
                hash = hash * 23 + CreationTime.GetHashCode();
                hash = hash * 23 + ModificationTime.GetHashCode();
                hash = hash * 23 + Seq.GetHashCode();
                return hash;
            }
        }

        private FileSystemCache _owner;
        private byte[] _sig;
        private bool _computed_sig;

        /// <summary>
        /// Set only through the constructor here, and part of equality and hashing.
        /// </summary>
        public int Seq;
        /// <summary>
        /// Set when signature extraction fails; nothing here clears it, and it is left out of
        /// equality.
        /// </summary>
        public bool IsUnreadable;
    }
}
