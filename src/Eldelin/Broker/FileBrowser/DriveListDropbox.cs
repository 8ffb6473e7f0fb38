/*
 * Exposes the single Dropbox volume as a Drive that subscribed Drives lists see only while the
 * Dropbox state holds an authentication value. The Drive is built once in the constructor. Each
 * Changed event, plus one call at construction, runs ev_dropboxchanged, which compares the stored
 * _auth with the current value. A new non-null value re-initialises the provider and adds the
 * drive to subscribers. Null clears _auth and removes the drive. Subscribe and Unsubscribe check
 * _auth to decide whether to send the drive.
 */
using System;
using System.Collections.Generic;
using Zalsabex.FileSystem;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.FileBrowser;
using Drive = Zalsabex.Broker.FileBrowser.Drive;
using Drives = Zalsabex.Broker.FileBrowser.Drives;
using Zalsabex.JSONExtensions;
using Base;
using DriveType = Zalsabex.Broker.Api.DriveType;

namespace Eldelin.Broker.FileBrowser
{
    public class DriveListDropbox
    {
        private State _state;
        /// <summary>
        /// The last value passed to _fsp.Init. Null means the drive is not being offered.
        /// </summary>
        private string _auth;
        private VolumeDropbox _volume;
        private DropboxFileSystemProvider _fsp;

        private List<Drives> _subs = new List<Drives>();

        public DriveListDropbox(State state)
        {
            _state = state;
            _state.Dropbox.Changed += (Dropbox) =>
            {
                ev_dropboxchanged(Dropbox);
            };

            _fsp = DropboxFileSystemProvider.Instance;
            _volume = new VolumeDropbox(_state.Dropbox, _fsp);
            _volume.Drive = new Drive(state, DriveType.Dropbox, _volume);
            // Picks up an authentication that already exists before any Changed event fires.
            ev_dropboxchanged(_state.Dropbox);
        }

        public Entry EntryFromJSON(JDictionary j)
        {
            return Entry.NewFromJSON(_volume.Drive, j);
        }

        public VolumeDropbox VolumeFromId(string volid)
        {
            if (_volume.VolumeId == volid)
            {
                return _volume;
            }
            return null;
        }

        private void ev_dropboxchanged(Zalsabex.Broker.Api.Dropbox db)
        {
            try
            {
                if (_state.Dropbox.Authentication != null)
                {
                    // The same value arriving again does nothing, so Init and AddDrive run only
                    // when the value differs.
                    if (_auth != _state.Dropbox.Authentication)
                    {
                        _auth = _state.Dropbox.Authentication;
                        _fsp.Init(_state.Dropbox.Authentication);
                        foreach (var sub in _subs) sub.AddDrive(_volume.Drive);
                    }
                }
                else
                {
                    // RemoveDrive goes to every subscriber even if _auth was already null.
                    _auth = null;
                    foreach (var sub in _subs) sub.RemoveDrive(_volume.Drive);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("[broker/filebrowser/drivelistdropbox] exception thrown in ev_dropboxchanged: {0}", ex);
            }
        }

        public void Subscribe(Drives o)
        {
            _subs.Add(o);
            // A subscriber joining while signed out gets nothing now and receives the drive on the
            // next authentication.
            if (_auth != null)
            {
                o.AddDrive(_volume.Drive);
            }
        }

        public void Unsubscribe(Drives o)
        {
            _subs.Remove(o);
            if (_auth != null)
            {
                o.RemoveDrive(_volume.Drive);
            }
        }
    }
}
