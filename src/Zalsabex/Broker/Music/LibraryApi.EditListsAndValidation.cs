/*
 * Checks that overlays for new performers, works, performances and albums carry their required
 * fields. It also merges list edits into a pair of add and remove overlay lists. Each
 * ValidateCreate overload logs a warning and returns false on the first missing field it finds,
 * and true otherwise. Each EditList overload first converts the edit's values to the stored
 * element type where needed. It then applies ClearBaseValue through a callback, empties both
 * overlay lists when ClearEdits is set, and merges so that the incoming edit's adds cancel earlier
 * removes and its removes cancel earlier adds. All but the image overload then apply the
 * prefer-local flag through the optional callback when one is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Http;


using Eldelin;
using Eldelin.Broker;
using Eldelin.Msg;
using Eldelin.Metadata;

using static Zalsabex.ServiceManager;
using static Zalsabex.Broker.Transport.Extensions;


namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi  : SharedObject<LibraryApi, MediaThread>, LocalLibrary
    {
        /// Holds workings of an edit
        public partial class EditState
        {
            #region Methods

            /// <summary>
            /// Only the name is required for a new performer, and a whitespace-only name counts as
            /// missing.
            /// </summary>
            bool ValidateCreate(MusicDb.PerformerOverlay overlay)
            {
                if (string.IsNullOrWhiteSpace(overlay.Name))
                {
                    Debug.WriteWarning("[music/edit] can't create performer with null/empty name");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// A new work needs at least one composer id to add and a non-blank title. Composers
            /// are checked first, so a work missing both logs only the composer warning.
            /// </summary>
            bool ValidateCreate(MusicDb.WorkOverlay overlay)
            {
                if (overlay.AddComposerIds.Count == 0)
                {
                    Debug.WriteWarning("[music/edit] can't create work with empty composers list");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(overlay.Title))
                {
                    Debug.WriteWarning("[music/edit] can't create work with null/empty title");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Only whether WorkId has a value is checked here; no other field of the performance
            /// overlay is inspected.
            /// </summary>
            bool ValidateCreate(MusicDb.PerformanceOverlay overlay)
            {
                if (!overlay.WorkId.HasValue)
                {
                    Debug.WriteWarning("[music/edit] can't create performance with null/empty workid");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// A new album needs at least one main performer id to add and a non-blank title. They
            /// are checked in that order, so only the first failure is logged.
            /// </summary>
            bool ValidateCreate(MusicDb.AlbumOverlay overlay)
            {
                if (overlay.AddMainPerformerIds.Count == 0)
                {
                    Debug.WriteWarning("[music/edit] can't create album with empty mainperformers list");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(overlay.Title))
                {
                    Debug.WriteWarning("[music/edit] can't create album with null/empty title");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Image edits are matched by ImageId alone, so the edit's add and remove values are
            /// reduced to id lists before anything else touches the overlays.
            /// </summary>
            void EditList(EditList<Zalsabex.Broker.Api.Image> edit, Action<bool?> set_clear_base_value, IList<long> adds, IList<long> removes, Action<bool?> set_prefer_local = null)
            {
                // remember which addvalues are really remove-overrides
                var remove_overrides_that_are_really_adds = edit.AddValues.Select(x => x.ImageId.Value).ToList(); // must materialize now

                // remember which removevalues are really add-overrides
                var remove_imageids = edit.RemoveValues.Select(x => x.ImageId.Value).ToList(); // must materialize now

                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    // ClearBaseValue has three states. True asks for the base value to be cleared,
                    // false withdraws that request by storing null, and null leaves the stored
                    // setting untouched.
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    // Clearing before the merge means the result holds only this edit's values. If
                    // the same edit both adds and removes an id, the add wins: adds ends as [X]
                    // and removes ends empty.
                    adds.Clear();
                    removes.Clear();
                }
                
                // make the new overlays
                adds.Replace(adds.Where(x => !remove_imageids.Contains(x)).Concat(remove_overrides_that_are_really_adds).Distinct().ToList());
                // Adds is rebuilt first as old adds minus the edit's removes plus the edit's adds,
                // without duplicates. Removes is then old removes plus the edit's removes, minus
                // anything in the rebuilt adds. Example: adds [1,2], removes [3], and an edit
                // adding [3] and removing [2] gives adds [1,3] and removes [2]. This order matters
                // because the removes filter must read adds after it has been rebuilt.
                removes.Replace(removes.Concat(remove_imageids).Distinct().Where(x => !adds.Contains(x)).ToList());
            }

            /// <summary>
            /// String values need no conversion, so the edit's AddValues and RemoveValues are used
            /// directly in the merge.
            /// </summary>
            void EditList(EditList<string> edit, Action<bool?> set_clear_base_value, IList<string> adds, IList<string> removes, Action<bool?> set_prefer_local = null)
            {
                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                    // Clearing edits also resets the prefer-local choice, but the flag handling
                    // after the merge can set it again from this same edit.
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }
                
                // make the new overlays
                adds.Replace(adds.Where(x => !edit.RemoveValues.Contains(x)).Concat(edit.AddValues).Distinct().ToList());
                // The filter reads adds after it has been rebuilt, so a string that this edit both
                // adds and removes stays only in adds.
                removes.Replace(removes.Concat(edit.RemoveValues).Distinct().Where(x => !adds.Contains(x)).ToList());

                // The prefer-local flag is applied after the merge. The clear runs first, so an
                // explicit PreferLocalValue in the same edit overrides it. A null PreferLocalValue
                // leaves whatever the clear or ClearEdits left behind.
                if (set_prefer_local != null)
                {
                    if (edit.ClearPreferLocalValue)
                    {
                        set_prefer_local(null);
                    }
                    if (edit.PreferLocalValue == true)
                    {
                        set_prefer_local(true);
                    }
                    if (edit.PreferLocalValue == false)
                    {
                        set_prefer_local(false);
                    }
                }
            }

            /// <summary>
            /// Catalog numbers are converted to MusicDb.CatalogNumber with SystemName turned into a
            /// string. Contains and Distinct then compare these converted objects with their own
            /// equality, not the edit's values.
            /// </summary>
            void EditList(EditList<CatalogNumber> edit, Action<bool?> set_clear_base_value, IList<MusicDb.CatalogNumber> adds, IList<MusicDb.CatalogNumber> removes, Action<bool?> set_prefer_local = null)
            {
                // convert edit to legacy types
                var adds2 = edit.AddValues.Select(x => new MusicDb.CatalogNumber
                {
                    Number = x.Number,
                    SystemName = x.SystemName.ToString()
                }).ToList();
                // Removals get the same conversion as adds, so a remove can cancel an add only
                // when both convert to equal objects.
                var removes2 = edit.RemoveValues.Select(x => new MusicDb.CatalogNumber
                {
                    Number = x.Number,
                    SystemName = x.SystemName.ToString()
                }).ToList();

                // remember which addvalues are really remove-overrides
                var remove_overrides_that_are_really_adds = adds2.ToList(); // must materialize now

                // remember which removevalues are really add-overrides
                var remove_nums = removes2.ToList(); // must materialize now

                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    // ClearBaseValue is handled with the same three states as in the other
                    // overloads.
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // make the new overlays
                adds.Replace(adds.Where(x => !remove_nums.Contains(x)).Concat(remove_overrides_that_are_really_adds).Distinct().ToList());
                // This is the same merge as in the image overload, on converted catalog numbers. A
                // number re-added by this edit is dropped from removes because the filter reads
                // the rebuilt adds.
                removes.Replace(removes.Concat(remove_nums).Distinct().Where(x => !adds.Contains(x)).ToList());

                // A prefer-local clear is applied before any explicit value, so true or false from
                // the same edit wins over the clear.
                if (set_prefer_local != null)
                {
                    if (edit.ClearPreferLocalValue)
                    {
                        set_prefer_local(null);
                    }
                    if (edit.PreferLocalValue == true)
                    {
                        set_prefer_local(true);
                    }
                    if (edit.PreferLocalValue == false)
                    {
                        set_prefer_local(false);
                    }
                }
            }

            /// <summary>
            /// Related links are turned into Eldelin.Msg.Metadata.RelatedUrl with the type mapped
            /// through ToMETAMSG. Comparisons then happen on those objects.
            /// </summary>
            void EditList(EditList<Zalsabex.Broker.Api.RelatedUrl> edit, Action<bool?> set_clear_base_value, IList<Eldelin.Msg.Metadata.RelatedUrl> adds, IList<Eldelin.Msg.Metadata.RelatedUrl> removes, Action<bool?> set_prefer_local = null)
            {
                // convert edit to legacy types
                var adds2 = edit.AddValues.Select(x => new Eldelin.Msg.Metadata.RelatedUrl
                {
                    Url = x.Url,
                    Type = x.Type.ToMETAMSG()
                }).ToList();
                // Removals are converted through the same Url and ToMETAMSG mapping as adds, so
                // both sides of the merge hold the same message type.
                var removes2 = edit.RemoveValues.Select(x => new Eldelin.Msg.Metadata.RelatedUrl
                {
                    Url = x.Url,
                    Type = x.Type.ToMETAMSG()
                }).ToList();

                // remember which addvalues are really remove-overrides
                var remove_overrides_that_are_really_adds = adds2.ToList(); // must materialize now

                // remember which removevalues are really add-overrides
                var remove_urls = removes2.ToList(); // must materialize now
                
                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    // A true ClearBaseValue requests clearing and a false one resets the request
                    // to null; a null value changes nothing.
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // make the new overlays
                adds.Replace(adds.Where(x => !remove_urls.Contains(x)).Concat(remove_overrides_that_are_really_adds).Distinct().ToList());
                // Removes is built after adds, so a related link this edit both adds and removes
                // ends up only in adds.
                removes.Replace(removes.Concat(remove_urls).Distinct().Where(x => !adds.Contains(x)).ToList());

                // The prefer-local flag is settled last, after both lists are merged.
                if (set_prefer_local != null)
                {
                    if (edit.ClearPreferLocalValue)
                    {
                        set_prefer_local(null);
                    }
                    if (edit.PreferLocalValue == true)
                    {
                        set_prefer_local(true);
                    }
                    if (edit.PreferLocalValue == false)
                    {
                        set_prefer_local(false);
                    }
                }
            }

            /// <summary>
            /// Album relationships are stored as the id returned by _GetRealSooidForEdit for the
            /// edit's Album, together with the mapped RelationshipType. Each value is resolved
            /// through that call before any comparison.
            /// </summary>
            void EditList(EditList<AlbumRelationshipEdit> edit, Action<bool?> set_clear_base_value, IList<Eldelin.Msg.Metadata.AlbumRelationship> adds, IList<Eldelin.Msg.Metadata.AlbumRelationship> removes, Action<bool?> set_prefer_local = null)
            {
                // convert edit to legacy types
                var adds2 = edit.AddValues.Select(x => new Eldelin.Msg.Metadata.AlbumRelationship
                {
                    AlbumId = _GetRealSooidForEdit(x.Album),
                    RelationshipType = x.RelationshipType.ToMETAMSG() 
                }).ToList();
                // Removals are resolved through _GetRealSooidForEdit as well, so both sides are
                // compared on the same kind of id.
                var removes2 = edit.RemoveValues.Select(x => new Eldelin.Msg.Metadata.AlbumRelationship
                {
                    AlbumId = _GetRealSooidForEdit(x.Album),
                    RelationshipType = x.RelationshipType.ToMETAMSG() 
                }).ToList();

                // remember which addvalues are really remove-overrides
                var remove_overrides_that_are_really_adds = adds2.ToList(); // must materialize now

                // remember which removevalues are really add-overrides
                var remove_rels = removes2.ToList(); // must materialize now

                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // make the new overlays
                adds.Replace(adds.Where(x => !remove_rels.Contains(x)).Concat(remove_overrides_that_are_really_adds).Distinct().ToList());
                // An album relationship is kept out of removes once it appears in the rebuilt
                // adds.
                removes.Replace(removes.Concat(remove_rels).Distinct().Where(x => !adds.Contains(x)).ToList());

                // The flag is applied after the merge: a clear first, then any explicit true or
                // false.
                if (set_prefer_local != null)
                {
                    if (edit.ClearPreferLocalValue)
                    {
                        set_prefer_local(null);
                    }
                    if (edit.PreferLocalValue == true)
                    {
                        set_prefer_local(true);
                    }
                    if (edit.PreferLocalValue == false)
                    {
                        set_prefer_local(false);
                    }
                }
            }

            /// <summary>
            /// Performer relationships follow the album-relationship overload, with the edit's
            /// Performer resolved through _GetRealSooidForEdit and the type mapped through
            /// ToMETAMSG.
            /// </summary>
            void EditList(EditList<PerformerRelationshipEdit> edit, Action<bool?> set_clear_base_value, IList<Eldelin.Msg.Metadata.PerformerRelationship> adds, IList<Eldelin.Msg.Metadata.PerformerRelationship> removes, Action<bool?> set_prefer_local = null)
            {
                // convert edit to legacy types
                var adds2 = edit.AddValues.Select(x => new Eldelin.Msg.Metadata.PerformerRelationship
                {
                    PerformerId = _GetRealSooidForEdit(x.Performer),
                    RelationshipType = x.RelationshipType.ToMETAMSG() 
                }).ToList();
                // Removals use the same resolution as adds so that a remove can match an earlier
                // add.
                var removes2 = edit.RemoveValues.Select(x => new Eldelin.Msg.Metadata.PerformerRelationship
                {
                    PerformerId = _GetRealSooidForEdit(x.Performer),
                    RelationshipType = x.RelationshipType.ToMETAMSG() 
                }).ToList();

                // remember which addvalues are really remove-overrides
                var remove_overrides_that_are_really_adds = adds2.ToList(); // must materialize now

                // remember which removevalues are really add-overrides
                var remove_rels = removes2.ToList(); // must materialize now

                // handle cleareditvalue
                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // handle clearedits
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // make the new overlays
                adds.Replace(adds.Where(x => !remove_rels.Contains(x)).Concat(remove_overrides_that_are_really_adds).Distinct());
                // Removes is old removes plus this edit's removes, minus any relationship found in
                // adds at the time the filter runs.
                removes.Replace(removes.Concat(remove_rels).Distinct().Where(x => !adds.Contains(x)));

                // When a callback is given, the prefer-local flag is applied after the lists are
                // merged. A clear is applied before an explicit value so that the explicit value
                // wins.
                if (set_prefer_local != null)
                {
                    if (edit.ClearPreferLocalValue)
                    {
                        set_prefer_local(null);
                    }
                    if (edit.PreferLocalValue == true)
                    {
                        set_prefer_local(true);
                    }
                    if (edit.PreferLocalValue == false)
                    {
                        set_prefer_local(false);
                    }
                }
            }

            #endregion
        }
    }
}
