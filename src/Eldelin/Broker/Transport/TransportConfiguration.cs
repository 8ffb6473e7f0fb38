/*
 * Stores per-endpoint and per-zone settings as string, integer, boolean and double values under
 * keys of the "Core" registry section. Each key is a fixed prefix plus an encoded id. The only
 * state kept in memory is the set of endpoint groups. The constructor loads that set once from
 * keys with the group prefix and checks it, so no zone appears twice and no endpoint sits in two
 * groups. LinkEndpoints and UnlinkEndpoints change the set, write each change straight back to the
 * registry and yield (old zone, new zone) pairs to the caller. Lookups fall back to ids built from
 * the given id's GuidData when no stored group matches, and most other members are load/save pairs
 * over a single key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using CalriRio;
using Zalsabex.Messages;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    public class TransportConfiguration
    {
        /// <summary>
        /// Groups loaded from the registry and kept in step with it, because every change goes
        /// through SaveEndpointGroup or DeleteEndpointGroup. _ValidateEndpointGroups requires
        /// distinct zone ids and allows each endpoint id in at most one group.
        /// </summary>
        private HashSet<EndpointGroupConfiguration> _endpoint_groups = new HashSet<EndpointGroupConfiguration>();

        /// <summary>
        /// Scans every property name in the "Core" section. A key "endpoint_group_v2_&lt;zone&gt;"
        /// holds the member endpoints as a comma-separated list of encoded Sooids, so a value "a,b"
        /// gives a group for that zone with two endpoints.
        /// </summary>
        public TransportConfiguration(State state, Module module)
        {
            foreach (var key in EldelinRegistry.GetProperties("Core"))
            {
                if (key.StartsWith("endpoint_group_v2_", StringComparison.Ordinal))
                {
                    var zoneid = Sooid.Decode(key.Substring("endpoint_group_v2_".Length));
                    var endpointids = new EldelinRegistry("Core", key).String.Split(',').Select(x => Sooid.Decode(x)).ToList();
                    _endpoint_groups.Add(new EndpointGroupConfiguration(zoneid, endpointids));
                }
            }

            // Throws if storage holds two groups for one zone or lists an endpoint in more than
            // one group, so a broken configuration stops construction instead of producing
            // ambiguous lookups.
            _ValidateEndpointGroups();
        }

        /// <summary>
        /// Writes the group's endpoints as a comma-joined list of encoded ids under the zone's key,
        /// replacing any earlier list, then refreshes the in-memory set.
        /// </summary>
        private void SaveEndpointGroup(EndpointGroupConfiguration group)
        {
            new EldelinRegistry("Core", "endpoint_group_v2_" + group.ZoneId.Encode()).String = String.Join(",", group.EndpointIds.Select(x => x.Encode()));

            // Remove comes before Add because HashSet.Add keeps an element that is already present
            // and equal, and ignores the new one. Without the removal the set could keep the older
            // instance.
            _endpoint_groups.Remove(group);
            _endpoint_groups.Add(group);
        }

        /// <summary>
        /// Deletes the zone's registry key and drops the group from memory, after which lookups for
        /// its endpoints take the fallback paths.
        /// </summary>
        private void DeleteEndpointGroup(EndpointGroupConfiguration group)
        {
            new EldelinRegistry("Core", "endpoint_group_v2_" + group.ZoneId.Encode()).Delete();

            _endpoint_groups.Remove(group);
        }

        /// <summary>
        /// Makes the given endpoints one group under zoneid. This is an iterator, so nothing runs
        /// until the result is enumerated, and the group is saved only when enumeration reaches the
        /// end. Callers must therefore consume every pair.
        /// </summary>
        public IEnumerable<Tuple<Sooid, Sooid>> LinkEndpoints(Sooid zoneid, IEnumerable<Sooid> enum_endpointids)
        {
            // Materialised once because the list is read in the loop, passed to UnlinkEndpoints
            // and stored in the new group.
            var endpointids = enum_endpointids.ToList();

            var existing_endpoint_ids = new HashSet<Sooid>();
            // Collects the requested endpoints that some other zone already holds. Membership in
            // the target zone itself does not count.
            foreach (var endpointid in endpointids)
            {
                foreach (var group in _endpoint_groups)
                {
                    if (group.ZoneId != zoneid && group.EndpointIds.Contains(endpointid))
                    {
                        existing_endpoint_ids.Add(endpointid);
                    }
                }
            }

            // If any endpoint is held elsewhere, all requested endpoints are unlinked first and
            // the resulting zone changes are passed on to the caller. This keeps the
            // one-endpoint-one-group rule before the new group is saved.
            if (existing_endpoint_ids.Count > 0)
            {
                foreach (var tuple in UnlinkEndpoints(endpointids))
                {
                    yield return tuple;
                }
            }

            // The registry list for zoneid is overwritten with exactly these endpoints, so earlier
            // members that are not in endpointids drop out of that zone's stored list.
            var config = new EndpointGroupConfiguration(zoneid, endpointids);
            SaveEndpointGroup(config);
        }

        /// <summary>
        /// Removes the given endpoints from every group that holds them and yields (old zone, new
        /// zone) pairs for each affected zone. Like LinkEndpoints it is lazy: the changes and the
        /// final validation happen only as the result is enumerated.
        /// </summary>
        public IEnumerable<Tuple<Sooid, Sooid>> UnlinkEndpoints(IEnumerable<Sooid> enum_endpointids)
        {
            // Collected once via ToSet, so the outer loop and the Except below use the same
            // collection.
            var endpointids = enum_endpointids.ToSet();

            foreach (var endpointid in endpointids)
            {
                // Iterates a snapshot because Save/DeleteEndpointGroup modify _endpoint_groups,
                // and changing a HashSet while it is being enumerated makes the enumerator throw.
                foreach (var group in _endpoint_groups.ToList())
                {
                    if (group.EndpointIds.Contains(endpointid))
                    {
                        // Strips every requested endpoint from this group at once, not just the
                        // current one. Later outer iterations then no longer find this group
                        // through the endpoints already removed.
                        var new_endpoint_ids = group.EndpointIds.Except(endpointids).ToList();
                        // When Except removes nothing, the group is left as it is and nothing is
                        // yielded or saved for it.
                        if (new_endpoint_ids.Count == group.EndpointIds.Count) continue;

                        // A group must keep at least two endpoints. Example: for group Z holding
                        // {A, B, C}, unlinking {A} leaves {B, C} and takes the else branch, while
                        // unlinking {A, B} leaves {C} and dissolves Z.
                        if (new_endpoint_ids.Count < 2)
                        {
                            // Every former member, including the ones being unlinked, gets a pair
                            // from Z to a zone id built from 22 and that endpoint's GuidData. This
                            // is the same id GetZoneId returns for an ungrouped endpoint.
                            foreach (var oldendpointid in group.EndpointIds)
                            {
                                var newzoneid = new Sooid(22, oldendpointid.GuidData);
                                yield return Tuple.Create(group.ZoneId, newzoneid);
                            }

                            // The delete runs after the pairs are yielded, so if the caller stops
                            // enumerating early the group stays stored.
                            DeleteEndpointGroup(group);
                        }
                        else
                        {
                            // The zone keeps its id, so a single (Z, Z) pair is yielded before the
                            // shortened list is saved.
                            yield return Tuple.Create(group.ZoneId, group.ZoneId);

                            // Changes the group's list in place, then stores it again under the
                            // same zone key.
                            group.EndpointIds.Replace(new_endpoint_ids);
                            SaveEndpointGroup(group);
                        }
                    }
                }
            }

            // Runs only once enumeration completes, and throws if the edits left a duplicate zone
            // or an endpoint in two groups.
            _ValidateEndpointGroups();
        }

        /// <summary>
        /// Returns the stored group that contains the endpoint. Otherwise it returns a new
        /// one-endpoint configuration built from the id, which is not added to _endpoint_groups.
        /// </summary>
        EndpointGroupConfiguration GetEndpointGroupByEndpointId(Sooid endpointid)
        {
            foreach (var group in _endpoint_groups)
            {
                if (group.EndpointIds.Contains(endpointid))
                    return group;
            }

            return new EndpointGroupConfiguration(endpointid);
        }

        /// <summary>
        /// Maps endpoints to their groups and yields each group once, in first-seen order.
        /// Uniqueness follows EndpointGroupConfiguration's equality, so two grouped endpoints of
        /// one zone give one result.
        /// </summary>
        public IEnumerable<EndpointGroupConfiguration> GetEndpointGroups(IEnumerable<Sooid> all_endpointids)
        {
            var returned = new HashSet<EndpointGroupConfiguration>();

            foreach (var endpointid in all_endpointids)
            {
                var group = GetEndpointGroupByEndpointId(endpointid);
                if (returned.Add(group))
                {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// An ungrouped endpoint falls back to a zone id built from 22 and the endpoint's GuidData,
        /// so every endpoint has a zone even without a stored group.
        /// </summary>
        public Sooid GetZoneId(Sooid endpointid)
        {
            foreach (var group in _endpoint_groups)
            {
                if (group.EndpointIds.Contains(endpointid))
                    return group.ZoneId;
            }

            return new Sooid(22, endpointid.GuidData);
        }

        /// <summary>
        /// For a zone with no stored group, returns a one-element list holding an id built from 23
        /// and the zone's GuidData.
        /// </summary>
        public IList<Sooid> GetEndpointIds(Sooid zoneid)
        {
            foreach (var group in _endpoint_groups)
            {
                if (group.ZoneId == zoneid)
                    return group.EndpointIds;
            }

            return new List<Sooid>() { new Sooid(23, zoneid.GuidData) };
        }

        /// <summary>
        /// Checks both invariants of _endpoint_groups in one pass: each zone id appears once, and
        /// each endpoint id appears once across all groups, which also rules out repeats inside one
        /// group. Throws a plain Exception naming the first id that breaks a rule.
        /// </summary>
        void _ValidateEndpointGroups()
        {
            var zoneids = new HashSet<Sooid>();
            var endpointids = new HashSet<Sooid>();
            foreach (var ep in _endpoint_groups)
            {
                if (!zoneids.Add(ep.ZoneId))
                {
                    throw new Exception(String.Format("duplicate endpoint group for zone {0}", ep.ZoneId));
                }

                foreach (var endpointid in ep.EndpointIds)
                {
                    if (!endpointids.Add(endpointid))
                    {
                        throw new Exception(string.Format("endpoint {0} is in multiple groups", endpointid));
                    }
                }
            }
        }

        /// <summary>
        /// The output is set from reg.Bool whatever the result. The return value says whether the
        /// key exists, so callers can tell a stored false from an unset value.
        /// </summary>
        public bool TryLoadEndpointIsMuted(Sooid endpointid, out bool ismuted)
        {
            var reg = new EldelinRegistry("Core", "endpoint_mute_v2_" + endpointid.Encode());
            ismuted = reg.Bool;
            return reg.Exists;
        }

        /// <summary>
        /// Same pattern as the mute flag: volume always comes from reg.Int, and the result reports
        /// whether a value was ever saved.
        /// </summary>
        public bool TryLoadEndpointVolume(Sooid endpointid, out Int32 volume)
        {
            var reg = new EldelinRegistry("Core", "endpoint_volume_v2_" + endpointid.Encode());
            volume = reg.Int;
            return reg.Exists;
        }

        /// <summary>
        /// Overwrites any earlier volume for this endpoint; no range is enforced here.
        /// </summary>
        public void SaveEndpointVolume(Sooid endpointid, Int32 volume)
        {
            new EldelinRegistry("Core", "endpoint_volume_v2_" + endpointid.Encode()).Int = volume;
        }

        public void SaveEndpointIsMuted(Sooid endpointid, bool ismuted)
        {
            new EldelinRegistry("Core", "endpoint_mute_v2_" + endpointid.Encode()).Bool = ismuted;
        }

        /// <summary>
        /// Stores the enum name and the display name in one value separated by a comma. For
        /// example, type X with name "Den" becomes "X,Den".
        /// </summary>
        public void SaveEndpointData(Sooid endpointid, EndpointType type, string descriptivename)
        {
            new EldelinRegistry("Core", "endpoint_data_v2_" + endpointid.Encode()).String = type.ToString() + "," + descriptivename;
        }

        /// <summary>
        /// Returns false, with type 0 and a null name, when the key is absent or the stored value
        /// has no comma.
        /// </summary>
        public bool TryLoadEndpointData(Sooid endpointid, out EndpointType type, out string descriptivename)
        {
            type = 0;
            descriptivename = null;

            var reg = new EldelinRegistry("Core", "endpoint_data_v2_" + endpointid.Encode());

            if (!reg.Exists)
                return false;

            var split = new []{','};
            // A limit of 2 splits only at the first comma, so the name may itself contain commas:
            // "X,Den, left" yields type "X" and name "Den, left".
            string[] parts = reg.String.Split(split, 2);
            if (2 != parts.Length)
                return false;

            type = Utils.Parse<EndpointType>(parts[0]);
            descriptivename = parts[1];

            return true;
        }

        /// <summary>
        /// A null or whitespace-only name deletes the key instead of storing a blank, so
        /// TryLoadZoneName then reports no name.
        /// </summary>
        public void SaveZoneName(Sooid zoneid, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            var reg = new EldelinRegistry("Core", "zone_name_v2_" + zoneid.Encode());
            if (name == null)
            {
                reg.Delete();
            }
            else
            {
                reg.String = name;
            }
        }

        /// <summary>
        /// Same blank-means-delete rule as SaveZoneName, applied to the zone icon key.
        /// </summary>
        public void SaveZoneIconKey(Sooid zoneid, string iconkey)
        {
            if (String.IsNullOrWhiteSpace(iconkey))
            {
                iconkey = null;
            }

            var reg = new EldelinRegistry("Core", "zone_icon_v2_" + zoneid.Encode());
            if (iconkey == null)
            {
                reg.Delete();
            }
            else
            {
                reg.String = iconkey;
            }
        }

        /// <summary>
        /// Same blank-means-delete rule for the cached endpoint name, which lives under a key
        /// separate from the one SaveEndpointName uses.
        /// </summary>
        public void SaveCachedEndpointName(Sooid endpointid, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            var reg = new EldelinRegistry("Core", "endpoint_cachedname_v2_" + endpointid.Encode());
            if (name == null)
            {
                reg.Delete();
            }
            else
            {
                reg.String = name;
            }
        }

        /// <summary>
        /// A whitespace-only stored value counts as absent, matching the save side, so the result
        /// is true only for a non-blank name.
        /// </summary>
        public bool TryLoadCachedEndpointName(Sooid endpointid, out string name)
        {
            name = new EldelinRegistry("Core", "endpoint_cachedname_v2_" + endpointid.Encode()).String;
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            return null != name;
        }

        public void SaveEndpointName(Sooid endpointid, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            var reg = new EldelinRegistry("Core", "endpoint_name_v2_" + endpointid.Encode());
            if (name == null)
            {
                reg.Delete();
            }
            else
            {
                reg.String = name;
            }
        }

        /// <summary>
        /// Reads only the key SaveEndpointName writes and ignores the cached name, so callers
        /// wanting a fallback must try both.
        /// </summary>
        public bool TryLoadEndpointName(Sooid endpointid, out string name)
        {
            name = new EldelinRegistry("Core", "endpoint_name_v2_" + endpointid.Encode()).String;
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            return null != name;
        }

        public bool TryLoadZoneName(Sooid zoneid, out string name)
        {
            name = new EldelinRegistry("Core", "zone_name_v2_" + zoneid.Encode()).String;
            if (String.IsNullOrWhiteSpace(name))
            {
                name = null;
            }

            return null != name;
        }

        public bool TryLoadZoneIconKey(Sooid zoneid, out string iconkey)
        {
            iconkey = new EldelinRegistry("Core", "zone_icon_v2_" + zoneid.Encode()).String;
            if (String.IsNullOrWhiteSpace(iconkey))
            {
                iconkey = null;
            }

            return null != iconkey;
        }

        /// <summary>
        /// Stored as the enum's name text, which TryLoadVolumeLeveling parses back.
        /// </summary>
        public void SaveVolumeLeveling(Sooid zoneid, VolumeLeveling volumeleveling)
        {
            var reg = new EldelinRegistry("Core", "zone_volumeleveling_v2_" + zoneid.Encode());
            reg.String = volumeleveling.ToString();
        }

        /// <summary>
        /// When the key is absent the output is VolumeLeveling.Off and the result is false. A
        /// present value is parsed from the enum name SaveVolumeLeveling wrote.
        /// </summary>
        public bool TryLoadVolumeLeveling(Sooid zoneid, out VolumeLeveling volumeleveling)
        {
            var reg = new EldelinRegistry("Core", "zone_volumeleveling_v2_" + zoneid.Encode());

            if (reg.Exists)
            {
                volumeleveling = Utils.Parse<Broker.Api.VolumeLeveling>(reg.String);
                return true;
            }

            volumeleveling = Broker.Api.VolumeLeveling.Off;
            return false;
        }

        /// <summary>
        /// Save and load must use identical key text, because changing either string leaves stored
        /// values unreachable.
        /// </summary>
        public void SaveVolumeLevelingTargetLevel(Sooid zoneid, double level)
        {
            new EldelinRegistry("Core", "zone_volumeleveling_target_adjusment_v2_" + zoneid.Encode()).Double = level;
        }

        public bool TryLoadVolumeLevelingTargetLevel(Sooid zoneid, out double level)
        {
            var reg = new EldelinRegistry("Core", "zone_volumeleveling_target_adjusment_v2_" + zoneid.Encode());

            if (reg.Exists)
            {
                level = reg.Double;
                return true;
            }

            level = 0;
            return false;
        }

        public void SaveVolumeLevelingDefaultAdjustment(Sooid zoneid, double adj)
        {
            new EldelinRegistry("Core", "zone_volumeleveling_default_adjusment_v2_" + zoneid.Encode()).Double = adj;
        }

        public bool TryLoadVolumeLevelingDefaultAdjustment(Sooid zoneid, out double adj)
        {
            var reg = new EldelinRegistry("Core", "zone_volumeleveling_default_adjusment_v2_" + zoneid.Encode());

            if (reg.Exists)
            {
                adj = reg.Double;
                return true;
            }

            adj = 0;
            return false;
        }

        public void SaveSleepTimerDurationMinutes(Sooid zoneid, double duration_minutes)
        {
            new EldelinRegistry("Core", "zone_sleep_timer_duration_minutes_v2_" + zoneid.Encode()).Double = duration_minutes;
        }

        /// <summary>
        /// An absent key means 30 minutes, returned with false so callers can tell the default from
        /// a stored value.
        /// </summary>
        public bool TryLoadSleepTimerDurationMinutes(Sooid zoneid, out double duration_minutes)
        {
            var reg = new EldelinRegistry("Core", "zone_sleep_timer_duration_minutes_v2_" + zoneid.Encode());

            if (reg.Exists)
            {
                duration_minutes = reg.Double;
                return true;
            }

            duration_minutes = 30;
            return false;
        }

        public void SaveCrossFade(Sooid zoneid, Int32 crossfade)
        {
            var reg = new EldelinRegistry("Core", "zone_crossfade_v2_" + zoneid.Encode());
            reg.Int = crossfade;
        }

        /// <summary>
        /// An absent key yields 0 with false; a stored value is returned as written, with no range
        /// check.
        /// </summary>
        public bool TryLoadCrossFade(Sooid zoneid, out Int32 crossfade)
        {
            var reg = new EldelinRegistry("Core", "zone_crossfade_v2_" + zoneid.Encode());

            if (reg.Exists)
            {
                crossfade = reg.Int;
                return true;
            }

            crossfade = 0;
            return false;
        }

        /// <summary>
        /// The stored value goes through EncryptedAccountHelper.DecryptString on load and
        /// EncryptString on save. A blank password deletes the key, so absence means no password.
        /// </summary>
        public bool TryLoadAirPlayPassword(Sooid endpointid, out string password)
        {
            var reg = new EldelinRegistry("Core", "airplay_password_" + endpointid.Encode());

            if (reg.Exists)
            {
                password = EncryptedAccountHelper.DecryptString(reg.String);
                return true;
            }

            password = null;
            return false;
        }

        public void SaveAirPlayPassword(Sooid endpointid, string password)
        {
            var reg = new EldelinRegistry("Core", "airplay_password_" + endpointid.Encode());
            if (String.IsNullOrWhiteSpace(password))
            {
                reg.Delete();
            }
            else
            {
                reg.String = EncryptedAccountHelper.EncryptString(password);
            }
        }
        
        /// <summary>
        /// Same storage rule as the password: passed through DecryptString on load, and deleted on
        /// save when blank.
        /// </summary>
        public bool TryLoadAirPlayPairingType(Sooid endpointid, out string type)
        {
            var reg = new EldelinRegistry("Core", "airplay_pairing_type_" + endpointid.Encode());

            if (reg.Exists)
            {
                type = EncryptedAccountHelper.DecryptString(reg.String);
                return true;
            }

            type = null;
            return false;
        }

        public void SaveAirPlayPairingType(Sooid endpointid, string type)
        {
            var reg = new EldelinRegistry("Core", "airplay_pairing_type_" + endpointid.Encode());
            if (String.IsNullOrWhiteSpace(type))
            {
                reg.Delete();
            }
            else
            {
                reg.String = EncryptedAccountHelper.EncryptString(type);
            }
        }

        /// <summary>
        /// The stored value decrypts to Base64(pubkey) + "|" + Base64(privkey). Base64 text never
        /// contains '|', so a well-formed value splits into exactly two parts, and any other count
        /// returns false with null keys.
        /// </summary>
        public bool TryLoadAirPlayKey(Sooid endpointid, out byte[] pubkey, out byte[] privkey)
        {
            var reg = new EldelinRegistry("Core", "airplay_key_" + endpointid.Encode());

            if (reg.Exists)
            {
                var parts = EncryptedAccountHelper.DecryptString(reg.String).Split('|');
                if (parts.Length != 2)
                {
                    pubkey = null;
                    privkey = null;
                    return false;
                }
                pubkey = Convert.FromBase64String(parts[0]);
                privkey = Convert.FromBase64String(parts[1]);
                return true;
            }

            pubkey = null;
            privkey = null;
            return false;
        }

        /// <summary>
        /// Both arrays must be non-null because their Length is read. If either one is empty, the
        /// key is deleted rather than storing half a pair.
        /// </summary>
        public void SaveAirPlayKey(Sooid endpointid, byte[] pubkey, byte[] privkey)
        {
            var reg = new EldelinRegistry("Core", "airplay_key_" + endpointid.Encode());

            if (pubkey.Length == 0 || privkey.Length == 0)
            {
                reg.Delete();
            }
            else
            {
                var str = Convert.ToBase64String(pubkey) + "|" + Convert.ToBase64String(privkey);
                reg.String = EncryptedAccountHelper.EncryptString(str);
            }
        }

        /// <summary>
        /// Returns reg.Bool directly, so here an unset key cannot be told apart from a stored
        /// value. Only the raat flags offer separate Exists checks.
        /// </summary>
        public bool LoadGalvelinIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "galvelin_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveGalvelinIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "galvelin_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadWelratraIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "welratra_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveWelratraIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "welratra_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadCastIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "cast_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveCastIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "cast_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadTelnorexIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "telnorex_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveTelnorexIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "telnorex_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadAirPlayIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "airplay_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveAirPlayIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "airplay_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadSongcastDirectIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "songcast_direct_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveSongcastDirectIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "songcast_direct_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadRaatServerIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        /// <summary>
        /// Lets callers tell an unset flag from a stored false, which LoadRaatServerIsEnabled alone
        /// cannot do.
        /// </summary>
        public bool RaatServerIsEnabledExists(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());

            return reg.Exists;
        }

        public void SaveRaatServerIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "raatserver_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadRaatIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveRaatIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        /// <summary>
        /// Same Exists check as RaatServerIsEnabledExists, for the raat_isenabled_ key.
        /// </summary>
        public bool RaatIsEnabledExists(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "raat_isenabled_" + endpointid.Encode());

            return reg.Exists;
        }

        /// <summary>
        /// Unlike the other enabled flags, an absent key counts as enabled, so only a stored false
        /// disables it.
        /// </summary>
        public bool LoadJalvonoIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "jalvono_isenabled_" + endpointid.Encode());

            return !reg.Exists || reg.Bool;
        }

        public void SaveJalvonoIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "jalvono_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        public bool LoadSqueezeboxIsEnabled(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "squeezebox_isenabled_" + endpointid.Encode());

            return reg.Bool;
        }

        public void SaveSqueezeboxIsEnabled(Sooid endpointid, bool isenabled)
        {
            var reg = new EldelinRegistry("Core", "squeezebox_isenabled_" + endpointid.Encode());
            reg.Bool = isenabled;
        }

        /// <summary>
        /// The id is formatted with "n" (32 hex digits, no hyphens), and ListHQPlayers parses it
        /// back from the key suffix.
        /// </summary>
        public void AddHQPlayer(Guid id, string host)
        {
            var reg = new EldelinRegistry("Core", "hqplayer_device_" + id.ToString("n"));
            reg.String = host;
        }

        /// <summary>
        /// Deletes only this id's key; other stored hosts are untouched.
        /// </summary>
        public void RemoveHQPlayer(Guid id)
        {
            var reg = new EldelinRegistry("Core", "hqplayer_device_" + id.ToString("n"));
            reg.Delete();
        }

        /// <summary>
        /// Scans all "Core" keys and yields (id, host) for each key with the device prefix whose
        /// suffix parses as a Guid. Keys with suffixes that do not parse are skipped.
        /// </summary>
        public IEnumerable<Tuple<Guid, string>> ListHQPlayers()
        {
            foreach (var key in EldelinRegistry.GetProperties("Core"))
            {
                Guid id;
                if (key.StartsWith("hqplayer_device_", StringComparison.Ordinal) && Guid.TryParse(key.Substring("hqplayer_device_".Length), out id))
                {
                    var reg = new EldelinRegistry("Core", key);
                    yield return Tuple.Create(id, reg.String);
                }
            }
        }

        /// <summary>
        /// The whole dictionary is stored as one JSON string under a single key, replacing any
        /// earlier data.
        /// </summary>
        public void SaveExternalControlsData(JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "external_controls_data");
            reg.String = JSON.JsonEncode(data);
        }

        /// <summary>
        /// Returns false both when the key is absent and when the stored JSON does not decode to a
        /// JDictionary, since the as-cast then gives null.
        /// </summary>
        public bool TryLoadExternalControlsData(out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "external_controls_data");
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
            var reg = new EldelinRegistry("Core", "endpoint_common_config_" + endpointid.Encode());
            reg.String = JSON.JsonEncode(data);
        }

        /// <summary>
        /// Same rule as TryLoadExternalControlsData, for one endpoint: false when absent or not a
        /// JSON object.
        /// </summary>
        public bool TryLoadCommonConfig(Sooid endpointid, out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_common_config_" + endpointid.Encode());
            
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Keyed by Utils.StringMD5 of displayid rather than the raw id, so save and load must
        /// derive the key the same way.
        /// </summary>
        public void SaveZoneDisplayConfig(string displayid, JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "zone_display_config_" + Utils.StringMD5(displayid));
            reg.String = JSON.JsonEncode(data);
        }

        public bool TryLoadZoneDisplayConfig(string displayid, out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "zone_display_config_" + Utils.StringMD5(displayid));

            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Deleting the key makes TryLoadDspConfig return false afterwards, which callers can use
        /// to tell cleared from saved.
        /// </summary>
        public void ClearDspConfig(Sooid endpointid)
        {
            var reg = new EldelinRegistry("Core", "endpoint_dsp_config_" + endpointid.Encode());
            reg.Delete();
        }

        public void SaveDspConfig(Sooid endpointid, JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_dsp_config_" + endpointid.Encode());
            reg.String = JSON.JsonEncode(data);
        }

        public bool TryLoadDspConfig(Sooid endpointid, out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_dsp_config_" + endpointid.Encode());
            
            if (reg.Exists)
            {
                data = JSON.JsonDecode(reg.String) as JDictionary;
                return data != null;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// One preset dictionary is shared by all endpoints and stored under a single key with no
        /// id.
        /// </summary>
        public void SaveDspPresets(JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_dsp_presets");
            reg.String = JSON.JsonEncode(data);
        }

        public bool TryLoadDspPresets(out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_dsp_presets");
            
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
            var reg = new EldelinRegistry("Core", "endpoint_parametric_equalizer_presets");
            reg.String = JSON.JsonEncode(data);
        }

        /// <summary>
        /// Same rule as TryLoadDspPresets, under its own shared key: false when absent or not a
        /// JDictionary.
        /// </summary>
        public bool TryLoadParametricEqualizerPresets(out JDictionary data)
        {
            var reg = new EldelinRegistry("Core", "endpoint_parametric_equalizer_presets");
            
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
