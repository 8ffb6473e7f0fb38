/*
 * Tracks the network-share volumes the browser knows about and wraps each one in a Share drive. It
 * saves them as a JSON list under the registry key Core/browse_shares and passes drive additions
 * and removals on to every subscribed Drives list. The constructor hooks
 * VolumeShare.VolumeShareAdded, registers the volumes from GetAllVolumes and then restores the
 * ones saved in the registry. Every addition goes through _Add, which rewrites the registry key
 * from the whole set on each call. A ConfigChanged event from any tracked volume also triggers
 * that rewrite. EntryFromCIFS maps a CIFS path onto the tracked share with the longest matching
 * location, and creates a volume when none matches.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.CIFS;
using Zalsabex.JSONExtensions;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Text.Json;
using DriveType = Zalsabex.Broker.Api.DriveType;

namespace Zalsabex.Broker.FileBrowser
{
    public class DriveListShares
    {
        /// <summary>
        /// Holds a JSON array of every tracked volume's ToJSON output; _SaveRegData rewrites it on
        /// each add, config change and removal.
        /// </summary>
        private Eldelin.EldelinRegistry _reg_shares = new Eldelin.EldelinRegistry("Core", "browse_shares");

        private State _state;

        /// <summary>
        /// Duplicates are rejected by the set; _Add uses the return value of Add so that
        /// ConfigChanged is hooked and subscribers are told only once per volume.
        /// </summary>
        private HashSet<VolumeShare> _volumes = new HashSet<VolumeShare>();

        /// <summary>
        /// A list, so subscribing the same Drives twice makes it receive every notification twice.
        /// </summary>
        private List<Drives> _subs = new List<Drives>();

        public DriveListShares(State state)
        {
            _state = state;

            // Hooked before loading, so shares that VolumeShare announces later also come through
            // _Add.
            VolumeShare.VolumeShareAdded += _OnVolAdded;

            try
            {
                // A bad or missing registry value only skips the restore; volumes found by
                // GetAllVolumes are still registered.
                JList shares_jlist = null;
                try
                {
                    if (_reg_shares.Exists)
                    {
                        // The registry text is read into shares_jlist before the loop below,
                        // because each _Add call overwrites this key from _volumes. A value that
                        // isn't a JSON list fails the cast, is logged here and leaves shares_jlist
                        // null.
                        shares_jlist = (JList)JSON.JsonDecode(_reg_shares.String);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("[broker/filebrowser/drivelistshares] failed to load Core/browse_shares regkey", e);
                }

                foreach (VolumeShare v in VolumeShare.GetAllVolumes())
                    _Add(v);

                if (shares_jlist != null)
                {

                    foreach (JDictionary jdict in shares_jlist)
                    {
                        // A null result would make _Add throw; the outer catch then logs it and
                        // the remaining saved entries are skipped.
                        VolumeShare volume = VolumeShare.GetFromJSON(jdict, "adding volumeshare from previously mounted shares stored in registry");
                        _Add(volume);
                    }
                }

            }
            catch (Exception e)
            {
                Log.WriteError("[broker/filebrowser/drivelistshares] exception thrown in Init: {0}", e);
            }
        }

        /// <summary>
        /// Linear scan by VolumeId; returns null when no tracked volume matches.
        /// </summary>
        public VolumeShare VolumeFromId(string volid)
        {
            foreach (VolumeShare vol in _volumes)
                if (vol.VolumeId == volid)
                    return vol;

            return null;
        }

        public Entry EntryFromCIFS(string path, string username, string password, string workgroup)
        {
            path = CIFSUtil.WindowsizePath(path);

            int len = -1;
            VolumeShare volume = null;
            foreach (VolumeShare v in _volumes)
            {
                string loc = v.Config.NetworkLocation;
                // Matches only at a separator boundary. For path \\srv\data\docs, location
                // \\srv\data matches because the next character is '\', \\srv\da does not, and a
                // location ending in '\' matches anything it prefixes. The longest match wins.
                if (path.StartsWith(loc, StringComparison.Ordinal)
                    && (path.Length == loc.Length || loc.EndsWith('\\') || path[loc.Length] == '\\'))
                {
                    if (v.Config.NetworkLocation.Length > len)
                    {
                        len = v.Config.NetworkLocation.Length;
                        volume = v;
                    }
                }
            }

            if (volume == null)
            {
                // No tracked share covers the path, so a new volume is built for the whole path
                // with the given credentials.
                CIFSMountConfig config = new(path)
                {
                    Username = username,
                    Password = password,
                    Workgroup = workgroup
                };
                Log.WriteDebug("[broker/filebrowser/volumeshare/entryfromcifs] getting volumeshare ({0}) because we need entry from cifs", config.NetworkLocation);
                volume = VolumeShare.GetFromConfig(config);
                len = config.NetworkLocation.Length;
            }

            // For a new volume, _Add also registers it, tells subscribers and saves the registry.
            Drive d = _Add(volume);

            // Leaves the path relative to the share root: path \\srv\data\docs (15 chars) with
            // location \\srv\data (10 chars) gives \docs.
            path = path.Substring(len);

            return Entry.NewFromDirPath(d, path);
        }

        public Entry EntryFromJSON(JDictionary j)
        {
            // Expects the volume object nested under "drive", the shape Entry.ToJSON stores
            // through the drive's ToJSON.
            JDictionary jvol = j.GetObject("drive").ToJDictionary().GetObject("volume").ToJDictionary();

            VolumeShare volume = VolumeShare.GetFromJSON(jvol, "getting entry from json");

            return Entry.NewFromJSON(_Add(volume), j);
        }

        /// <summary>
        /// Repeat calls are harmless: the drive is created once and the set, hook and subscriber
        /// steps run only on first insert. The registry is still rewritten on every call.
        /// </summary>
        private Drive _Add(VolumeShare volume)
        {
            ArgumentNullException.ThrowIfNull(volume);

            // Every volume share is wrapped as a Share drive, which sends it through the
            // connect-on-demand branch of Entry.GetFSDir.
            if (volume.Drive == null)
                volume.Drive = new Drive(_state, DriveType.Share, volume);

            if (_volumes.Add(volume))
            {
                volume.ConfigChanged += _SaveRegData;
                foreach (var t in _subs)
                    t.AddDrive(volume.Drive);
            }

            _SaveRegData();

            return volume.Drive;
        }

        private void _SaveRegData()
        {
            // Serializes every tracked volume, including those from GetAllVolumes, not only those
            // restored from the registry.
            var jl = JSON.JsonEncode(new JList(_volumes.Select(v => v.ToJSON())), false, false);
            _reg_shares.String = jl;
        }

        private void _OnVolAdded(VolumeShare volume)
        {
            // May fire for a volume already in the set; _Add then only refreshes the registry.
            _Add(volume);
        }

        public void Subscribe(Drives o)
        {
            _subs.Add(o);
            // A new subscriber receives every current drive at once; later changes reach it
            // through _Add and RemoveShareDrive.
            foreach (VolumeShare v in _volumes)
                o.AddDrive(v.Drive);
        }

        public void Unsubscribe(Drives o)
        {
            _subs.Remove(o);

            // Also removes the current drives from o, undoing what Subscribe added.
            foreach (VolumeShare v in _volumes)
                o.RemoveDrive(v.Drive);
        }

        public async Task<Result<Api.Drive>> AddShareDrive(CIFSConfig config)
        {
            try
            {
                CIFSMountConfig cifsmountconfig = new(config.NetworkPath)
                {
                    Username = config.Username,
                    Password = config.Password,
                    Workgroup = config.Workgroup
                };
                Base.Result<VolumeShare> r = await VolumeShare.AddShare(cifsmountconfig);

                // A failure from VolumeShare.AddShare is passed through unchanged; an exception is
                // logged and reported as InvalidArgument with the exception text.
                if (r.IsFailure)
                    return new Base.Result<Api.Drive>(r);

                return new Base.Result<Api.Drive>((Api.Drive)_Add(r.Value));
            }
            catch (Exception e)
            {
                Log.WriteError("[broker/filsystem/drivelistshares/addsharedrive] error adding share: {0}", e);
                return new Result<Api.Drive>(Base.Status.InvalidArgument, e.ToString());
            }
        }

        public void RemoveShareDrive(Drive d)
        {
            // Drives not backed by a VolumeShare are ignored.
            if (!(d.Volume is VolumeShare share))
                return;

            // Short-circuits: the set is only touched when RemoveShare returns true. If the share
            // is not tracked, nothing else happens.
            if (VolumeShare.RemoveShare(share) && _volumes.Remove(share))
            {
                // Unhooked before saving, so later config changes of the removed volume don't
                // rewrite the key.
                share.ConfigChanged -= _SaveRegData;
                _SaveRegData();

                foreach (var s in _subs)
                    s.RemoveDrive(share.Drive);
            }
        }
    }
}
