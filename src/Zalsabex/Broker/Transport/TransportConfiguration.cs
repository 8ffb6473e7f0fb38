/*
 * Persists broker transport settings in the Eldelin registry's Core section, and keeps an
 * in-memory set of endpoint groups, each a zone id with the endpoint ids linked into it. The
 * constructor loads the stored groups and then checks that no zone or endpoint appears twice.
 * LinkEndpoints and UnlinkEndpoints change that set and write each change back through
 * SaveEndpointGroup and DeleteEndpointGroup, yielding zone id pairs for the groups they touch.
 * Group lookups fall back to ids derived from the endpoint's or zone's GuidData when nothing is
 * grouped. The remaining methods are load/save pairs that build a registry key from a fixed prefix
 * plus an encoded id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Zalsabex.Broker.Api;
using Base;
using Utils = Base.Utils;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Group queries read _endpoint_groups, not the registry, so group keys written elsewhere after
    /// construction are not seen by this instance.
    /// </summary>
    public class TransportConfiguration
    {
        /// <summary>
        /// Scans every Core property name for the endpoint_group_v2_ prefix followed by a decodable
        /// zone id; the value is a comma-separated list of encoded endpoint ids.
        /// </summary>
        public TransportConfiguration(State state, Module module)
        {
            _endpoint_groups = new HashSet<EndpointGroupConfiguration>();

            Sooid zoneid_key;
            foreach (string k in EldelinRegistry.GetProperties("Core"))
            {
                // A key with the prefix but an undecodable suffix is skipped without error.
                if (k.StartsWith("endpoint_group_v2_", StringComparison.Ordinal) && Sooid.TryDecode(k.Substring("endpoint_group_v2_".Length), out zoneid_key))
                {
                    List<Sooid> endpointids = new List<Sooid>();
                    Sooid endpointid_node;
                    foreach (string node in new EldelinRegistry("Core", k).String.Split(new Char[] {','}))
                    {
                        // One undecodable node discards the whole group rather than loading part
                        // of it; setting the list to null marks that for the check after the loop.
                        if (!Sooid.TryDecode(node, out endpointid_node))
                        {
                            endpointids = null;
                            break;
                        }
                        endpointids.Add(endpointid_node);
                    }
                    if (endpointids != null)
                    {
                        _endpoint_groups.Add(new EndpointGroupConfiguration(zoneid_key, endpointids));
                    }
                }
            }
            // Throws if the loaded groups share a zone or an endpoint, so conflicting stored
            // groups fail construction instead of being loaded.
            _ValidateEndpointGroups();
        }

        /// <summary>
        /// Current groups, kept in step with the registry by SaveEndpointGroup and
        /// DeleteEndpointGroup; _ValidateEndpointGroups requires unique zone ids and unique
        /// endpoint ids across it.
        /// </summary>
        private HashSet<EndpointGroupConfiguration> _endpoint_groups;

        private void SaveEndpointGroup(EndpointGroupConfiguration group)
        {
            // Writes the same comma-joined encoding the constructor parses, under the zone's key,
            // overwriting any earlier list for that zone.
            new EldelinRegistry("Core", "endpoint_group_v2_" + group.ZoneId.Encode()).String = string.Join(",", group.EndpointIds.Select(x => x.Encode()));
            // Remove before Add, so an entry the set already counts as equal is replaced by this
            // instance; Add alone would leave the old entry in place.
            _endpoint_groups.Remove(group);
            _endpoint_groups.Add(group);
        }
        
        private void DeleteEndpointGroup(EndpointGroupConfiguration group)
        {
            // The registry key and the in-memory entry are removed together so the two stay in
            // step.
            new EldelinRegistry("Core", "endpoint_group_v2_" + group.ZoneId.Encode()).Delete();
            _endpoint_groups.Remove(group);
        }
                
        /// <summary>
        /// An iterator: nothing is unlinked or saved until the caller enumerates, and the new group
        /// is saved only when enumeration reaches the end. Example: with Z1 holding A and B,
        /// linking B and C to Z2 finds B in Z1; unlinking B and C leaves Z1 with only A, so Z1 is
        /// deleted and one pair is yielded for each of A and B, then Z2 is saved holding B and C.
        /// </summary>
        public IEnumerable<Tuple<Sooid, Sooid>> LinkEndpoints(Sooid zoneid, IEnumerable<Sooid> enum_endpointids)
        {
            // Materialised once because the ids are walked several times and then stored in the
            // new group.
            var endpointids = enum_endpointids.ToList();

            //if any of these endpoints is already in a group, we have to unlink first
            HashSet<Sooid> needsToBeUnlinked = new HashSet<Sooid>();

            // An endpoint already in this same zone's group does not trigger unlinking; that group
            // is simply overwritten by the save below.
            foreach (var endpointid in endpointids)
                foreach (var group in _endpoint_groups)
                    if (group.ZoneId != zoneid)
                        if (group.EndpointIds.Contains(endpointid))
                            needsToBeUnlinked.Add(endpointid);

            // When any endpoint needs unlinking, the whole requested list is passed to
            // UnlinkEndpoints, not only the ids in needsToBeUnlinked.
            if (needsToBeUnlinked.Count > 0)
                foreach (var result in UnlinkEndpoints(endpointids))
                    yield return result;

            // Saving replaces any existing group for this zone in both the registry and the set.
            EndpointGroupConfiguration group_to_be = new EndpointGroupConfiguration(zoneid, endpointids);
            
            SaveEndpointGroup(group_to_be);
        }
        
        /// <summary>
        /// Removes the given endpoints from each group containing them, as the result is
        /// enumerated. A group left with fewer than two endpoints is deleted and yields one pair
        /// per original member; otherwise it is shrunk and yields a single (zone, zone) pair.
        /// Example: Z holds A, B, C; unlinking A leaves B and C, yields (Z, Z) and saves; unlinking
        /// A and B leaves only C, so three pairs are yielded, for A, B and C, and Z is deleted.
        /// </summary>
        public IEnumerable<Tuple<Sooid, Sooid>> UnlinkEndpoints(IEnumerable<Sooid> enum_endpointids)
        {
            var endpointids = enum_endpointids.ToSet();
            
            foreach (var endpointid in endpointids)
            {
                // ToList snapshots the set because the body deletes and re-adds groups; the
                // snapshot is retaken for each endpoint, so a group deleted for an earlier id is
                // not visited again.
                foreach (var group in _endpoint_groups.ToList())
                {
                    if (group.EndpointIds.Contains(endpointid))
                    {
                        // Except drops every requested endpoint at once, not just the current one,
                        // so one visit handles all requested members of this group.
                        var new_endpointids = group.EndpointIds.Except(endpointids).ToList();
                        if (new_endpointids.Count != group.EndpointIds.Count)
                        {
                            //ungroup
                            if (new_endpointids.Count < 2)
                            {
                                // Every former member, kept ones included, is reported with a
                                // Sooid built from 22 and its GuidData, the same id GetZoneId
                                // returns for an ungrouped endpoint.
                                foreach (var e in group.EndpointIds)
                                    yield return Tuple.Create(group.ZoneId, new Sooid(22, e.GuidData));
                                DeleteEndpointGroup(group);
                            }
                            else
                            {
                                //unlink
                                yield return Tuple.Create(group.ZoneId, group.ZoneId);
                                // Replace is given the surviving ids before the save writes them
                                // to the registry and re-adds the group to the set.
                                group.EndpointIds.Replace(new_endpointids);
                                SaveEndpointGroup(group);
                            }
                        }
                    }
                }
            }

            // Runs only if the caller enumerates to the end; it throws if the result breaks the
            // unique-zone, unique-endpoint rule.
            _ValidateEndpointGroups();
        }

        /// <summary>
        /// Returns the group containing the endpoint, or a new group built from the endpoint id
        /// alone when none does; that new group is not added to _endpoint_groups.
        /// </summary>
        private EndpointGroupConfiguration GetEndpointGroupByEndpointId(Sooid endpointid)
        {
            foreach (var group in _endpoint_groups)
                if (group.EndpointIds.Contains(endpointid))
                    return group;
            return new EndpointGroupConfiguration(endpointid);
        }

        /// <summary>
        /// Yields each distinct group in first-seen order; returned.Add fails for a group already
        /// yielded, by the set's equality, so endpoints sharing a group produce it once. Example: A
        /// and B in Z, C ungrouped: input A, B, C yields Z, then C's one-endpoint group.
        /// </summary>
        public IEnumerable<EndpointGroupConfiguration> GetEndpointGroups(IEnumerable<Sooid> all_endpointids)
        {
            var returned = new HashSet<EndpointGroupConfiguration>();
            foreach (var endpointid in all_endpointids)
            {
                var group = GetEndpointGroupByEndpointId(endpointid);
                if (returned.Add(group))
                    yield return group;
            }
        }

        /// <summary>
        /// An ungrouped endpoint gets a zone id built from 22 and its own GuidData, so every
        /// endpoint has some zone id.
        /// </summary>
        public Sooid GetZoneId(Sooid endpointid)
        {
            foreach (var group in _endpoint_groups)
                if (group.EndpointIds.Contains(endpointid))
                    return group.ZoneId;
            return new Sooid(22, endpointid.GuidData);
        }

        /// <summary>
        /// A zone with no group gets a one-element list holding a Sooid built from 23 and the
        /// zone's GuidData.
        /// </summary>
        public IList<Sooid> GetEndpointIds(Sooid zoneid)
        {
            foreach (var group in _endpoint_groups)
                if (group.ZoneId == zoneid)
                    return group.EndpointIds;
            return new List<Sooid> { new Sooid(23, zoneid.GuidData) };
        }
        
        /// <summary>
        /// Fails when two groups share a zone id or an endpoint id appears twice, whether in two
        /// groups or within one. Example: Z1 with A and B, then Z2 with B and C, throws on B while
        /// Z2 is checked.
        /// </summary>
        private void _ValidateEndpointGroups()
        {
            var zoneids = new HashSet<Sooid>();
            var endpointids = new HashSet<Sooid>();
            foreach (var group in _endpoint_groups)
            {
                if (!zoneids.Add(group.ZoneId))
                    throw new Exception(string.Format("duplicate endpoint group for zone {0}", group.ZoneId));
                foreach (var id in group.EndpointIds)
                    if (!endpointids.Add(id))
                        throw new Exception(string.Format("endpoint {0} is in multiple groups", id));
            }
        }
        
        /// <summary>
        /// The out value is read whether or not the key exists; only the return value says it came
        /// from a stored entry.
        /// </summary>
        public bool TryLoadEndpointIsMuted(Sooid endpointid, out bool ismuted)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_mute_v2_" + endpointid.Encode());
            ismuted = reg.Bool;
            return reg.Exists;
        }

        /// <summary>
        /// Same pattern as the mute load: volume is always assigned, and the return value tells
        /// whether it was stored.
        /// </summary>
        public bool TryLoadEndpointVolume(Sooid endpointid, out int volume)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_volume_v2_" + endpointid.Encode());
            volume = reg.Int;
            return reg.Exists;
        }

        /// <summary>
        /// Overwrites the stored value unconditionally; neither volume nor mute has a delete path
        /// here.
        /// </summary>
        public void SaveEndpointVolume(Sooid endpointid, int volume)
        {
            new EldelinRegistry("Core", "endpoint_volume_v2_" + endpointid.Encode()).Int = volume;
        }

        public void SaveEndpointIsMuted(Sooid endpointid, bool ismuted)
        {
            new EldelinRegistry("Core", "endpoint_mute_v2_" + endpointid.Encode()).Bool = ismuted;
        }

        public void SaveEndpointData(Sooid endpointid, EndpointType type, string descriptivename)
        {
            // Stored as the type text, a comma, then the name; the loader splits at the first
            // comma only, so the name may itself contain commas.
            new EldelinRegistry("Core", "endpoint_data_v2_" + endpointid.Encode()).String = type.ToString() + ',' + descriptivename;
        }

        /// <summary>
        /// Split separators shared by TryLoadEndpointData.
        /// </summary>
        private static readonly char[] _comma_separators = new [] {','};
        
        public bool TryLoadEndpointData(Sooid endpointid, out EndpointType type, out string descriptivename)
        {
            type = default(EndpointType);
            descriptivename = null;
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_data_v2_" + endpointid.Encode());
            if (!reg.Exists)
                return false;

            // A limit of 2 splits at the first comma only: a stored value of the type text
            // followed by ",Kitchen, left" gives the type token and "Kitchen, left".
            var tokens = reg.String.Split(_comma_separators, 2);
            // A value with no comma gives one token and reads as not found, with type at its
            // default and the name null.
            if (tokens.Length != 2)
                return false;

            type = Utils.Parse<EndpointType>(tokens[0]);
            descriptivename = tokens[1];            

            return true;
        }
        
        /// <summary>
        /// Null, empty or whitespace-only names delete the key, so TryLoadZoneName reports false
        /// instead of returning a blank name.
        /// </summary>
        public void SaveZoneName(Sooid zoneid, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_name_v2_" + zoneid.Encode());
            if (name == null)
            {
                reg.Delete();
                return;
            }
            reg.String = name;
        }    

        /// <summary>
        /// Same blank-means-delete rule as SaveZoneName, under the zone_icon_v2_ key.
        /// </summary>
        public void SaveZoneIconKey(Sooid zoneid, string iconkey)
        {
            if (string.IsNullOrWhiteSpace(iconkey))
                iconkey = null;
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_icon_v2_" + zoneid.Encode());
            if (iconkey == null)
            {
                reg.Delete();
                return;
            }
            reg.String = iconkey;
        }    
        
        /// <summary>
        /// Same blank-means-delete rule, under the endpoint_cachedname_v2_ key.
        /// </summary>
        public void SaveCachedEndpointName(Sooid endpointid, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_cachedname_v2_" + endpointid.Encode());
            if (name == null)
            {
                reg.Delete();
                return;
            }
            reg.String = name;
        }    
        
        /// <summary>
        /// A stored value that is null or whitespace counts as not found, matching the save, which
        /// never writes such a value.
        /// </summary>
        public bool TryLoadCachedEndpointName(Sooid endpointid, out string name)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_cachedname_v2_" + endpointid.Encode());
            name = reg.String;
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            return name != null;
        }

        /// <summary>
        /// Same blank-means-delete rule, under a key separate from the cached name.
        /// </summary>
        public void SaveEndpointName(Sooid endpointid, string name) 
        {
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_name_v2_" + endpointid.Encode());
            if (name == null)
            {
                reg.Delete();
                return;
            }
            reg.String = name;
        }
        
        /// <summary>
        /// Blank values read as not found, as in TryLoadCachedEndpointName.
        /// </summary>
        public bool TryLoadEndpointName(Sooid endpointid, out string name)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_name_v2_" + endpointid.Encode());            
            name = reg.String;
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            return name != null;
        }

        /// <summary>
        /// Blank values read as not found, so a whitespace name never reaches callers.
        /// </summary>
        public bool TryLoadZoneName(Sooid zoneid, out string name)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_name_v2_" + zoneid.Encode());            
            name = reg.String;
            if (string.IsNullOrWhiteSpace(name))
                name = null;
            return name != null;
        }

        /// <summary>
        /// Blank values read as not found, matching SaveZoneIconKey.
        /// </summary>
        public bool TryLoadZoneIconKey(Sooid zoneid, out string iconkey)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_icon_v2_" + zoneid.Encode());            
            iconkey = reg.String;
            if (string.IsNullOrWhiteSpace(iconkey))
                iconkey = null;
            return iconkey != null;
        }
        
        /// <summary>
        /// Stores the enum as its text; TryLoadVolumeLeveling turns it back with Utils.Parse.
        /// </summary>
        public void SaveVolumeLeveling(Sooid zoneid, VolumeLeveling volumeleveling)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_v2_" + zoneid.Encode());            
            reg.String = volumeleveling.ToString();
        }
        
        /// <summary>
        /// Only existence is checked before parsing; a missing key gives the enum's default and
        /// false.
        /// </summary>
        public bool TryLoadVolumeLeveling(Sooid zoneid, out VolumeLeveling volumeleveling)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_v2_" + zoneid.Encode());
            if (reg.Exists)
            {
                volumeleveling = Utils.Parse<VolumeLeveling>(reg.String);
                return true;
            }
            volumeleveling = default(VolumeLeveling);
            return false;
        }

        public void SaveVolumeLevelingTargetLevel(Sooid zoneid, double level)
        {
            // Save and load must use exactly the same key text, spelling included, or stored
            // levels won't be found.
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_target_adjusment_v2_" + zoneid.Encode());
            reg.Double = level;
        }
        
        /// <summary>
        /// A missing key gives 0.0 and false.
        /// </summary>
        public bool TryLoadVolumeLevelingTargetLevel(Sooid zoneid, out double level)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_target_adjusment_v2_" + zoneid.Encode());
            if (reg.Exists)
            {
                level = reg.Double;
                return true;
            }
            level = 0.0;
            return false;
        } 

        public void SaveVolumeLevelingDefaultAdjustment(Sooid zoneid, double adj)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_default_adjusment_v2_" + zoneid.Encode());
            reg.Double = adj;
        }
        
        /// <summary>
        /// A missing key gives 0.0 and false, like the target level.
        /// </summary>
        public bool TryLoadVolumeLevelingDefaultAdjustment(Sooid zoneid, out double adj)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_volumeleveling_default_adjusment_v2_" + zoneid.Encode());
            if (reg.Exists)
            {
                adj = reg.Double;
                return true;
            }
            adj = 0.0;
            return false;
        }

        public void SaveSleepTimerDurationMinutes(Sooid zoneid, double duration_minutes)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_sleep_timer_duration_minutes_v2_" + zoneid.Encode());
            reg.Double = duration_minutes;
        }

        /// <summary>
        /// Unlike the other numeric loads, a missing key sets 30 minutes while still returning
        /// false, so callers can use the value as a default.
        /// </summary>
        public bool TryLoadSleepTimerDurationMinutes(Sooid zoneid, out double duration_minutes)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_sleep_timer_duration_minutes_v2_" + zoneid.Encode());
            if (reg.Exists)
            {
                duration_minutes = reg.Double;
                return true;
            }
            duration_minutes = 30;
            return false;
        }
        
        public void SaveCrossFade(Sooid zoneid, int crossfade)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_crossfade_v2_" + zoneid.Encode());
            reg.Int = crossfade;
        }
        
        /// <summary>
        /// A missing key gives 0 and false.
        /// </summary>
        public bool TryLoadCrossFade(Sooid zoneid, out int crossfade)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_crossfade_v2_" + zoneid.Encode());
            if (reg.Exists)
            {
                crossfade = reg.Int;
                return true;
            }
            crossfade = 0;
            return false;
        }        
        
        /// <summary>
        /// Values are stored encrypted with EncryptedAccountHelper; a present key is decrypted and
        /// reported as found whatever DecryptString returns.
        /// </summary>
        public bool TryLoadAirPlayPassword(Sooid endpointid, out string password)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_password_" + endpointid.Encode());
            if (reg.Exists)
            {
                password = EncryptedAccountHelper.DecryptString(reg.String);
                return true;
            }
            password = null;
            return false;
        }

        /// <summary>
        /// Null, empty or whitespace passwords delete the key rather than storing an encrypted
        /// blank.
        /// </summary>
        public void SaveAirPlayPassword(Sooid endpointid, string password)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_password_" + endpointid.Encode());
            if (string.IsNullOrWhiteSpace(password))
            {
                reg.Delete();
                return;
            }
            reg.String = EncryptedAccountHelper.EncryptString(password);
        }

        /// <summary>
        /// Same encrypted load pattern as the password, under its own key.
        /// </summary>
        public bool TryLoadAirPlayPairingType(Sooid endpointid, out string type)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_pairing_type_" + endpointid.Encode());
            if (reg.Exists)
            {
                type = EncryptedAccountHelper.DecryptString(reg.String);
                return true;
            }
            type = null;
            return false;
        }

        /// <summary>
        /// Blank types delete the key; others are encrypted before storing.
        /// </summary>
        public void SaveAirPlayPairingType(Sooid endpointid, string type)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_pairing_type_" + endpointid.Encode());
            if (string.IsNullOrWhiteSpace(type))
            {
                reg.Delete();
                return;
            }
            reg.String = EncryptedAccountHelper.EncryptString(type);
        }

        /// <summary>
        /// Same encrypted load pattern, under the pairing id key.
        /// </summary>
        public bool TryLoadAirPlayPairingId(Sooid endpointid, out string id)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_pairing_id_" + endpointid.Encode());
            if (reg.Exists)
            {
                id = EncryptedAccountHelper.DecryptString(reg.String);
                return true;
            }
            id = null;
            return false;
        }

        /// <summary>
        /// Blank ids delete the key; others are encrypted before storing.
        /// </summary>
        public void SaveAirPlayPairingId(Sooid endpointid, string id)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_pairing_id_" + endpointid.Encode());
            if (string.IsNullOrWhiteSpace(id))
            {
                reg.Delete();
                return;
            }
            reg.String = EncryptedAccountHelper.EncryptString(id);
        }

        /// <summary>
        /// Unlike the other AirPlay loads, success also needs DecryptString to return non-null, so
        /// a present key whose decryption gives null reports false.
        /// </summary>
        public bool TryLoadAirPlayReceiverKey(Sooid endpointid, out string key)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_receiver_key_" + endpointid.Encode());
            key = reg.Exists ? EncryptedAccountHelper.DecryptString(reg.String) : null;
            return key != null;
        }

        /// <summary>
        /// Blank keys delete the entry; others are encrypted before storing.
        /// </summary>
        public void SaveAirPlayReceiverKey(Sooid endpointid, string key)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_receiver_key_" + endpointid.Encode());
            if (string.IsNullOrWhiteSpace(key))
            {
                reg.Delete();
                return;
            }
            reg.String = EncryptedAccountHelper.EncryptString(key);
        }

        /// <summary>
        /// The decrypted value is two Base64 strings joined by '|'; '|' is not a Base64 character,
        /// so splitting on it separates them unambiguously, and any other token count reads as not
        /// found.
        /// </summary>
        public bool TryLoadAirPlayKey(Sooid endpointid, out byte[] pubkey, out byte[] privkey)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_key_" + endpointid.Encode());
            if (reg.Exists)
            {
                var tokens = EncryptedAccountHelper.DecryptString(reg.String).Split('|');
                if (tokens.Length != 2)
                {
                    pubkey = null;
                    privkey = null;
                    return false;
                }
                
                pubkey = Convert.FromBase64String(tokens[0]);
                privkey = Convert.FromBase64String(tokens[1]);
                return true;
            }
            pubkey = null;
            privkey = null;
            return false;
        }

        /// <summary>
        /// Both arrays have their Length read, so neither may be null; either one empty deletes the
        /// key instead of storing half a pair.
        /// </summary>
        public void SaveAirPlayKey(Sooid endpointid, byte[] pubkey, byte[] privkey)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_key_" + endpointid.Encode());
            if (pubkey.Length == 0 || privkey.Length == 0)
            {
                reg.Delete();
                return;
            }
            // Joined in the order TryLoadAirPlayKey reads: public key first, then private.
            var joined = Convert.ToBase64String(pubkey) + "|" + Convert.ToBase64String(privkey);
            reg.String = EncryptedAccountHelper.EncryptString(joined);
        }

        /// <summary>
        /// A missing key reads as false for this and the other device-type flags below, except
        /// Jalvono.
        /// </summary>
        public bool LoadGalvelinIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "galvelin_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveGalvelinIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "galvelin_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadWelratraIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "welratra_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveWelratraIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "welratra_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadCastIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "cast_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveCastIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "cast_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadTelnorexIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "telnorex_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveTelnorexIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "telnorex_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadAirPlayIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveAirPlayIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "airplay_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadSongcastDirectIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "songcast_direct_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveSongcastDirectIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "songcast_direct_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadRaatServerIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        /// <summary>
        /// Lets callers tell an unset flag from a stored false, which LoadRaatServerIsEnabled
        /// cannot.
        /// </summary>
        public bool RaatServerIsEnabledExists(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());
            return reg.Exists;
        }

        public void SaveRaatServerIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadRaatIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveRaatIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        /// <summary>
        /// Lets callers tell an unset flag from a stored false, which LoadRaatIsEnabled cannot.
        /// </summary>
        public bool RaatIsEnabledExists(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());
            return reg.Exists;
        }

        public bool LoadJalvonoIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "jalvono_isenabled_" + endpointid.Encode());
            // Jalvono is the only device type enabled by default: a missing key reads as true.
            return !reg.Exists || reg.Bool;
        }

        public void SaveJalvonoIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "jalvono_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadSqueezeboxIsEnabled(Sooid endpointid)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "squeezebox_isenabled_" + endpointid.Encode());
            return reg.Bool;
        }

        public void SaveSqueezeboxIsEnabled(Sooid endpointid, bool isenabled)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "squeezebox_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        /// <summary>
        /// Keyed by the Guid in "n" format, 32 hex digits without hyphens, which ListHQPlayers
        /// parses back; adding an id already present replaces its host.
        /// </summary>
        public void AddHQPlayer(Guid id, string host)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "hqplayer_device_" + id.ToString("n"));
            reg.String = host;
        }

        public void RemoveHQPlayer(Guid id)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "hqplayer_device_" + id.ToString("n"));
            reg.Delete();
        }

        /// <summary>
        /// Scans every Core property name on each enumeration; a key whose suffix does not parse as
        /// a Guid is skipped. Registry reads happen only as the caller enumerates.
        /// </summary>
        public IEnumerable<Tuple<Guid, string>> ListHQPlayers()
        {
            foreach (string k in EldelinRegistry.GetProperties("Core"))
            {
                Guid id;
                if (k.StartsWith("hqplayer_device_", StringComparison.Ordinal) && Guid.TryParse(k.Substring("hqplayer_device_".Length), out id))
                {
                    EldelinRegistry reg = new EldelinRegistry("Core", k);
                    yield return Tuple.Create(id, reg.String);
                }
            }
        }

        public void SaveExternalControlsData(JDictionary data)
        {
            // A single global key, so each save replaces the whole dictionary.
            new EldelinRegistry("Core", "external_controls_data").String = JSON.JsonEncode(data, false, false);
        }
        
        /// <summary>
        /// Returns false both for a missing key and for a stored value that doesn't decode to a
        /// JDictionary; in that case the as-cast leaves data null.
        /// </summary>
        public bool TryLoadExternalControlsData(out JDictionary data)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "external_controls_data");
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

        public void SaveCommonConfig(Sooid endpointid, JDictionary data)
        {
            // One JSON entry per endpoint, replaced as a whole on each save.
            new EldelinRegistry("Core", "endpoint_common_config_" + Sooid.Encode(endpointid)).String = JSON.JsonEncode(data, false, false);
        }
        
        public bool TryLoadCommonConfig(Sooid endpointid, out JDictionary data)
        {
            // Same decode rule as TryLoadExternalControlsData: false when the value is missing or
            // not a JDictionary.
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_common_config_" + Sooid.Encode(endpointid));
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

        public void SaveZoneDisplayConfig(string displayid, JDictionary data)
        {
            // The key is built from Utils.StringMD5 of the display id rather than the raw id, and
            // the load must derive it the same way to find the entry.
            new EldelinRegistry("Core", "zone_display_config_" + Utils.StringMD5(displayid)).String = JSON.JsonEncode(data, false, false);
        }

        public bool TryLoadZoneDisplayConfig(string displayid, out JDictionary data)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "zone_display_config_" + Utils.StringMD5(displayid));
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

        /// <summary>
        /// After deletion TryLoadDspConfig reports false for this endpoint.
        /// </summary>
        public void ClearDspConfig(Sooid endpointid)
        {
            new EldelinRegistry("Core", "endpoint_dsp_config_" + Sooid.Encode(endpointid)).Delete();
        }

        public void SaveDspConfig(Sooid endpointid, JDictionary data)
        {
            new EldelinRegistry("Core", "endpoint_dsp_config_" + Sooid.Encode(endpointid)).String = JSON.JsonEncode(data, false, false);
        }
        
        public bool TryLoadDspConfig(Sooid endpointid, out JDictionary data)
        {
            // Returns false for a missing key or a value that doesn't decode to a JDictionary.
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_dsp_config_" + Sooid.Encode(endpointid));
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

        public void SaveDspPresets(JDictionary data)
        {
            // One global key holding all DSP presets, replaced as a whole on each save.
            new EldelinRegistry("Core", "endpoint_dsp_presets").String = JSON.JsonEncode(data, false, false);
        }
        
        public bool TryLoadDspPresets(out JDictionary data)
        {
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_dsp_presets");
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

        public void SaveParametricEqualizerPresets(JDictionary data)
        {
            // One global key holding all parametric equalizer presets, replaced as a whole on each
            // save.
            new EldelinRegistry("Core", "endpoint_parametric_equalizer_presets").String = JSON.JsonEncode(data, false, false);
        }
        
        public bool TryLoadParametricEqualizerPresets(out JDictionary data)
        {
            // Returns false for a missing key or a value that doesn't decode to a JDictionary.
            EldelinRegistry reg = new EldelinRegistry("Core", "endpoint_parametric_equalizer_presets");
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }
            data = null;
            return false;
        }

    }
}
