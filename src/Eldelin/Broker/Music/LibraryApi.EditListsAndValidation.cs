/*
 * Helpers used while building an edit: the ValidateCreate overloads check the fields a new
 * performer, work, performance or album needs, and the EditList overloads merge one API list edit
 * into the stored add and remove lists. A failed check logs a warning and returns false rather
 * than throwing. Each EditList first converts the API values into stored values (image ids,
 * catalog numbers, URLs or relationships). It then updates the clear-base flag, optionally wipes
 * earlier edits, and merges the new adds and removes so that no value is left in both lists. The
 * string and converted-value overloads also update the prefer-local flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using MusicDb;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Implements Eldelin.Broker.Api.LocalLibrary and Eldelin.Broker.Api.Library
    /// using child calls into MusicDb.
    /// </summary>
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Library
    {
        // -------------- object to avoid locking in API and also ensure atomicity within edits

        /// <summary>
        /// We can't afford to lock in the API, so instead it creates this object and hands it
        /// down so that MusicDb can atomically lock.
        /// 
        /// This is a little awkward, since the translation from API edits into Msg edits must
        /// occur in the API, since it has the image ids.  So the API has to calculate:
        ///   AddImageResource/RemoveImageResource given image id, and
        ///   ClearBaseValue/ClearEdits.
        /// </summary>
        public partial class EditState
        {
            /// <summary>
            /// A performer needs a name that is not null, empty or only whitespace; nothing else is
            /// checked.
            /// </summary>
            bool ValidateCreate(PerformerOverlay overlay)
            {
                if (string.IsNullOrWhiteSpace(overlay.Name))
                {
                    Debug.WriteWarning("[music/edit] can't create performer with null/empty name");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// A new work needs at least one composer id and a title that is not blank. The
            /// composer check runs first, so a work missing both fields logs only the composer
            /// warning.
            /// </summary>
            bool ValidateCreate(WorkOverlay overlay)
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
            /// A performance is only checked for having a WorkId; whether that id refers to an
            /// existing work is not tested here.
            /// </summary>
            bool ValidateCreate(PerformanceOverlay overlay)
            {
                if (!overlay.WorkId.HasValue)
                {
                    Debug.WriteWarning("[music/edit] can't create performance with null/empty workid");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Same pattern as works: at least one main performer id, then a title that is not
            /// blank.
            /// </summary>
            bool ValidateCreate(AlbumOverlay overlay)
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
            /// Images are stored by image id, so API images are reduced to ids before merging.
            /// Every API image must be of the Image type cast to here, or the cast throws.
            /// </summary>
            void EditList(EditList<Eldelin.Broker.Api.Image> edit, Action<bool?> set_clear_base_value, IList<long> adds, IList<long> removes, Action<bool?> set_prefer_local = null)
            {
                List<long> add_imageids = edit.AddValues.Select(x => ((Image)x).ImageId).ToList();
                List<long> remove_imageids = edit.RemoveValues.Select(x => ((Image)x).ImageId).ToList();

                // The three-state ClearBaseValue maps to the stored flag: true sets it, false
                // resets it to null, and null leaves it untouched.
                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                // ClearEdits discards all earlier adds and removes before this edit's values are
                // applied, so the result holds only this edit's lists.
                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();
                }

                // The new adds are existing adds minus this edit's removes, plus this edit's adds,
                // with duplicates dropped. Example: adds [1,2], removes [3], edit adds [3,4] and
                // removes [2,5] gives adds [1,3,4].
                adds.Replace(adds.Where(x => !remove_imageids.Contains(x)).Concat(add_imageids).Distinct().ToList());
                // This runs after adds is replaced, so the filter sees the updated adds and drops
                // any value that was just added. Continuing the example: [3] plus [2,5] minus
                // [1,3,4] gives removes [2,5]. A value that is both added and removed in one edit
                // therefore ends up only in adds.
                removes.Replace(removes.Concat(remove_imageids).Distinct().Where(x => !adds.Contains(x)).ToList());
            }

            /// <summary>
            /// Strings need no conversion, so the edit's own values are merged directly. Contains
            /// and Distinct use ordinary string equality, which is case-sensitive.
            /// </summary>
            void EditList(EditList<string> edit, Action<bool?> set_clear_base_value, IList<string> adds, IList<string> removes, Action<bool?> set_prefer_local = null)
            {
                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();

                    // Wiping the edits also resets the prefer-local choice to null when a setter
                    // is supplied, which returns it to its unset state.
                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // This is the same merge as for image ids, applied straight to the edit's string
                // values.
                adds.Replace(adds.Where(x => !edit.RemoveValues.Contains(x)).Concat(edit.AddValues).Distinct().ToList());
                removes.Replace(removes.Concat(edit.RemoveValues).Distinct().Where(x => !adds.Contains(x)).ToList());

                // These checks run in order, so if ClearPreferLocalValue is set along with a
                // PreferLocalValue, the later true or false call wins. The flag is cleared only
                // when PreferLocalValue is null.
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
            /// Catalog numbers are rebuilt as MusicDb values, with the system name stored as its
            /// string form. Membership tests and Distinct use the MusicDb type's Equals, so new
            /// objects match stored ones only if that type compares by value.
            /// </summary>
            void EditList(EditList<Eldelin.Broker.Api.CatalogNumber> edit, Action<bool?> set_clear_base_value, IList<MusicDb.CatalogNumber> adds, IList<MusicDb.CatalogNumber> removes, Action<bool?> set_prefer_local = null)
            {
                // Adds and removes are converted the same way, so a remove can match a previously
                // stored add.
                List<MusicDb.CatalogNumber> add_nums = edit.AddValues.Select(x => new MusicDb.CatalogNumber() { Number = x.Number, SystemName = x.SystemName.ToString() }).ToList();
                List<MusicDb.CatalogNumber> remove_nums = edit.RemoveValues.Select(x => new MusicDb.CatalogNumber() { Number = x.Number, SystemName = x.SystemName.ToString() }).ToList();

                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();

                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                // This is the same merge rule as the other overloads, applied to the converted
                // catalog numbers; the prefer-local handling below is identical to the string
                // overload.
                adds.Replace(adds.Where(x => !remove_nums.Contains(x)).Concat(add_nums).Distinct().ToList());
                removes.Replace(removes.Concat(remove_nums).Distinct().Where(x => !adds.Contains(x)).ToList());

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
            /// Related URLs are converted into the Msg metadata type, with the link type mapped by
            /// ToMETAMSG before merging.
            /// </summary>
            void EditList(EditList<Eldelin.Broker.Api.RelatedUrl> edit, Action<bool?> set_clear_base_value, IList<Eldelin.Msg.Metadata.RelatedUrl> adds, IList<Eldelin.Msg.Metadata.RelatedUrl> removes, Action<bool?> set_prefer_local = null)
            {
                // A URL matches an existing entry only if the metadata type's Equals treats the
                // two as equal.
                List<Eldelin.Msg.Metadata.RelatedUrl> add_urls = edit.AddValues.Select(x => new Eldelin.Msg.Metadata.RelatedUrl() { Url = x.Url, Type = x.Type.ToMETAMSG() }).ToList();
                List<Eldelin.Msg.Metadata.RelatedUrl> remove_urls = edit.RemoveValues.Select(x => new Eldelin.Msg.Metadata.RelatedUrl() { Url = x.Url, Type = x.Type.ToMETAMSG() }).ToList();

                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();

                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                adds.Replace(adds.Where(x => !remove_urls.Contains(x)).Concat(add_urls).Distinct().ToList());
                removes.Replace(removes.Concat(remove_urls).Distinct().Where(x => !adds.Contains(x)).ToList());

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
            /// Album relationships refer to albums by the id that _GetRealSooidForEdit returns for
            /// each API album, paired with the relationship type mapped by ToMETAMSG.
            /// </summary>
            void EditList(EditList<AlbumRelationshipEdit> edit, Action<bool?> set_clear_base_value, IList<AlbumRelationship> adds, IList<AlbumRelationship> removes, Action<bool?> set_prefer_local = null)
            {
                // Adds and removes are resolved through the same call, so that a remove can match
                // an earlier add of the same album and type.
                List<AlbumRelationship> add_rels = edit.AddValues.Select(x => new AlbumRelationship() { AlbumId = _GetRealSooidForEdit(x.Album), RelationshipType = x.RelationshipType.ToMETAMSG() }).ToList();
                List<AlbumRelationship> remove_rels = edit.RemoveValues.Select(x => new AlbumRelationship() { AlbumId = _GetRealSooidForEdit(x.Album), RelationshipType = x.RelationshipType.ToMETAMSG() }).ToList();

                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();

                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                adds.Replace(adds.Where(x => !remove_rels.Contains(x)).Concat(add_rels).Distinct().ToList());
                removes.Replace(removes.Concat(remove_rels).Distinct().Where(x => !adds.Contains(x)).ToList());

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
            /// This mirrors the album overload for performers: each entry pairs the id from
            /// _GetRealSooidForEdit with a mapped relationship type, then follows the same flag,
            /// wipe and merge steps.
            /// </summary>
            void EditList(EditList<PerformerRelationshipEdit> edit, Action<bool?> set_clear_base_value, IList<PerformerRelationship> adds, IList<PerformerRelationship> removes, Action<bool?> set_prefer_local = null)
            {
                List<PerformerRelationship> add_rels = edit.AddValues.Select(x => new PerformerRelationship() { PerformerId = _GetRealSooidForEdit(x.Performer), RelationshipType = x.RelationshipType.ToMETAMSG() }).ToList();
                List<PerformerRelationship> remove_rels = edit.RemoveValues.Select(x => new PerformerRelationship() { PerformerId = _GetRealSooidForEdit(x.Performer), RelationshipType = x.RelationshipType.ToMETAMSG() }).ToList();

                if (edit.ClearBaseValue == true)
                {
                    set_clear_base_value(true);
                }
                if (edit.ClearBaseValue == false)
                {
                    set_clear_base_value(null);
                }

                if (edit.ClearEdits)
                {
                    adds.Clear();
                    removes.Clear();

                    if (set_prefer_local != null)
                    {
                        set_prefer_local(null);
                    }
                }

                adds.Replace(adds.Where(x => !remove_rels.Contains(x)).Concat(add_rels).Distinct().ToList());
                removes.Replace(removes.Concat(remove_rels).Distinct().Where(x => !adds.Contains(x)).ToList());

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
        }
    }
}
