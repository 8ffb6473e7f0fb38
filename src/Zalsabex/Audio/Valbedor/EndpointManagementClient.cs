using System;
using System.Net;
using System.Net.Sockets;

namespace Zalsabex.Audio.Valbedor
{
    public class EndpointManagementClient : CommonProtocol, IEndpointManagement
    {
        private bool _isready;
        /// <summary>
        /// Collects everything the endpoint reports. Ready passes this same instance, so later
        /// lines keep changing the object the handler received.
        /// </summary>
        private EndpointState _state = new();

        public EndpointManagementClient(Socket sock, bool ownssocket)
            : base(sock, ownssocket)
        {
        }

        public void Mute(MuteMode mode)
        {
            // Mute sends m1, Unmute sends m0 and ToggleMute sends m!.
            SendRequest("m" + _MuteModeToString(mode));
        }

        private string _MuteModeToString(MuteMode mode)
        {
            switch (mode)
            {
                case MuteMode.Mute:
                    return "1";
                case MuteMode.Unmute:
                    return "0";
                case MuteMode.ToggleMute:
                    return "!";
                default:
                    // Any other MuteMode value throws before anything is sent.
                    throw new ArgumentException();
            }
        }

        public void EnableTransportControls(bool enable)
        {
            SendRequest("T" + (enable ? "1" : "0"));
        }


        public event EndpointTransportControlDelegate TransportControl;

        public void Standby()
        {
            SendRequest("Tstandby");
        }

        public void BrokerSelfIdentification(IPAddress ip, Sooid zoneid, Guid zoneguid)
        {
            // Sends the encoded zone id and the zone guid's default string form, separated by a
            // comma.
            SendRequest("B" + Sooid.Encode(zoneid) + "," + zoneguid.ToString());
        }

        public void SetVolume(int vol)
        {
            SendRequest("v" + vol);
        }

        public void SetVolumeRelative(int increment)
        {
            SendRequest("i" + ProtocolUtils.MakeRelativeString(increment));
        }
        public void SetName(string name)
        {
            // A name containing a newline is rejected with ArgumentException before anything is
            // sent.
            if (name.Contains('\n'))
            {
                throw new ArgumentException();// Newline not allowed
            }

            SendRequest("N" + name);
        }

        public void StoreKeyValue(string key, string val)
        {
            if (key.Contains('\n'))
            {
                throw new ArgumentException();// Newline not allowed
            }

            // The k request joins key and value with a comma, so a comma in the key is refused;
            // the value may contain commas.
            if (key.Contains(','))
            {
                throw new ArgumentException();// Comma not allowed
            }

            if (val.Contains('\n'))
            {
                throw new ArgumentException();// Newline not allowed
            }

            SendRequest("k" + key + "," + val);
        }

        public void DeleteKey(string key)
        {
            if (key.Contains('\n'))
            {
                throw new ArgumentException();// Newline not allowed
            }

            if (key.Contains(','))
            {
                throw new ArgumentException();// Comma not allowed
            }

            SendRequest("K" + key);
        }

