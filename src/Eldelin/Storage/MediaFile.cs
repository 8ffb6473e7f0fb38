/*
 * Describes media files and groups of them. A full record holds paths, times, size, signature,
 * type and tags, and two lighter records hold only a key and its two timestamps. MediaFile turns
 * itself into a versioned byte layout through BinaryHelper in ToByteArray, and its byte-array
 * constructor reads the fields back in the same order. LazyMediaFileGroup holds either a ready
 * group or a delegate that produces one. The first request runs that delegate and caches the
 * result. Async requests made while the load is running are queued and each is answered on the
 * thread it came from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Eldelin;

namespace Eldelin.Storage
{
    /// <summary>
    /// Value-type record of a file key and its two timestamps, with no behaviour of its own.
    /// </summary>
    public struct ExistingMediaFile
    {
        public readonly Sooid Key;
        public readonly Int64 CreationTime;       // throws away Unix metadata that is not platform independent
        public readonly Int64 ModificationTime;

        public ExistingMediaFile(Sooid filekey, Int64 ctime, Int64 mtime)
        {
            Key = filekey;
            CreationTime = ctime;
            ModificationTime = mtime;
        }
    }

    /// <summary>
    /// Reference-type counterpart of ExistingMediaFile, holding the same three fields.
    /// </summary>
    public class MediaFileModification
    {
        public readonly Sooid Key;
        public readonly Int64 CreationTime;       // throws away Unix metadata that is not platform independent
        public readonly Int64 ModificationTime;

        public MediaFileModification(Sooid filekey, Int64 ctime, Int64 mtime)
        {
            Key = filekey;
            CreationTime = ctime;
            ModificationTime = mtime;
        }
    }

    /// <summary>
    /// All fields are readonly, but Tags and Signature refer to objects that can still be changed
    /// through those references.
    /// </summary>
    public class MediaFile
    {
        public readonly String UserVisiblePath;
        public readonly String ClumpingPath;
        public readonly String TargetPath;
        public readonly MediaFileType Type;
        public readonly Int64 Size;
        public readonly Int64 CreationTime;       // throws away Unix metadata that is not platform independent
        public readonly Int64 ModificationTime;
        public readonly Byte[] Signature;
        public readonly MultiDictionary<String, String> Tags;
        public readonly Sooid Key;

        /// <summary>
        /// Written as the first byte by ToByteArray; the byte constructor rejects any other value
        /// with a FormatException, so a change to the field layout has to come with a new value
        /// here.
        /// </summary>
        private const Byte Version = 3;

        /// <summary>
        /// True for the generic Audio type plus eight format-specific audio types.
        /// </summary>
        public Boolean IsAudio
        {
            get { 
                return Type == MediaFileType.Audio || 
                       Type == MediaFileType.Audio_Dsf || 
                       Type == MediaFileType.Audio_Dff || 
                       Type == MediaFileType.Audio_MP4 || 
                       Type == MediaFileType.Audio_Flac || 
                       Type == MediaFileType.Audio_Wav || 
                       Type == MediaFileType.Audio_Ogg ||
                       Type == MediaFileType.Audio_Aiff ||
                       Type == MediaFileType.Audio_Wma; 
            }
        }

        /// <summary>
        /// True for five image formats; every other type, audio included, gives false.
        /// </summary>
        public Boolean IsImage
        {
            get { 
                return Type == MediaFileType.Image_Jpeg || 
                       Type == MediaFileType.Image_Png || 
                       Type == MediaFileType.Image_Tiff || 
                       Type == MediaFileType.Image_Bmp || 
                       Type == MediaFileType.Image_Gif; 
            }
        }

        /// <summary>
        /// Tags is a new MultiDictionary built from the passed-in tags, while the signature array
        /// is kept as the same reference the caller passed.
        /// </summary>
        public MediaFile(Sooid filekey, String displaypath, String clumpingpath, String targetpath, 
            Int64 ctime, Int64 mtime, Byte[] signature, Int64 size, MediaFileType type, MultiDictionary<String, String> tags)
        {
            Key = filekey;
            Size = size;
            UserVisiblePath = displaypath;
            ClumpingPath = clumpingpath;
            TargetPath = targetpath;
            CreationTime = ctime;
            ModificationTime = mtime;
            Signature = signature;
            Type = type;
            Tags = new MultiDictionary<String, String>(tags);
        }

        /* copy constructor with a new key */
        public MediaFile(Sooid filekey, MediaFile tocopy) : this(filekey, tocopy.UserVisiblePath, tocopy.ClumpingPath, 
            tocopy.TargetPath, tocopy.CreationTime, tocopy.ModificationTime, tocopy.Signature, tocopy.Size, tocopy.Type, tocopy.Tags)
        {
        }

        /// <summary>
        /// Layout: version byte, key, size, three optional path strings, modification time before
        /// creation time, signature, type as Int32, then the tag pair count and the pairs
        /// themselves.
        /// </summary>
        public Byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream()) {
                BinaryHelper.WriteByte(Version, stream);
                BinaryHelper.WriteSooid(Key, stream);
                BinaryHelper.WriteLong(Size, stream);
                BinaryHelper.WriteOptionalString(UserVisiblePath, stream);
                BinaryHelper.WriteOptionalString(ClumpingPath, stream);
                BinaryHelper.WriteOptionalString(TargetPath, stream);
                BinaryHelper.WriteLong(ModificationTime, stream);
                BinaryHelper.WriteLong(CreationTime, stream);
                BinaryHelper.WriteByteArray(Signature, stream);
                BinaryHelper.WriteInteger((Int32)Type, stream);

                // The count is ValueCount, not the number of keys, because each value is written
                // as its own key/value pair. For example, key "artist" with two values gives a
                // count of 2 and two pairs that both repeat "artist"; the reader's loop depends on
                // this.
                BinaryHelper.WriteInteger(Tags.ValueCount, stream);
                foreach (var group in Tags) {
                    foreach (var value in group) {
                        BinaryHelper.WriteString(group.Key, stream);  // keys and values must be UTF-8 encodable
                        BinaryHelper.WriteString(value, stream);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads each field in exactly the order ToByteArray writes it, with i moved forward
        /// through the array by every ref call.
        /// </summary>
        public MediaFile(Byte[] mediafile)
        {
            int i = 0;
            // This local shadows the constant, which is why the comparison uses MediaFile.Version.
            Byte Version = BinaryHelper.ReadByte(mediafile, ref i);
            if (Version != MediaFile.Version) {
                throw new FormatException("unsupported version " + Version + " for mediafile");
            }

            Key = BinaryHelper.ReadSooid(mediafile, ref i);
            Size = BinaryHelper.ReadLong(mediafile, ref i);
            UserVisiblePath = BinaryHelper.ReadOptionalString(mediafile, ref i);
            ClumpingPath = BinaryHelper.ReadOptionalString(mediafile, ref i);
            TargetPath = BinaryHelper.ReadOptionalString(mediafile, ref i);
            ModificationTime = BinaryHelper.ReadLong(mediafile, ref i);
            CreationTime = BinaryHelper.ReadLong(mediafile, ref i);
            Signature = BinaryHelper.ReadByteArray(mediafile, ref i);
            // The cast accepts any Int32, so a value that matches no listed member yields a type
            // for which IsAudio and IsImage are both false.
            Type = (MediaFileType)BinaryHelper.ReadInteger(mediafile, ref i);
            Tags = new MultiDictionary<string, string>();
            int count = BinaryHelper.ReadInteger(mediafile, ref i);
            for (int j = 0; j < count; ++j) {
                String key = BinaryHelper.ReadString(mediafile, ref i);
                String value = BinaryHelper.ReadString(mediafile, ref i);
                // Pairs that repeat a key are added one after another, which rebuilds the
                // multi-value groups that were flattened when writing.
                Tags.Add(key, value);
            }
        }
    }

    /// <summary>
    /// A plain list of MediaFile that only adds constructors.
    /// </summary>
    public class MediaFileGroup : List<MediaFile>
    {
        public MediaFileGroup()
        {
        }

        public MediaFileGroup(IEnumerable<MediaFile> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A plain list of MediaFileModification that only adds constructors.
    /// </summary>
    public class MediaFileModificationGroup : List<MediaFileModification>
    {
        public MediaFileModificationGroup()
        {
        }

        public MediaFileModificationGroup(IEnumerable<MediaFileModification> list) : base(list)
        {
        }
    }

    /// <summary>
    /// FileCount is known at construction, so callers can show a count without loading the group.
    /// </summary>
    public class LazyMediaFileGroup
    {
        public int FileCount { get; private set; }

        public LazyMediaFileGroup(MediaFileGroup group)
        {
            _group = group;
            FileCount = _group.Count;
        }
        /// <summary>
        /// The filecount given here is stored as is and never checked against the group the
        /// delegate later returns.
        /// </summary>
        public LazyMediaFileGroup(Returns<MediaFileGroup> cb_group, int filecount)
        {
            _cb_group = cb_group;
            FileCount = filecount;
        }
        /// <summary>
        /// Takes one of three paths: queue behind a load already running, start the load on a
        /// worker thread, or answer at once when the group is cached.
        /// </summary>
        public void Get(Callback<MediaFileGroup> cb_group)
        {
            lock (_lock) {
                // A non-null _cbs means an async load is running; this callback is answered when
                // that load finishes.
                if (_cbs != null) {
                    _cbs.Add(new Pair<Callback<MediaFileGroup>, CallingThread>(cb_group, CallingThread.Current));
                    return;
                }
                // Creating the queue before starting the worker marks the load as running, so
                // later callers take the queuing path above.
                if (_group == null) {
                    _cbs = new List<Pair<Callback<MediaFileGroup>, CallingThread>>();
                    _cbs.Add(new Pair<Callback<MediaFileGroup>, CallingThread>(cb_group, CallingThread.Current));
                    ThreadUtil.QueueUserWorkItem((object _) => {
                        // A producer that throws still leaves a cached empty group, with
                        // ObjectDisposedException taken silently and other errors logged. Waiting
                        // callers therefore get a non-null group, and the load is not tried again.
                        try { _group = _cb_group(); }
                        catch (ObjectDisposedException) { _group = new MediaFileGroup(); }
                        catch (Exception e) {
                            Debug.WriteWarning("[storage] while getting mediafilegroup: " + e.Message + e.StackTrace);
                            _group = new MediaFileGroup();
                        }

                        List<Pair<Callback<MediaFileGroup>, CallingThread>> cbs;
                        // Taking the queue and clearing it under the lock means any Get arriving
                        // after this finds _cbs null and _group set, and takes the direct path.
                        lock (_lock) {
                            cbs = _cbs;
                            _cbs = null;
                        }
                        foreach (var pair in cbs) {
                            // Each callback is posted to the CallingThread recorded when it asked,
                            // so it runs there and not on the worker.
                            pair.Second.Post(() => {
                                pair.First(_group);
                            });
                        }
                    });
                    return;
                }
            }
            // Runs synchronously on the caller's thread and outside the lock.
            cb_group(_group);
        }
        /// <summary>
        /// Runs the producer on the calling thread while holding the lock, so concurrent
        /// synchronous callers wait and share one result.
        /// </summary>
        public MediaFileGroup Get()
        {
            lock (_lock) {
                if (_group == null) {
                    try { _group = _cb_group(); }
                    catch (ObjectDisposedException) { _group = new MediaFileGroup(); }
                    catch (Exception e) {
                        Debug.WriteWarning("[storage] while getting mediafilegroup: " + e.Message + e.StackTrace);
                        _group = new MediaFileGroup();
                    }
                }

                return _group;
            }
        }

        private Object _lock = new Object();
        private Returns<MediaFileGroup> _cb_group;
        private MediaFileGroup _group;
        /// <summary>
        /// Callbacks waiting for an async load, each with its calling thread; null when no async
        /// load is running.
        /// </summary>
        private List<Pair<Callback<MediaFileGroup>, CallingThread>> _cbs;
    }
}
