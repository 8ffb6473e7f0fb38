/*
 * Before a library edit is applied, gathers the ids of metadata objects the edit refers to that
 * are neither local drafts nor already in the local database, and pulls them in from the legacy
 * metadata proxy. The _MaybeFetch helpers each turn an edit id into its real id and append it to a
 * list that _EnsureMetadata builds up while walking the edit. A non-empty list then goes through
 * two chained proxy calls: UpdateMetadata decides which ids are requested, and GetMetadata returns
 * the objects, which are stored in the library by type. The outcome goes to the caller's callback:
 * success if nothing is needed or everything arrived, otherwise the failing result or an
 * UnexpectedError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Base;
using Meltelio;
using MessagePack;
using Zalsabex.Broker.Api;
using Zalsabex;
using System.Net.Http;
using Zalsabex.Http;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Concurrency;
using Album = Eldelin.Msg.Metadata.Album;
using Performer = Eldelin.Msg.Metadata.Performer;
using Work = Eldelin.Msg.Metadata.Work;
using Lyrics = Eldelin.Msg.Metadata.Lyrics;
using Performance = Eldelin.Msg.Metadata.Performance;
using Eldelin.Metadata;
using Eldelin.Msg.Metadata;
using MetadataTrack = Eldelin.Msg.Metadata.Track;
using Rectangle = System.Drawing.Rectangle;
using Eldelin.Storage;
using Eldelin.Audio;
using Zalsabex.ServiceProxies;
using Zalsabex.Audio;
using Debug=Eldelin.Debug;
using Messaging;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library {
        public partial class EditState {
            /// <summary>
            /// Only Individual and Group have counterparts in the message enum. Every other value
            /// maps to null rather than to a guessed type.
            /// </summary>
            private Eldelin.Msg.Metadata.PerformerType? _ToMETAMSG(Zalsabex.Broker.Api.PerformerType type) {
                switch (type) {
                    case Zalsabex.Broker.Api.PerformerType.Individual:  return Eldelin.Msg.Metadata.PerformerType.Individual;
                    case Zalsabex.Broker.Api.PerformerType.Group:   return Eldelin.Msg.Metadata.PerformerType.Group;
                    default:                    return null;
                }
            }

            /// <summary>
            /// A null id adds nothing. Otherwise the edit id is resolved through
            /// _GetRealSooidForEdit, and the id is appended only if it is not a broker draft and is
            /// not found in the local database. The list is not deduplicated, so a performer
            /// credited on two tracks can be appended twice.
            /// </summary>
            internal void _MaybeFetchTrack(List<Sooid> tofetch, long? id) {
                if (id == null) return;
                Sooid realid = _GetRealSooidForEdit(id.Value);

                if (realid.Type == SooidType.BrokerTrack) return; // don't fetch drafts (belt and suspenders)
                if (_library.Database.TryGetValue(realid, out MetadataTrack track, true)) return;

                tofetch.Add(realid);
            }

            /// <summary>
            /// Same pattern as _MaybeFetchTrack, with BrokerWork as the draft type that is never
            /// fetched.
            /// </summary>
            internal void _MaybeFetchWork(List<Sooid> tofetch, long? id) {
                if (id == null) return;
                Sooid realid = _GetRealSooidForEdit(id.Value);

                if (realid.Type == SooidType.BrokerWork) return; // don't fetch drafts (belt and suspenders)
                if (_library.Database.TryGetValue(realid, out Work work, true)) return;

                tofetch.Add(realid);
            }

            /// <summary>
            /// Same pattern as _MaybeFetchTrack, with BrokerPerformance as the draft type that is
            /// never fetched.
            /// </summary>
            internal void _MaybeFetchPerformance(List<Sooid> tofetch, long? id) {
                if (id == null) return;
                Sooid realid = _GetRealSooidForEdit(id.Value);

                if (realid.Type == SooidType.BrokerPerformance) return; // don't fetch drafts (belt and suspenders)
                if (_library.Database.TryGetValue(realid, out Performance performance, true)) return;

                tofetch.Add(realid);
            }

            /// <summary>
            /// Same pattern as _MaybeFetchTrack, with BrokerPerformer as the draft type that is
            /// never fetched.
            /// </summary>
            internal void _MaybeFetchPerformer(List<Sooid> tofetch, long? id) {
                if (id == null) return;
                Sooid realid = _GetRealSooidForEdit(id.Value);

                if (realid.Type == SooidType.BrokerPerformer) return; // don't fetch drafts (belt and suspenders)
                if (_library.Database.TryGetValue(realid, out Performer performer, true)) return;

                tofetch.Add(realid);
            }

            /// <summary>
            /// Same pattern as _MaybeFetchTrack, with BrokerAlbum as the draft type that is never
            /// fetched.
            /// </summary>
            internal void _MaybeFetchAlbum(List<Sooid> tofetch, long? id) {
                if (id == null) return;
                Sooid realid = _GetRealSooidForEdit(id.Value);

                if (realid.Type == SooidType.BrokerAlbum) return; // don't fetch drafts (belt and suspenders)
                if (_library.Database.TryGetValue(realid, out Album album, true)) return;

                tofetch.Add(realid);
            }

            /// <summary>
            /// Collects references from the single-id fields through their EditValue, and from the
            /// set fields through AddValues only. Entries the edit removes are never fetched, since
            /// they do not need to exist locally afterwards.
            /// </summary>
            internal void _EnsureMetadata(LibraryEdit edit, ResultCallback cb_result) {

                var tofetch = new List<Sooid>();

                foreach (TrackEdit te in edit.Tracks) {
                    _MaybeFetchTrack(tofetch, te.MetadataTrackId.EditValue);
                    _MaybeFetchPerformance(tofetch, te.Performance.EditValue);
                    foreach (CreditEdit ce in te.Credits.AddValues)
                        _MaybeFetchPerformer(tofetch, ce.Performer);
                }

                foreach (AlbumEdit ae in edit.Albums) {
                    _MaybeFetchAlbum(tofetch, ae.MetadataAlbumId.EditValue);
                    foreach (long pid in ae.MainPerformers.AddValues)
                        _MaybeFetchPerformer(tofetch, pid);
                    foreach (CreditEdit ce in ae.Credits.AddValues)
                        _MaybeFetchPerformer(tofetch, ce.Performer);
                    foreach (AlbumRelationshipEdit re in ae.Relationships.AddValues)
                        _MaybeFetchAlbum(tofetch, re.Album);
                }

                foreach (PerformanceEdit pe in edit.Performances)
                    _MaybeFetchWork(tofetch, pe.Work.EditValue);

                foreach (WorkEdit we in edit.Works) {
                    foreach (long cid in we.Composers.AddValues)
                        _MaybeFetchPerformer(tofetch, cid);
                }

                foreach (PerformerEdit pe in edit.Performers) {
                    foreach (PerformerRelationshipEdit pre in pe.Relationships.AddValues)
                        _MaybeFetchPerformer(tofetch, pre.Performer);
                }

                // An edit whose references are all drafts or already local finishes synchronously,
                // without any proxy call.
                if (tofetch.Count == 0) {
                    cb_result(Status.Success);
                    return;
                }

                // The UpdateMetadata response decides the next request: tofetch is replaced with
                // the MetadataId of each entry in MetadataContentHash. For example, if three ids
                // were collected and the response lists one, GetMetadata asks for that one only.
                _library.LegacyMetadataProxy.UpdateMetadata(tofetch, updateresult => {
                    try {
                        if (updateresult.IsSuccess) {
                            tofetch.Replace(updateresult.Value.MetadataContentHash.Select(x => x.MetadataId));
                            Debug.WriteDebug("[music/edit] Need to fetch {0} items from metadata svc", tofetch.Count);
                            _library.LegacyMetadataProxy.GetMetadata(tofetch, (getresult =>
                                {
                                    try {
                                        if (getresult.IsSuccess) {
                                            var validmsgs = new List<IMessage>();
                                            // Starts with every requested id and removes each id
                                            // that comes back. Returned objects that were not
                                            // requested are still kept in validmsgs and stored.
                                            HashSet<Sooid> missing = new HashSet<Sooid>(tofetch);
                                            foreach (IMessage msg in getresult.Value.Objects) {
                                                Sooid id = LibraryUtils.GetMetadataObjectId(msg);
                                                missing.Remove(id);
                                                validmsgs.Add(msg);
                                            }

                                            // A single missing id aborts the whole step before
                                            // anything is stored, so a partial fetch never reaches
                                            // the library. The throw lands in the catch below and
                                            // becomes UnexpectedError.
                                            if (missing.Count > 0) {
                                                Debug.WriteWarning("[music/edit] fetch came back incomplete:");
                                                foreach (Sooid id in missing)
                                                    Debug.WriteWarning("[music/edit]     missing id: " + id);
                                                throw new InvalidOperationException("incomplete fetch");
                                            }

                                            // Objects are stored by their runtime type, and a
                                            // message of any other type is silently skipped. Only
                                            // the performer update gets the extra true argument.
                                            foreach (IMessage msg in validmsgs) {
                                                if (msg is Performer) _library.UpdatePerformer(null, msg as Performer, null, true);
                                                else if (msg is Album) _library.UpdateAlbum(null, msg as Album, null);
                                                else if (msg is MetadataTrack)
                                                    _library.UpdateTrack(null, msg as MetadataTrack, null);
                                                else if (msg is Lyrics) _library.UpdateLyrics(null, msg as Lyrics, null);
                                                else if (msg is Work) _library.UpdateWork(null, msg as Work, null);
                                                else if (msg is Performance)
                                                    _library.UpdatePerformance(null, msg as Performance, null);
                                            }

                                            // Success is reported only after every returned object
                                            // has been handed to the library's update methods.
                                            cb_result(Status.Success);
                                        }
                                        else if (getresult.Status == Status.NetworkError ||
                                                 getresult.Status == Status.NetworkTimeout) {
                                            // Network failures and other failures both forward
                                            // getresult unchanged to the caller. Only the logged
                                            // warning differs, so a caller can still tell them
                                            // apart by the status.
                                            Debug.WriteWarning("[music/edit] neterror in fetch: " + getresult);
                                            cb_result(getresult);
                                        }
                                        else {
                                            Debug.WriteWarning("[music/edit] error in fetch: " + getresult);
                                            cb_result(getresult);
                                        }
                                    }
                                    catch (Exception e) {
                                        // Catches anything thrown in this callback, including the
                                        // incomplete-fetch exception, and reports it as
                                        // UnexpectedError with the exception text instead of
                                        // letting it escape the proxy callback.
                                        Log.WriteException("music/edit/ensuremetadata", e);
                                        cb_result(new Result(Status.UnexpectedError, e.ToString()));
                                    }
                                }), "2.0");
                        }
                        else if (updateresult.Status == Status.NetworkError ||
                                 updateresult.Status == Status.NetworkTimeout) {

                        // A failed UpdateMetadata ends the process here, and its result, network
                        // error or not, is passed straight to the caller. GetMetadata is never
                        // called.
                        Debug.WriteWarning("[music/edit] neterror in updatemetadata: " + updateresult);
                        cb_result(updateresult);
                    }
                    else {
                        Debug.WriteWarning("[music/edit] error in updatemetadata: " + updateresult);
                        cb_result(updateresult);
                    }

                    }
                    catch (Exception e) {
                        // Covers exceptions thrown while handling the UpdateMetadata result, such
                        // as starting the GetMetadata call. Failures inside the GetMetadata
                        // callback are handled by its own catch.
                        Log.WriteException("music/edit/ensuremetadata", e);
                        cb_result(new Result(Status.UnexpectedError, e.ToString()));
                    }
                });
            }
        }
    }
}
