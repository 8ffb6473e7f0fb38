/*
 * Applies client edit requests to the overlay metadata stored for library items. The nested
 * EditState class does the work. Each helper takes an edit descriptor plus setter callbacks, so
 * one set of clear/set/prefer-local steps can write into any overlay field without knowing the
 * target object. The list helpers turn incoming ids into Sooids through _GetRealSooidForEdit and
 * merge them into paired add and remove lists. The scalar helpers run ClearEdits, ClearBaseValue,
 * EditValue and PreferLocal in a fixed order, so later steps override earlier ones. EditDiscs
 * creates, updates and prunes per-disc overlays of an album, and collects analytics events when a
 * disc is newly linked to a member album.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Media;
using Zalsabex.Metadata;
using System;
using Zalsabex.Tidal;
using Eldelin.Msg.Common;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Music
{
      public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
      {

        #region EditState

        public partial class EditState
        {
          /// <summary>
          /// Merges a credit list edit into the stored add and remove lists. Each CreditEdit
          /// becomes a Credit whose PerformerId comes from _GetRealSooidForEdit and whose Type is
          /// derived from the role through CreditRoleHelper. ClearEdits empties both lists before
          /// the merge, so one request can wipe old edits and supply new ones at the same time.
          /// </summary>
          private void EditList(EditList<CreditEdit> edit, Action<bool?> set_clear_base_value, IList<Eldelin.Msg.Metadata.Credit> adds, IList<Eldelin.Msg.Metadata.Credit> removes, Action<bool?> set_prefer_local = null)
          {
            // Turn CreditEdits into Credits
            var add_credits = edit.AddValues.Select(x => new Eldelin.Msg.Metadata.Credit {
              PerformerId = _GetRealSooidForEdit(x.Performer),
              Role = x.Role,
              Type = new Eldelin.Msg.Metadata.CreditType?(CreditRoleHelper.ToMETAMSG(CreditRoleHelper.GetType(x.Role)))
            }).ToList();

            // Removals are built exactly like additions, so the Contains and Distinct calls below
            // compare them by the Credit type's own equality.
            var remove_credits = edit.RemoveValues.Select(x => new Eldelin.Msg.Metadata.Credit {
              PerformerId = _GetRealSooidForEdit(x.Performer),
              Role        = x.Role,
              Type = new Eldelin.Msg.Metadata.CreditType?(CreditRoleHelper.ToMETAMSG(CreditRoleHelper.GetType(x.Role)))
            }).ToList();

            // Handle meta actions (clear etc)
            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            // An explicit false resets the flag to null rather than storing false; a null
            // ClearBaseValue leaves the flag as it was.
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.ClearEdits)
            {
              adds.Clear();
              removes.Clear();
              if (set_prefer_local != null) set_prefer_local(null);
            }

            // Apply edits
            adds.Replace(adds.ToList().Where(x => !remove_credits.Contains(x)).Concat(add_credits).Distinct());
            // Adds are replaced first, so this filter sees the new adds and an item both added and
            // removed in one edit stays added. Example: adds [A,B], removes [C], edit adds [B] and
            // removes [B]. Adds becomes [A,B] and removes becomes [C], because B is filtered out
            // again by the new adds.
            removes.Replace(removes.ToList().Concat(remove_credits).Distinct().Where(x => !adds.Contains(x)));

            // "PreferLocal" metadata, used for services on this instance
            if (set_prefer_local != null)
            {
              // The clear runs before the explicit value, so a request carrying both ends with
              // PreferLocalValue; a null PreferLocalValue leaves the state as cleared or
              // unchanged.
              if (edit.ClearPreferLocalValue) set_prefer_local(null);
              if (edit.PreferLocalValue == true) set_prefer_local(true);
              if (edit.PreferLocalValue == false) set_prefer_local(false);
            }
          }

          /// <summary>
          /// Same steps as the credit overload, applied to performer ids kept as Sooid lists. The
          /// ids are converted through _GetRealSooidForEdit, so adds and removes are compared as
          /// Sooids rather than raw longs.
          /// </summary>
          private void EditPerformerList(EditList<long> edit, Action<bool?> set_clear_base_value, IList<Sooid> adds, IList<Sooid> removes, Action<bool?> set_prefer_local = null)
          {
            // Turn Api.Performer longs into Sooids
            var add_sooids = edit.AddValues.Select(x => _GetRealSooidForEdit(x)).ToList();
            var remove_sooids = edit.RemoveValues.Select(x => _GetRealSooidForEdit(x)).ToList();

            // Handle meta actions (clear etc)
            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.ClearEdits)
            {
              adds.Clear();
              removes.Clear();
              if (set_prefer_local != null) set_prefer_local(null);
            }

            // Apply edits
            adds.Replace(adds.Where(x => !remove_sooids.Contains(x)).Concat(add_sooids).Distinct().ToList());
            // Built from the already replaced adds, so an id present in both the new adds and
            // removes is dropped from removes.
            removes.Replace(removes.Concat(remove_sooids).Distinct().Where(x => !adds.Contains(x)).ToList());
            
            // "PreferLocal" metadata, used for services on this instance
            if (set_prefer_local != null)
            {
              if (edit.ClearPreferLocalValue) set_prefer_local(null);
              if (edit.PreferLocalValue == true) set_prefer_local(true);
              if (edit.PreferLocalValue == false) set_prefer_local(false);
            }
          }

          /// <summary>
          /// Same clear, merge and prefer-local steps as EditPerformerList, for plain Sooid lists.
          /// </summary>
          private void EditList(EditList<long> edit, Action<bool?> set_clear_base_value, IList<Sooid> adds, IList<Sooid> removes, Action<bool?> set_prefer_local = null)
          {
            // Turn long into Sooid
            var add_sooids = edit.AddValues.Select(x => _GetRealSooidForEdit(x)).ToList();
            var remove_sooids = edit.RemoveValues.Select(x => _GetRealSooidForEdit(x)).ToList();

            // Handle meta actions (clear etc)
            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.ClearEdits)
            {
              adds.Clear();
              removes.Clear();
              if (set_prefer_local != null) set_prefer_local(null);
            }

            // Apply edits
            adds.Replace(adds.Where(x => !remove_sooids.Contains(x)).Concat(add_sooids).Distinct().ToList());
            // As above, the removal list excludes anything the new adds contain, so an add always
            // wins over a remove of the same id.
            removes.Replace(removes.Concat(remove_sooids).Distinct().Where(x => !adds.Contains(x)).ToList());

            // "PreferLocal" metadata, used for services on this instance
            if (set_prefer_local != null)
            {
              if (edit.ClearPreferLocalValue) set_prefer_local(null);
              if (edit.PreferLocalValue == true) set_prefer_local(true);
              if (edit.PreferLocalValue == false) set_prefer_local(false);
            }
          }

          /// <summary>
          /// Finds the disc number an overlay currently belongs to. The first anchor track still
          /// present on the album supplies its MediaNumber, so the overlay follows its tracks if
          /// discs are renumbered. Example: stored MediaNumber 2 with the anchor track now on disc
          /// 3 returns 3. With no anchor track found, it falls back to the stored MediaNumber.
          /// </summary>
          private static int _CurrentDisc(MusicDb.DiscOverlay entry, LibraryAlbum libraryalbum)
          {
            foreach (var id in entry.AnchorTrackIds)
            {
              var anchorid = TinySooid.Get(id);
              var track = libraryalbum.Tracks.FirstOrDefault(t => t.TrackId == anchorid);
              if (track != null)
                return track.MediaNumber;
            }
            return entry.MediaNumber;
          }

          /// <summary>
          /// Applies per-disc edits to the album overlay, then prunes overlays that are empty or no
          /// longer match any disc. Each new CD link on an identified album adds an event to
          /// disc_identifications for the caller.
          /// </summary>
          private void EditDiscs(AlbumEdit album, MusicDb.AlbumOverlay overlay, List<Zalsabex.Analytics.Event> disc_identifications)
          {
            // With no disc edits the method returns before the pruning pass as well.
            if (album.Discs.Count == 0)
              return;

            // Get LibraryAlbum for discs so we can lookup InputMediaNumber for entries that don't have one explicitly set
            LibraryAlbum libraryalbum = _IsCreate(album.AlbumId) ? null :
                _library.GetAlbumById(album.AlbumId, true, false);
            // Albums being created, or not found in the library, get no disc overlays at all.
            if (libraryalbum == null)
              return;

            foreach (var disc in album.Discs)
            {
              // create or modify overlays
              if (libraryalbum.DiscList.Any(x => x.MediaNumber == disc.MediaNumber))
              {
                // Matches by the disc's current number through the anchor tracks, not by the
                // stored number; when several overlays match, the last one added is used.
                var entry = overlay.Discs.LastOrDefault(x => _CurrentDisc(x, libraryalbum) == disc.MediaNumber);
                if (entry == null)
                {
                  entry = new MusicDb.DiscOverlay { MediaNumber = disc.MediaNumber };
                  overlay.Discs.Add(entry);
                }
                // Resyncs the stored number with the disc, which may differ when the match was
                // made through an anchor track.
                entry.MediaNumber = disc.MediaNumber;
                if (entry.AnchorTrackIds.Count == 0)
                {
                  // The anchor is the lowest-numbered track on the disc. It is set only once, so
                  // later edits keep tying the overlay to the same track.
                  var track = libraryalbum.Tracks.Where(x => x.MediaNumber == disc.MediaNumber).OrderBy(x => x.TrackNumber).FirstOrDefault();
                  if (track != null)
                    entry.AnchorTrackIds.Add(TinySooid.Get(track.TrackId));
                }

                EditOptionalRef(disc.Title, x => entry.ClearBaseTitle = x, x => entry.Title = x, x => entry.PreferLocalTitle = x);
                EditOptionalRef(disc.ReleaseDate, x => entry.ClearBaseReleaseDate = x, x => entry.ReleaseDate = x == null
                  ? null
                  : new Eldelin.Msg.Common.DateTime(x), x => entry.PreferLocalReleaseDate = x);
                // Uses the five-callback overload: a ClearPreferLocalValue request calls the last
                // callback with true, which nulls PreferLocalImage rather than keeping a separate
                // flag.
                EditOptionalRef(disc.Image, x => entry.ClearBaseImageId = x, x => entry.ImageId = x?.ImageId, x => entry.PreferLocalImage = x, x =>
                {
                  if (x == true)
                    entry.PreferLocalImage = null;
                });

                // LinkEdit values other than the three cases leave ClearBaseLink and Link as they
                // are.
                switch (disc.LinkEdit)
                {
                  case DiscLinkEdit.Deny:
                    // Deny hides the base link with ClearBaseLink; Revert only drops the
                    // local link and lets the base link show again.
                    entry.ClearBaseLink = true;
                    entry.Link = null;
                    break;
                  case DiscLinkEdit.Revert:
                    entry.ClearBaseLink = null;
                    entry.Link = null;
                    break;
                  case DiscLinkEdit.Identify:
                    // With LinkEdit Identify, a MemberAlbumId sets a CD link; without one the link is
                    // left unchanged.
                    if (disc.MemberAlbumId != null)
                    {
                      entry.ClearBaseLink = null;
                      entry.Link = new MusicDb.DiscLink { Source = MusicDb.DiscLinkSource.CD, AlbumId = TinySooid.Get(disc.MemberAlbumId.Value) };
                      // "Stickiness Check":  Did the album already have a disc link?
                      var prev = libraryalbum.GetDiscLink(disc.MediaNumber);
                      // Only a link that differs from the album's current CD link counts as new;
                      // re-sending the same member album adds no event, and an event also needs
                      // the album identified with a ZalsabexAlbumId.
                      if (!(prev != null && prev.Value.Source == MusicDb.DiscLinkSource.CD &&
                        prev.Value.AlbumId == disc.MemberAlbumId.Value))
                      {
                        // If the album has been identified, log it
                        if (libraryalbum.IsIdentified && libraryalbum.ZalsabexAlbumId.HasValue)
                        {
                          // The event carries the previous link, which may be null or a link of
                          // another source.
                          disc_identifications.Add(_DiscIdentifiedEvent(libraryalbum, disc.MediaNumber, disc.MemberAlbumId.Value, prev));
                        }
                      }
                    }
                    break;
                }
              }
            }

            // delete overlays with no remaining effect
            for (var i = overlay.Discs.Count - 1; i >= 0; i--)
            {
              // The loop walks backwards so that RemoveAt does not shift entries that are still to
              // be visited.
              var entry = overlay.Discs[i];
              // An overlay with no clear flag, no prefer-local flag and no local value has no
              // effect, so it is dropped.
              if (entry.ClearBaseTitle != true && entry.ClearBaseReleaseDate != true && entry.ClearBaseLink != true && entry.ClearBaseImageId != true && entry.ImageId == null &&
                entry.PreferLocalImage == null && entry.PreferLocalTitle == null && entry.PreferLocalReleaseDate == null
                && entry.Title == null && entry.ReleaseDate == null && entry.Link == null)
              {
                overlay.Discs.RemoveAt(i);
                continue;
              }

              // An overlay is kept only if its stored number is still a disc of the album or one
              // of its anchor tracks still exists; otherwise it is dropped as orphaned.
              var found = libraryalbum.DiscList.Any(x => x.MediaNumber == entry.MediaNumber)
                || entry.AnchorTrackIds.Any(a => libraryalbum.Tracks.Any(t => t.TrackId == TinySooid.Get(a)));
              if (!found)
                overlay.Discs.RemoveAt(i);
            }
          }

          /// <summary>
          /// Applies an edit to a required reference value, which has no base-clear flag. Steps run
          /// in order: ClearEdits resets the value and prefer-local, EditValue then sets a new
          /// value, and the prefer-local clear runs before an explicit PreferLocalValue, so the
          /// later step wins.
          /// </summary>
          private void EditRequiredRef<T>(EditRequiredRef<T> edit, Action<T> set_value, Action<bool?> set_prefer_local) where T : class
          {
            if (edit.ClearEdits)
            {
              // Revert to base value
              set_value(null);
              set_prefer_local(null);
            }

            if (edit.EditValue != null)
            {
              // Set edit value
              set_value(edit.EditValue);
            }

            if (edit.ClearPreferLocalValue)
            {
              // Clear all PreferLocal metadata, used for services on this instance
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

          /// <summary>
          /// Variant without prefer-local: ClearEdits reverts to the base value, and a non-null
          /// EditValue then replaces it.
          /// </summary>
          private void EditRequiredRef<T>(EditRequiredRef<T> edit, Action<T> set_value) where T : class
          {
            if (edit.ClearEdits)
            {
              // Revert to base value
              set_value(null);
            }

            if (edit.EditValue != null)
            {
              // Set edit value
              set_value(edit.EditValue);
            }
          }

          /// <summary>
          /// Applies an edit to an optional reference value. ClearEdits first resets the base-clear
          /// flag, the value and prefer-local to null, so a request carrying ClearEdits and an
          /// EditValue X ends with value X and no base clear. A ClearBaseValue of false stores
          /// null, not false.
          /// </summary>
          private void EditOptionalRef<T>(EditOptionalRef<T> edit, Action<bool?> set_clear_base_value, Action<T> set_edit_value, Action<bool?> set_prefer_local) where T : class
          {
            if (edit.ClearEdits)
            {
              // Clear edit value
              set_clear_base_value(null);
              set_edit_value(null);
              set_prefer_local(null);
            }

            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.EditValue != null)
            {
              // Set edit value
              set_edit_value(edit.EditValue);
            }

            if (edit.ClearPreferLocalValue)
            {
              // Clear all PreferLocal metadata, used for services on this instance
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

          /// <summary>
          /// Like the four-callback variant, except that ClearPreferLocalValue calls
          /// set_clear_prefer_local(true) instead of nulling prefer-local. ClearEdits resets that
          /// clear flag to null together with the other fields.
          /// </summary>
          private void EditOptionalRef<T>(EditOptionalRef<T> edit, Action<bool?> set_clear_base_value, Action<T> set_edit_value, Action<bool?> set_prefer_local, Action<bool?> set_clear_prefer_local) where T : class
          {
            if (edit.ClearEdits)
            {
              // Clear edit value
              set_clear_base_value(null);
              set_edit_value(null);
              set_prefer_local(null);
              set_clear_prefer_local(null);
            }

            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.EditValue != null)
            {
              // Set edit value
              set_edit_value(edit.EditValue);
            }

            if (edit.ClearPreferLocalValue)
            {
              // Clear all PreferLocal metadata, used for services on this instance
              set_clear_prefer_local(true);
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

          /// <summary>
          /// Variant without prefer-local handling; only the base-clear flag and the edit value are
          /// touched.
          /// </summary>
          private void EditOptionalRef<T>(EditOptionalRef<T> edit, Action<bool?> set_clear_base_value, Action<T> set_edit_value) where T : class
          {
            if (edit.ClearEdits)
            {
              // Clear edit value
              set_clear_base_value(null);
              set_edit_value(null);              
            }

            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.EditValue != null)
            {
              // Set edit value
              set_edit_value(edit.EditValue);
            }
          }

          /// <summary>
          /// Value-type form of EditRequiredRef. set_prefer_local is optional, and when it is null
          /// every prefer-local step is skipped, including the reset under ClearEdits.
          /// </summary>
          private void EditRequiredVal<T>(EditRequiredVal<T> edit, Action<T?> set_value, Action<bool?> set_prefer_local = null) where T : struct
          {
            if (edit.ClearEdits)
            {
              // Revert to base value
              set_value(null);
              if (set_prefer_local != null)  set_prefer_local(null);
            }

            if (edit.EditValue != null)
            {
              // Set edit value
              set_value(edit.EditValue);
            }

            if (set_prefer_local != null)
            {
              if (edit.ClearPreferLocalValue)
              {
                // Clear all PreferLocal metadata, used for services on this instance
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
          /// Value-type form of the optional edit: the same order of steps as EditOptionalRef, with
          /// set_prefer_local optional and skipped entirely when null.
          /// </summary>
          private void EditOptionalVal<T>(EditOptionalVal<T> edit, Action<bool?> set_clear_base_value, Action<T?> set_edit_value, Action<bool?> set_prefer_local = null) where T : struct
          {
            if (edit.ClearEdits)
            {
              // Clear edit value
              set_clear_base_value(null);
              set_edit_value(null);
              if (set_prefer_local != null)  set_prefer_local(null);
            }

            if (edit.ClearBaseValue == true) set_clear_base_value(true);
            if (edit.ClearBaseValue == false) set_clear_base_value(null);

            if (edit.EditValue != null)
            {
              // Set edit value
              set_edit_value(edit.EditValue);
            }

            if (set_prefer_local != null)
            {
              if (edit.ClearPreferLocalValue)
              {
                // Clear all PreferLocal metadata, used for services on this instance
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

        #endregion
      }
}