        protected override void OnUnsolicitedData(string line)
        {
            // r ends initialisation and raises Ready with the state gathered so far; a second r
            // throws InvalidOperationException.
            if (ProtocolUtils.Parse("r", line))
            {
                if (_isready)
                {
                    throw new InvalidOperationException();// Duplicate packet
                }

                _isready = true;
                if (Ready != null)
                {
                    Ready(_state);
                }
                return;
            }

            String dat;
            if (ProtocolUtils.Parse("a", out dat, line))
            {
                // The state is updated before the ready check, so an a line after r both changes
                // AudioPort and throws.
                _state.AudioPort = int.Parse(dat);
                if (_isready)
                {
                    throw new InvalidOperationException();// Duplicate packet
                }
                return;
            }

            if (ProtocolUtils.Parse("b", out dat, line))
            {
                _state.Serial = dat;
                if (_isready)
                {
                    throw new InvalidOperationException();// Duplicate packet
                }
                return;
            }

            if (ProtocolUtils.Parse("I", out dat, line))
            {
                _state.UniqueId = dat;
                if (_isready)
                {
                    throw new InvalidOperationException();// Duplicate packet
                }
                return;
            }

            if (ProtocolUtils.Parse("F", out dat, line))
            {
                // Only bit 0 is read, and it sets SupportsDts; a later F line without that bit
                // leaves SupportsDts true.
                int flags = int.Parse(dat);
                if ((flags & 1) != 0)
                {
                    _state.SupportsDts = true;
                }

                return;
            }
            if (ProtocolUtils.Parse("D", out dat, line))
            {
                // A DescriptiveName change raises no event.
                _state.DescriptiveName = dat;
                return;
            }

            if (ProtocolUtils.Parse("N", out dat, line))
            {
                _state.Name = dat;
                if (_isready && NameChanged != null)
                {
                    NameChanged(_state.Name);
                }
                return;
            }

            String key, val;
            if (ProtocolUtils.Parse("k", out key, out val, line))
            {
                _state.KeyValuePairs[key] = val;
                if (_isready && KeyValueStored != null)
                {
                    KeyValueStored(key, val);
                }
                return;
            }

            if (ProtocolUtils.Parse("K", out key, line))
            {
                // A K line before r throws, so deletions can only follow the initial state.
                if (!_isready)
                {
                    throw new InvalidOperationException();// Delete must come after initialization
                }

                _state.KeyValuePairs.Remove(key);
                if (_isready && KeyDeleted != null)
                {
                    KeyDeleted(key);
                }
                return;
            }

            if (ProtocolUtils.Parse("m", out dat, line))
            {
                _state.IsMuted = ProtocolUtils.ParseBoolean(dat);
                if (_isready && IsMutedChanged != null)
                {
                    IsMutedChanged(_state.IsMuted);
                }
                return;
            }

            if (ProtocolUtils.Parse("v", out dat, line))
            {
                _state.Volume = int.Parse(dat);
                if (_isready && VolumeChanged != null)
                {
                    VolumeChanged(_state.Volume);
                }

                return;
            }

            if (ProtocolUtils.Parse("T", out dat, line))
            {
                // Transport control lines are forwarded even before r, unlike the other change
                // events.
                if (TransportControl != null)
                {
                    TransportControl(dat);
                }

                return;
            }

            String s, e, v, t;
            // Fields arrive as volume, start, end, type. The type word is checked first, so an
            // unknown type throws FormatException before any state changes. A non-numeric value
            // likewise throws from int.Parse before the state is touched.
            if (ProtocolUtils.Parse("V", out v, out s, out e, out t, line))
            {
                VolumeType vt;
                switch (t)
                {
                    case "valbedor":
                        vt = VolumeType.Valbedor;
                        break;
                    case "digitaldb":
                        vt = VolumeType.DigitalDb;
                        break;
                    case "other":
                        vt = VolumeType.Other;
                        break;
                    case "fixed":
                        vt = VolumeType.Fixed;
                        break;
                    default:
                        throw new FormatException("invalid volume type: " + t);
                }
                int start = int.Parse(s);
                int end = int.Parse(e);
                int vol = int.Parse(v);

                _state.VolumeStart = start;
                _state.VolumeEnd = end;
                _state.VolumeType = vt;
                _state.Volume = vol;

                if (_isready && VolumeTypeChanged != null)
                {
                    VolumeTypeChanged(_state.VolumeType, _state.VolumeStart, _state.VolumeEnd, _state.Volume);
                }

                return;
            }
            // Unrecognised lines are handed to the base handler.
            base.OnUnsolicitedData(line);
            return;
        }

        public event EndpointReadyDelegate Ready;
        public event EndpointKeyDeletedDelegate KeyDeleted;
        public event EndpointKeyValueStoredDelegate KeyValueStored;
        public event EndpointNameChangedDelegate NameChanged;
        public event EndpointVolumeChangedDelegate VolumeChanged;
        public event EndpointIsMutedChangedDelegate IsMutedChanged;
        public event EndpointVolumeTypeChangedDelegate VolumeTypeChanged;
    }
}
