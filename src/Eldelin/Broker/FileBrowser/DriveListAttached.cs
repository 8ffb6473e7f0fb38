/*
 * Keeps the set of available attached volumes and hands each one's Drive to subscribed Drives
 * lists and to the DriveAdded and DriveRemoved events. The constructor seeds the set from
 * VolumeAttached.GetAllVolumes and hooks the static add and remove events, posting both to the
 * constructing thread so the set changes there. _Add is the single path that creates a volume's
 * Drive and, for an available volume not yet listed, records it and notifies. The path and JSON
 * lookups also go through _Add, so resolving an entry can itself announce a drive.
 */
using Base;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.FileBrowser;
using Drive = Zalsabex.Broker.FileBrowser.Drive;
using Drives = Zalsabex.Broker.FileBrowser.Drives;
using DriveType = Zalsabex.Broker.Api.DriveType;
using Zalsabex;

namespace Eldelin.Broker.FileBrowser
{
    public class DriveListAttached
    {
        public DriveListAttached(State state)
        {
            // Ignore exceptions occurring in construction. Otherwise the Broker never Starts, and you are left
            // debugging an empty void with no answers.
            try
            {
                _state = state;
                // Captured here so the handlers below run their work on the thread that ran this
                // constructor, not on the thread raising the event.
                var cx = CallingThread.Current;
                foreach (var volume in VolumeAttached.GetAllVolumes())
                {
                    _Add(volume);
                }

                VolumeAttached.VolumeAttachedAdded += volume =>
                {
                    cx.Post(() =>
                    {
                        try
                        {
                            _Add(volume);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteError("[broker/filebrowser/drivelistattached] exception thrown in VolumeAttachedAdded handler: {0}", ex);
                        }
                    });
                };

                // Like the add handler, removal is posted to the constructing thread.
                VolumeAttached.VolumeAttachedRemoved += volume =>
                {
                    cx.Post(() =>
                    {
                        // A volume that was never listed, such as one that was unavailable when
                        // added, is skipped, so subscribers only get RemoveDrive for drives they
                        // were given.
                        if (_volumes.Contains(volume))
                        {
                            _volumes.Remove(volume);
                            foreach (var sub in _subs) sub.RemoveDrive(volume.Drive);
                            DriveRemoved?.Invoke(volume.Drive);
                        }
                    });
                };
            }
            catch (Exception ex)
            {
                Log.WriteError("[broker/filebrowser/drivelistattached] exception thrown in Init: {0}", ex);
            }
        }

        /// <summary>
        /// Searches only listed volumes, so a known but unavailable volume gives null.
        /// </summary>
        public VolumeAttached VolumeFromId(string volid)
        {
            foreach (var volume in _volumes)
            {
                if (volume.VolumeId == volid)
                {
                    return volume;
                }
            }
            return null;
        }

        private State _state;
        private HashSet<VolumeAttached> _volumes = new HashSet<VolumeAttached>();
        private List<Drives> _subs = new List<Drives>();

        public event Action<Drive> DriveAdded;
        public event Action<Drive> DriveRemoved;

        /// <summary>
        /// Picks the volume whose MountDir is the longest case-insensitive prefix of path. For
        /// example, with mounts "/" and "/media/usb", the path "/media/usb/photos/a.jpg" matches
        /// "/media/usb" (length 10), and "/photos/a.jpg" is left.
        /// </summary>
        public Entry EntryFromPath(string path)
        {
            int pathLen = -1;
            VolumeAttached bestMatch = null;
            // On a NAS the path is not matched: the first listed volume is taken, and its MountDir
            // length is stripped from the path.
            if (Zalsabex.AppEnvironmentAccess.SystemInfo.IsNas)
            {
                bestMatch = _volumes.FirstOrDefault();
                if (bestMatch != null)
                    pathLen = bestMatch.MountDir.Length;
            }
            else
            {
                foreach (var volume in _volumes)
                {
                    if (volume.MountDir == null)
                    {
                        continue;
                    }

                    if (path.StartsWith(volume.MountDir, StringComparison.OrdinalIgnoreCase) && volume.MountDir.Length > pathLen)
                    {
                        pathLen = volume.MountDir.Length;
                        bestMatch = volume;
                    }
                }
            }

            // Not under a known volume mountdir. Return null.
            if (bestMatch == null)
            {
                return null;
            }
            // pathLen is the chosen mount's length, so this is the part after the mount dir.
            var p2 = path.Substring(pathLen);

            // Remove any leading slash that may linger.
            p2 = "/" + p2.TrimStart('/', '\\');

            // bestMatch is already listed, so _Add only returns its Drive and fires nothing.
            return Entry.NewFromDirPath(_Add(bestMatch), p2);
        }
        public Entry EntryFromJSON(JDictionary j)
        {
            // Expects the drive to sit at j["drive"]["volume"]. A volume restored while not
            // inserted has a null MountDir, so _Add gives it a Drive but does not list or announce
            // it.
            var volume = VolumeAttached.GetFromJSON(j.GetObject("drive").ToJDictionary().GetObject("volume").ToJDictionary());
            return Entry.NewFromJSON(_Add(volume), j);
        }
        /// <summary>
        /// Same as EntryFromJSON, but the volume is looked up by its legacy id from the older
        /// format.
        /// </summary>
        public Entry EntryFrom13JSON(JDictionary j)
        {
            var volume = VolumeAttached.GetFrom13JSON(j.GetObject("drive").ToJDictionary().GetObject("volume").ToJDictionary());
            return Entry.NewFromJSON(_Add(volume), j);
        }
        /// <summary>
        /// The Drive is created once and kept on the volume, so the same Drive object returns
        /// across remove and re-add cycles. The volume enters the set before anyone is notified.
        /// </summary>
        private Drive _Add(VolumeAttached volume)
        {
            if (volume.Drive == null)
            {
                volume.Drive = new Drive(_state, DriveType.Attached, volume);
            }
            if ( volume.IsAvailable && !_volumes.Contains(volume))
            {
                _volumes.Add(volume);
                foreach (var sub in _subs) sub.AddDrive(volume.Drive);
                DriveAdded?.Invoke(volume.Drive);
            }
            return volume.Drive;
        }
        /// <summary>
        /// The subscriber first gets AddDrive for every listed drive, then later changes.
        /// Subscribing the same object twice makes it receive each change twice.
        /// </summary>
        public void Subscribe(Drives o)
        {
            _subs.Add(o);
            foreach (var volume in _volumes)
            {
                o.AddDrive(volume.Drive);
            }
        }
        /// <summary>
        /// List.Remove drops only one occurrence. RemoveDrive is then sent for every drive
        /// currently listed.
        /// </summary>
        public void Unsubscribe(Drives o)
        {
            _subs.Remove(o);
            foreach (var volume in _volumes)
            {
                o.RemoveDrive(volume.Drive);
            }
        }
    }
}
