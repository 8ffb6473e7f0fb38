/*
 * Holds an album browser's filter and sort state as a list of focus units, each with a value and a
 * "+" or "-" sign, plus ordering and match-mode fields, and converts that state to and from
 * AlbumQueryCriteria. The criteria constructor expands each criteria list and flag into units.
 * ToQueryCriteria reverses this by selecting units by exact runtime type and sign and copying the
 * ordering fields back. Cloning and bookmarks both use that round trip; bookmarks add an
 * asynchronous serialize or deserialize call on the broker's library and a base64 step. The other
 * members let callers read, add, count, find, remove and clear units, change ordering and match
 * modes, and learn which kind of jump the current ordering allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Album-specific filter rule set. Adds album ordering, sort-for-VA, and the
    /// album-specific primitive units on top of the shared BrowserFocus shape.
    /// </summary>
    public class AlbumFocus : BrowserFocus, IJumpTo
    {
        /// <summary>
        /// Create an empty focus with a fresh random seed.
        /// </summary>
        public AlbumFocus ()
        {
            // The mask keeps only the low 31 bits of the tick count, so the value lies between 0
            // and 2147483647 and fits a non-negative int. Without it, Convert.ToInt32 on a long
            // above int.MaxValue would throw OverflowException, and current tick counts are far
            // above that. The other fields start at their declared defaults: ascending direction,
            // labels mode Or, and the zero value of each remaining enum.
            _order_random_seed = Convert.ToInt32 (DateTime.UtcNow.Ticks & 0x7FFFFFFF);
        }

        /// <summary>
        /// Create an album focus from existing query criteria.
        /// </summary>
        /// <param name="c">Query criteria to convert into focus units.</param>
        public AlbumFocus (AlbumQueryCriteria c) : this ()
        {
            // Chaining to this() first generates a time-based seed, which the assignment of
            // RandomSeed a few lines down then replaces. A focus built from criteria therefore
            // keeps the criteria's seed, so a clone or a restored bookmark reproduces the same
            // random order rather than a new shuffle.
            _order = c.Ordering.Ordering;
            _direction = c.Ordering.Direction;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            _order_random_seed = c.Ordering.RandomSeed;
            _sort_va_by_album_title = c.Ordering.OrderVariousArtistsByAlbumTitle;
            // Each required tag becomes its own unit signed "+". No duplicate check is made at
            // this point, so a tag listed twice yields two units. ToQueryCriteria later splits
            // units back into require and exclude lists by this sign.
            foreach (TagLite tl_1 in c.RequireTags) {
                Add (new TagFocusUnit (tl_1) {
            Parent = this,
                    PlusMinus = "+"
                });
            }
            // Excluded tags use the same unit type with sign "-". The two loops differ only in the
            // sign, which is the sole thing that keeps a tag unit on the exclude side when the
            // focus is turned back into criteria.
            foreach (TagLite tl_2 in c.ExcludeTags) {
                Add (new TagFocusUnit (tl_2) {
            Parent = this,
                    PlusMinus = "-"
                });
            }
            // Label units take their string through the Value initializer instead of a constructor
            // argument. The Parent and sign are set the same way as for tags.
            foreach (String str1 in c.RequireLabels) {
                Add (new LabelFocusUnit () {
            Parent = this,
                    Value = str1,
                    PlusMinus = "+"
                });
            }
            // Excluded labels become "-" units; they are read back by the LabelFocusUnit query in
            // ToQueryCriteria.
            foreach (String str2 in c.ExcludeLabels) {
                Add (new LabelFocusUnit () {
            Parent = this,
                    Value = str2,
                    PlusMinus = "-"
                });
            }
            // Locations follow the tag pattern: the Location object goes to the unit constructor
            // and the sign marks require or exclude.
            foreach (Location l1 in c.RequireLocations) {
                Add (new LocationFocusUnit (l1) {
            Parent = this,
                    PlusMinus = "+"
                });
            }
            foreach (Location l2 in c.ExcludeLocations) {
                Add (new LocationFocusUnit (l2) {
            Parent = this,
                    PlusMinus = "-"
                });
            }
            // Only one of the two genre forms is read. When localized names are enabled, the
            // GenreLite object lists are used and the string lists RequireGenres and ExcludeGenres
            // are ignored; otherwise the reverse holds. The setting is read when this constructor
            // runs, so the same criteria can give different units under different library
            // settings.
            if (RootBase.Instance.Broker.Library.IsLocalizedNamesEnabled) {
                foreach (GenreLite g1 in c.RequireGenreObjects) {
                    Add (new GenreLiteFocusUnit (g1) {
            Parent = this,
                        PlusMinus = "+"
                    });
                }
                // Excluded genre objects get sign "-" and come back out through the
                // GenreLiteFocusUnit queries.
                foreach (GenreLite g2 in c.ExcludeGenreObjects) {
                    Add (new GenreLiteFocusUnit (g2) {
            Parent = this,
                        PlusMinus = "-"
                    });
                }
            } else {
                // With localized names off, genres are plain strings held in GenreFocusUnit, a
                // different type from GenreLiteFocusUnit. The exact-type filters in
                // ToQueryCriteria keep the two kinds apart.
                foreach (String str3 in c.RequireGenres) {
                    Add (new GenreFocusUnit () {
            Parent = this,
                        Value = str3,
                        PlusMinus = "+"
                    });
                }
                foreach (String str4 in c.ExcludeGenres) {
                    Add (new GenreFocusUnit () {
            Parent = this,
                        Value = str4,
                        PlusMinus = "-"
                    });
                }
            }
            // Set-valued filters do not get one unit per value. The whole list is handed to a
            // single unit of each sign. For example, RequireTypes holding two album types goes to
            // the "+" AlbumTypesFocusUnit, and ToQueryCriteria flattens it back through GetAll.
            GetNoAdd<AlbumTypesFocusUnit> ("+").Add (c.RequireTypes);
            GetNoAdd<AlbumTypesFocusUnit> ("-").Add (c.ExcludeTypes);
            GetNoAdd<AlbumMainImageSizesFocusUnit> ("+").Add (c.RequireMainImageSizes);
            GetNoAdd<AlbumMainImageSizesFocusUnit> ("-").Add (c.ExcludeMainImageSizes);
            // Sample rates, bits per sample, channel layouts and file formats below use the same
            // one-unit-per-sign pattern as the album types and image sizes above.
            GetNoAdd<SampleRatesFocusUnit> ("+").Add (c.RequireSampleRates);
            GetNoAdd<SampleRatesFocusUnit> ("-").Add (c.ExcludeSampleRates);
            GetNoAdd<BitsPerSampleFocusUnit> ("+").Add (c.RequireBitsPerSample);
            GetNoAdd<BitsPerSampleFocusUnit> ("-").Add (c.ExcludeBitsPerSample);
            GetNoAdd<ChannelLayoutFocusUnit> ("+").Add (c.RequireChannelLayout);
            GetNoAdd<ChannelLayoutFocusUnit> ("-").Add (c.ExcludeChannelLayout);
            GetNoAdd<FileFormatsFocusUnit> ("+").Add (c.RequireFileFormats);
            GetNoAdd<FileFormatsFocusUnit> ("-").Add (c.ExcludeFileFormats);
            // The five match modes are plain fields, not units. They are copied straight through
            // here and copied straight back in ToQueryCriteria.
            _labels_mode = c.LabelsMode;
            _genres_mode = c.GenresMode;
            _performer_mode = c.PerformersMode;
            _composer_mode = c.ComposersMode;
            _production_mode = c.ProductionMode;
            // Performers, production credits and composers all carry a PerformerLite, but each
            // role uses its own unit type. ToQueryCriteria tells the roles apart only by that
            // exact type, so a performer added as a composer unit comes back in the composer
            // lists.
            foreach (PerformerLite pl1 in c.RequirePerformers) {
                Add (new AlbumPerformerFocusUnit (pl1) {
            Parent = this,
                    PlusMinus = "+"
                });
            }
            foreach (PerformerLite pl2 in c.ExcludePerformers) {
                Add (new AlbumPerformerFocusUnit (pl2) {
            Parent = this,
                    PlusMinus = "-"
                });
            }
            // Production credits use ProductionFocusUnit, which is matched separately from the
            // performer and composer units.
            foreach (PerformerLite pl3 in c.RequireProduction) {
                Add (new ProductionFocusUnit (pl3) {
            Parent = this,
                    PlusMinus = "+"
                });
            }
            foreach (PerformerLite pl4 in c.ExcludeProduction) {
                Add (new ProductionFocusUnit (pl4) {
            Parent = this,
                    PlusMinus = "-"
                });
            }
            // Composer rules use AlbumComposerFocusUnit, with the same require and exclude signing
            // as the two roles above.
            foreach (PerformerLite pl5 in c.RequireComposers) {
                Add (new AlbumComposerFocusUnit (pl5) {
            Parent = this,
                    PlusMinus = "+"
                });
            }
            foreach (PerformerLite pl6 in c.ExcludeComposers) {
                Add (new AlbumComposerFocusUnit (pl6) {
            Parent = this,
                    PlusMinus = "-"
                });
            }
            // Similar-album units get no sign. ToQueryCriteria collects them into SimilarToAlbums
            // whatever their PlusMinus holds.
            foreach (AlbumLite al1 in c.SimilarToAlbums) {
                Add (new SimilarAlbumFocusUnit (al1) {
            Parent = this
                });
            }
            // Tri-state flag pattern used for every boolean pair below: Value 1 marks the filter
            // as active and the sign gives its direction. Because of the else-if, when both
            // RequireIsFavorite and ExcludeIsFavorite are true only the "+" branch runs. When
            // neither is true the unit is left as it is. ToQueryCriteria reverses this by testing
            // Value != 0 and the sign.
            if (c.RequireIsFavorite) {
                Get<AlbumFavoritesFocusUnit> ().Value = 1;
                Get<AlbumFavoritesFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsFavorite) {
                Get<AlbumFavoritesFocusUnit> ().Value = 1;
                Get<AlbumFavoritesFocusUnit> ().PlusMinus = "-";
            }
            // Back-cover flag: require is checked first, so a criteria object with both flags set
            // comes back from ToQueryCriteria as require only.
            if (c.RequireHasBackCover) {
                Get<BackCoverFocusUnit> ().Value = 1;
                Get<BackCoverFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasBackCover) {
                Get<BackCoverFocusUnit> ().Value = 1;
                Get<BackCoverFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasAdditionalImages) {
                Get<AdditionalImagesFocusUnit> ().Value = 1;
                Get<AdditionalImagesFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasAdditionalImages) {
                Get<AdditionalImagesFocusUnit> ().Value = 1;
                Get<AdditionalImagesFocusUnit> ().PlusMinus = "-";
            }
            // Liner notes, PDF, genres, identification, date and main image follow the same
            // require-first pattern.
            if (c.RequireHasLinerNotes) {
                Get<LinerNotesFocusUnit> ().Value = 1;
                Get<LinerNotesFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasLinerNotes) {
                Get<LinerNotesFocusUnit> ().Value = 1;
                Get<LinerNotesFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasPdf) {
                Get<PdfFocusUnit> ().Value = 1;
                Get<PdfFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasPdf) {
                Get<PdfFocusUnit> ().Value = 1;
                Get<PdfFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasGenres) {
                Get<HasGenresFocusUnit> ().Value = 1;
                Get<HasGenresFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasGenres) {
                Get<HasGenresFocusUnit> ().Value = 1;
                Get<HasGenresFocusUnit> ().PlusMinus = "-";
            }
            // The identified flag goes into IdentifiedFocusUnit and is read back later in
            // ToQueryCriteria, after the rating and VA sort-key steps.
            if (c.RequireIsIdentified) {
                Get<IdentifiedFocusUnit> ().Value = 1;
                Get<IdentifiedFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsIdentified) {
                Get<IdentifiedFocusUnit> ().Value = 1;
                Get<IdentifiedFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasDate) {
                Get<HasDateFocusUnit> ().Value = 1;
                Get<HasDateFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasDate) {
                Get<HasDateFocusUnit> ().Value = 1;
                Get<HasDateFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasMainImage) {
                Get<HasMainImageFocusUnit> ().Value = 1;
                Get<HasMainImageFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasMainImage) {
                Get<HasMainImageFocusUnit> ().Value = 1;
                Get<HasMainImageFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireHasCorruptTracks) {
                Get<CorruptFocusUnit> ().Value = 1;
                Get<CorruptFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeHasCorruptTracks) {
                Get<CorruptFocusUnit> ().Value = 1;
                Get<CorruptFocusUnit> ().PlusMinus = "-";
            }
            // The banned flag can be required as well as excluded; with both set, only the "+"
            // case takes effect.
            if (c.RequireIsBanned) {
                Get<AlbumBansFocusUnit> ().Value = 1;
                Get<AlbumBansFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsBanned) {
                Get<AlbumBansFocusUnit> ().Value = 1;
                Get<AlbumBansFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireIsPick) {
                Get<AlbumPicksFocusUnit> ().Value = 1;
                Get<AlbumPicksFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsPick) {
                Get<AlbumPicksFocusUnit> ().Value = 1;
                Get<AlbumPicksFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireIsExportSupported) {
                Get<ExportableFocusUnit> ().Value = 1;
                Get<ExportableFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsExportSupported) {
                Get<ExportableFocusUnit> ().Value = 1;
                Get<ExportableFocusUnit> ().PlusMinus = "-";
            }
            // The live, MQA, bootleg and compilation flags each have their own unit type and the
            // same one-of-two behavior.
            if (c.RequireIsLive) {
                Get<LiveFocusUnit> ().Value = 1;
                Get<LiveFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsLive) {
                Get<LiveFocusUnit> ().Value = 1;
                Get<LiveFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireIsMQA) {
                Get<MQAFocusUnit> ().Value = 1;
                Get<MQAFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsMQA) {
                Get<MQAFocusUnit> ().Value = 1;
                Get<MQAFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireIsBootleg) {
                Get<BootlegFocusUnit> ().Value = 1;
                Get<BootlegFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsBootleg) {
                Get<BootlegFocusUnit> ().Value = 1;
                Get<BootlegFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireIsCompilation) {
                Get<CompilationFocusUnit> ().Value = 1;
                Get<CompilationFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeIsCompilation) {
                Get<CompilationFocusUnit> ().Value = 1;
                Get<CompilationFocusUnit> ().PlusMinus = "-";
            }
            // Multiple-formats and contiguous-tracks flags finish the paired booleans.
            if (c.RequireMultipleFileFormats) {
                Get<MultipleFormatsFocusUnit> ().Value = 1;
                Get<MultipleFormatsFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeMultipleFileFormats) {
                Get<MultipleFormatsFocusUnit> ().Value = 1;
                Get<MultipleFormatsFocusUnit> ().PlusMinus = "-";
            }
            if (c.RequireContiguousTracks) {
                Get<ContiguousTracksFocusUnit> ().Value = 1;
                Get<ContiguousTracksFocusUnit> ().PlusMinus = "+";
            } else
            if (c.ExcludeContiguousTracks) {
                Get<ContiguousTracksFocusUnit> ().Value = 1;
                Get<ContiguousTracksFocusUnit> ().PlusMinus = "-";
            }
            // The hidden and duplicate options have a single flag each, so they are always signed
            // "+". They are separate ifs, so also-hidden and only-hidden can both be on at once.
            // ToQueryCriteria reads these three back by Value alone and ignores the sign.
            if (c.IncludeHidden) {
                Get<AlsoHiddenFocusUnit> ().Value = 1;
                Get<AlsoHiddenFocusUnit> ().PlusMinus = "+";
            }
            if (c.RequireHidden) {
                Get<OnlyHiddenFocusUnit> ().Value = 1;
                Get<OnlyHiddenFocusUnit> ().PlusMinus = "+";
            }
            if (c.RequireDuplicates) {
                Get<DuplicatesFocusUnit> ().Value = 1;
                Get<DuplicatesFocusUnit> ().PlusMinus = "+";
            }
            // Ratings are not mapped field by field here. Both rating lists go to the rating
            // unit's LoadFrom, and ToQueryCriteria gets them back through that unit's Populate.
            GetNoAdd<RatingFocusUnit> ().LoadFrom (c.RequireRatings, c.ExcludeRatings);
            // The various-artists sort key sits apart from the ordering fields copied at the top.
            // Only the field matters, not where the copy happens.
            _sortva = c.Ordering.VariousArtistsSortKey;
            // Count bounds are nullable and each end is copied only when present, so an open range
            // stays open. For example, MinTrackCount 10 with MaxTrackCount null sets only Min on
            // the track-count unit, and ToQueryCriteria sends back Min 10 with no maximum.
            if (c.MinImageCount.HasValue) {
                Get<ImageCountFocusUnit> ().Min = c.MinImageCount.Value;
            }
            if (c.MaxImageCount.HasValue) {
                Get<ImageCountFocusUnit> ().Max = c.MaxImageCount.Value;
            }
            if (c.MinTrackCount.HasValue) {
                Get<TrackCountFocusUnit> ().Min = c.MinTrackCount.Value;
            }
            if (c.MaxTrackCount.HasValue) {
                Get<TrackCountFocusUnit> ().Max = c.MaxTrackCount.Value;
            }
            if (c.MinMediaCount.HasValue) {
                Get<MediaCountFocusUnit> ().Min = c.MinMediaCount.Value;
            }
            if (c.MaxMediaCount.HasValue) {
                Get<MediaCountFocusUnit> ().Max = c.MaxMediaCount.Value;
            }
            // The lossy bit-rate range follows the same nullable-bounds pattern as the counts.
            if (c.MinLossyBitRate.HasValue) {
                Get<BitRateFocusUnit> ().Min = c.MinLossyBitRate.Value;
            }
            if (c.MaxLossyBitRate.HasValue) {
                Get<BitRateFocusUnit> ().Max = c.MaxLossyBitRate.Value;
            }
            // Release dates are reduced to their year and any month or day is dropped. For
            // example, a MinDate in 1985 becomes Min 1985 here, and ToQueryCriteria turns it back
            // into NullDate(1985, 0, 0), not the original date.
            if (c.MinDate != null) {
                Get<YearFocusUnit> ().Min = c.MinDate.Year;
            }
            if (c.MaxDate != null) {
                Get<YearFocusUnit> ().Max = c.MaxDate.Year;
            }
            // An inverted date range is stored as the "-" sign on the year unit. ToQueryCriteria
            // turns that sign back into InvertDateRange.
            if (c.InvertDateRange) {
                Get<YearFocusUnit> ().PlusMinus = "-";
            }
            // Import dates are kept whole rather than cut down to a year, so they survive the
            // round trip unchanged.
            if (c.MinImportDate != null) {
                Get<ImportDateFocusUnit> ().Min = c.MinImportDate;
            }
            if (c.MaxImportDate != null) {
                Get<ImportDateFocusUnit> ().Max = c.MaxImportDate;
            }
            if (c.InvertImportDateRange) {
                Get<ImportDateFocusUnit> ().PlusMinus = "-";
            }
            // The require and exclude "last N days" checks are separate ifs on the same unit type,
            // and the exclude block runs second. The day count goes into Value, so a count of 0 is
            // indistinguishable from unset once ToQueryCriteria tests Value != 0.
            if (c.RequirePlayedInLastNDays.HasValue) {
                Get<PlayedInTheLastDaysFocusUnit> ().Value = c.RequirePlayedInLastNDays.Value;
                Get<PlayedInTheLastDaysFocusUnit> ().PlusMinus = "+";
            }
            if (c.ExcludePlayedInLastNDays.HasValue) {
                Get<PlayedInTheLastDaysFocusUnit> ().Value = c.ExcludePlayedInLastNDays.Value;
                Get<PlayedInTheLastDaysFocusUnit> ().PlusMinus = "-";
            }
            // The imported-in-last-N-days pair uses the same two independent ifs, with the exclude
            // values written after the require values.
            if (c.RequireImportedInLastNDays.HasValue) {
                Get<AddedInTheLastDaysFocusUnit> ().Value = c.RequireImportedInLastNDays.Value;
                Get<AddedInTheLastDaysFocusUnit> ().PlusMinus = "+";
            }
            if (c.ExcludeImportedInLastNDays.HasValue) {
                Get<AddedInTheLastDaysFocusUnit> ().Value = c.ExcludeImportedInLastNDays.Value;
                Get<AddedInTheLastDaysFocusUnit> ().PlusMinus = "-";
            }
            // Most-played N works the same way: Value holds N, and the sign chooses between
            // RequireInTheMostPlayedN and ExcludeInTheMostPlayedN when read back.
            if (c.RequireInTheMostPlayedN.HasValue) {
                Get<MostPlayedFocusUnit> ().Value = c.RequireInTheMostPlayedN.Value;
                Get<MostPlayedFocusUnit> ().PlusMinus = "+";
            }
            if (c.ExcludeInTheMostPlayedN.HasValue) {
                Get<MostPlayedFocusUnit> ().Value = c.ExcludeInTheMostPlayedN.Value;
                Get<MostPlayedFocusUnit> ().PlusMinus = "-";
            }
            // Only a non-null text filter is copied; a null filter leaves the filter unit
            // untouched.
            if (c.TextFilter != null) {
                Get<FilterFocusUnit> ().Value = c.TextFilter;
            }
        }

        /// <summary>
        /// Clone the current state through a query-criteria round trip.
        /// </summary>
        public object method_clone ()
        {
            // The clone has no shared units with this focus: every unit is rebuilt from the
            // criteria, and ordering, modes and random seed are carried over through the criteria
            // fields. Anything that ToQueryCriteria does not write, such as the availability unit,
            // is not carried over.
            return new AlbumFocus (ToQueryCriteria ());
        }

        /// <summary>
        /// Serialize to a bookmark payload (base64-encoded query criteria wrapped
        /// in a JSON dictionary). Calls back with null on serialization failure.
        /// </summary>
        public void method_save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
        {
            // The payload starts with a type marker so that a reader of the bookmark can tell
            // album focus data from other kinds before decoding it.
            JDictionary jdictionary = new JDictionary {
          {
            "type",
            "album"
          }
        };
            // Serialization is asynchronous through the broker's library. The dictionary is
            // captured by the delegate and completed only inside it, so cb may run after this
            // method returns, and callers must not expect the payload synchronously.
            RootBase.Instance.Broker.Library.SerializeAlbumQuery(ToQueryCriteria(), delegate (Result<byte[]> res) {
                if (res.IsSuccess) {
                    // The serialized bytes are stored as base64 text under "focusdata", the same
                    // key restore_from_bookmark reads, so the two methods must agree on it.
                    jdictionary ["focusdata"] = Convert.ToBase64String (res.Value);
                    cb (BrooJSON.Convert (jdictionary));
                } else {
                    // On a failed result, the caller receives null instead of a partial map
                    // without "focusdata".
                    cb (null);
                }
            });
        }

        /// <summary>
        /// Restore an album focus from a bookmark payload. Calls back with null
        /// if the data cannot be decoded.
        /// </summary>
        public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap d, Action<AlbumFocus> cb)
        {
            // Conversion, lookup and base64 decoding all run synchronously before the library
            // call. A map that does not convert to Dictionary<object, object>, a missing
            // "focusdata" key, or malformed base64 raises an exception here, before cb is invoked;
            // only a failed deserialization reaches cb as null.
            RootBase.Instance.Broker.Library.DeserializeAlbumQuery(Convert.FromBase64String((String)((Dictionary<object, object>)BrooJSON.Convert(d))["focusdata"]), delegate (Result<AlbumQueryCriteria> res) {
                // On success the criteria go through the criteria constructor, so the restored
                // focus keeps the saved random seed, and the localized-genre setting in force now
                // decides which genre form is rebuilt.
                cb (res.IsSuccess ? new AlbumFocus (res.Value) : null);
            });
        }

        /// <summary>
        /// Convert the focus state into concrete album query criteria.
        /// </summary>
        public AlbumQueryCriteria ToQueryCriteria ()
        {
            // A fresh criteria object is built on each call, so the caller may change it freely
            // without touching this focus.
            AlbumQueryCriteria albumQueryCriteria = new AlbumQueryCriteria();
            // Each list is built by matching exact runtime type, not "is", so a subclass of
            // TagFocusUnit would be left out, and then by sign. Units with any sign other than "+"
            // or "-" end up in neither list.
            albumQueryCriteria.RequireTags = new List<TagLite>(from x in _list
                                         where x.GetType() == typeof(TagFocusUnit) && x.PlusMinus == "+"
                                         select x into y
                                         select ((TagFocusUnit)y).Value);
            albumQueryCriteria.ExcludeTags = new List<TagLite>(from x in _list
                                         where x.GetType() == typeof(TagFocusUnit) && x.PlusMinus == "-"
                                         select x into y
                                         select ((TagFocusUnit)y).Value);
            albumQueryCriteria.RequireLabels = new List<string>(from x in _list
                                         where x.GetType() == typeof(LabelFocusUnit) && x.PlusMinus == "+"
                                         select x into y
                                         select ((LabelFocusUnit)y).Value);
            albumQueryCriteria.ExcludeLabels = new List<string>(from x in _list
                                         where x.GetType() == typeof(LabelFocusUnit) && x.PlusMinus == "-"
                                         select x into y
                                         select ((LabelFocusUnit)y).Value);
            albumQueryCriteria.RequireLocations = new List<Location>(from x in _list
                                         where x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "+"
                                         select x into y
                                         select ((LocationFocusUnit)y).Value);
            albumQueryCriteria.ExcludeLocations = new List<Location>(from x in _list
                                         where x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "-"
                                         select x into y
                                         select ((LocationFocusUnit)y).Value);
            // Both string genres and genre objects are written out. Whichever form the constructor
            // or the add methods created shows up, and the other list stays empty.
            albumQueryCriteria.RequireGenres = new List<string>(from x in _list
                                         where x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "+"
                                         select x into y
                                         select ((GenreFocusUnit)y).Value);
            albumQueryCriteria.ExcludeGenres = new List<string>(from x in _list
                                         where x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "-"
                                         select x into y
                                         select ((GenreFocusUnit)y).Value);
            albumQueryCriteria.RequireGenreObjects = new List<GenreLite>(from x in _list
                                         where x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "+"
                                         select x into y
                                         select ((GenreLiteFocusUnit)y).Value);
            albumQueryCriteria.ExcludeGenreObjects = new List<GenreLite>(from x in _list
                                         where x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "-"
                                         select x into y
                                         select ((GenreLiteFocusUnit)y).Value);
            // Set-valued units are flattened: every "+" SampleRatesFocusUnit contributes all of
            // its GetAll values. For example, one "+" unit holding 44100 and 96000 gives
            // RequireSampleRates [44100, 96000].
            albumQueryCriteria.RequireSampleRates = new List<int>((from x in _list
                                        where x.GetType() == typeof(SampleRatesFocusUnit) && x.PlusMinus == "+"
                                        select x into fu
                                        from s in ((SampleRatesFocusUnit)fu).GetAll()
                                        select s));
            albumQueryCriteria.ExcludeSampleRates = new List<int>((from x in _list
                                        where x.GetType() == typeof(SampleRatesFocusUnit) && x.PlusMinus == "-"
                                        select x into fu
                                        from s in ((SampleRatesFocusUnit)fu).GetAll()
                                        select s));
            albumQueryCriteria.RequireBitsPerSample = new List<int>((from x in _list
                                          where x.GetType() == typeof(BitsPerSampleFocusUnit) && x.PlusMinus == "+"
                                          select x into fu
                                          from s in ((BitsPerSampleFocusUnit)fu).GetAll()
                                          select s));
            albumQueryCriteria.ExcludeBitsPerSample = new List<int>((from x in _list
                                          where x.GetType() == typeof(BitsPerSampleFocusUnit) && x.PlusMinus == "-"
                                          select x into fu
                                          from s in ((BitsPerSampleFocusUnit)fu).GetAll()
                                          select s));
            // Channel layouts come out as strings, flattened from each unit of the matching sign.
            albumQueryCriteria.RequireChannelLayout = new List<string>((from x in _list
                                          where x.GetType() == typeof(ChannelLayoutFocusUnit) && x.PlusMinus == "+"
                                          select x into fu
                                          from s in ((ChannelLayoutFocusUnit)fu).GetAll()
                                          select s));
            albumQueryCriteria.ExcludeChannelLayout = new List<string>((from x in _list
                                          where x.GetType() == typeof(ChannelLayoutFocusUnit) && x.PlusMinus == "-"
                                          select x into fu
                                          from s in ((ChannelLayoutFocusUnit)fu).GetAll()
                                          select s));
            albumQueryCriteria.RequireFileFormats = new List<FileFormat>((from x in _list
                                           where x.GetType() == typeof(FileFormatsFocusUnit) && x.PlusMinus == "+"
                                           select x into fu
                                           from s in ((FileFormatsFocusUnit)fu).GetAll()
                                           select s));
            albumQueryCriteria.ExcludeFileFormats = new List<FileFormat>((from x in _list
                                           where x.GetType() == typeof(FileFormatsFocusUnit) && x.PlusMinus == "-"
                                           select x into fu
                                           from s in ((FileFormatsFocusUnit)fu).GetAll()
                                           select s));
            // Album types and main image sizes are flattened the same way as the audio properties
            // above.
            albumQueryCriteria.RequireTypes = new List<AlbumType>((from x in _list
                                       where x.GetType() == typeof(AlbumTypesFocusUnit) && x.PlusMinus == "+"
                                       select x into fu
                                       from s in ((AlbumTypesFocusUnit)fu).GetAll()
                                       select s));
            albumQueryCriteria.ExcludeTypes = new List<AlbumType>((from x in _list
                                       where x.GetType() == typeof(AlbumTypesFocusUnit) && x.PlusMinus == "-"
                                       select x into fu
                                       from s in ((AlbumTypesFocusUnit)fu).GetAll()
                                       select s));
            albumQueryCriteria.RequireMainImageSizes = new List<ImageSize>((from x in _list
                                               where x.GetType() == typeof(AlbumMainImageSizesFocusUnit) && x.PlusMinus == "+"
                                               select x into fu
                                               from s in ((AlbumMainImageSizesFocusUnit)fu).GetAll()
                                               select s));
            albumQueryCriteria.ExcludeMainImageSizes = new List<ImageSize>((from x in _list
                                               where x.GetType() == typeof(AlbumMainImageSizesFocusUnit) && x.PlusMinus == "-"
                                               select x into fu
                                               from s in ((AlbumMainImageSizesFocusUnit)fu).GetAll()
                                               select s));
            // The filter matches the exact role type, but the cast goes to the shared
            // PerformerLiteFocusUnit base to reach Value. The same cast serves the production and
            // composer lists below.
            albumQueryCriteria.RequirePerformers = new List<PerformerLite>(from x in _list
                                           where x.GetType() == typeof(AlbumPerformerFocusUnit) && x.PlusMinus == "+"
                                           select x into y
                                           select ((PerformerLiteFocusUnit)y).Value);
            albumQueryCriteria.ExcludePerformers = new List<PerformerLite>(from x in _list
                                           where x.GetType() == typeof(AlbumPerformerFocusUnit) && x.PlusMinus == "-"
                                           select x into y
                                           select ((PerformerLiteFocusUnit)y).Value);
            albumQueryCriteria.RequireProduction = new List<PerformerLite>(from x in _list
                                           where x.GetType() == typeof(ProductionFocusUnit) && x.PlusMinus == "+"
                                           select x into y
                                           select ((PerformerLiteFocusUnit)y).Value);
            albumQueryCriteria.ExcludeProduction = new List<PerformerLite>(from x in _list
                                           where x.GetType() == typeof(ProductionFocusUnit) && x.PlusMinus == "-"
                                           select x into y
                                           select ((PerformerLiteFocusUnit)y).Value);
            albumQueryCriteria.RequireComposers = new List<PerformerLite>(from x in _list
                                          where x.GetType() == typeof(AlbumComposerFocusUnit) && x.PlusMinus == "+"
                                          select x into y
                                          select ((PerformerLiteFocusUnit)y).Value);
            albumQueryCriteria.ExcludeComposers = new List<PerformerLite>(from x in _list
                                          where x.GetType() == typeof(AlbumComposerFocusUnit) && x.PlusMinus == "-"
                                          select x into y
                                          select ((PerformerLiteFocusUnit)y).Value);
            // Similar albums are collected with no sign test, matching the constructor, which
            // never signs them.
            albumQueryCriteria.SimilarToAlbums = new List<AlbumLite>(from x in _list
                                         where x.GetType() == typeof(SimilarAlbumFocusUnit)
                                         select x into y
                                         select ((SimilarAlbumFocusUnit)y).Value);
            // Modes come from the fields, which default to Or for labels and to the enum's zero
            // value for the others when no criteria set them.
            albumQueryCriteria.LabelsMode = _labels_mode;
            albumQueryCriteria.GenresMode = _genres_mode;
            albumQueryCriteria.PerformersMode = _performer_mode;
            albumQueryCriteria.ComposersMode = _composer_mode;
            albumQueryCriteria.ProductionMode = _production_mode;
            // A year of 0 means no bound. A set Min becomes the year with month and day 0, and a
            // set Max becomes 31 December of its year. For example, Min 1970 and Max 1979 give
            // NullDate(1970, 0, 0) and NullDate(1979, 12, 31).
            YearFocusUnit yearFocusUnit = GetNoAdd<YearFocusUnit>();
            if (yearFocusUnit.Min != 0) {
                albumQueryCriteria.MinDate = new NullDate (yearFocusUnit.Min, 0, 0);
            }
            if (yearFocusUnit.Max != 0) {
                albumQueryCriteria.MaxDate = new NullDate (yearFocusUnit.Max, 12, 31);
            }
            // The "-" sign on the year unit means the range is inverted, not excluded.
            if (yearFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.InvertDateRange = true;
            }
            // Import-date bounds are copied only when non-null; the "-" sign again turns into the
            // invert flag.
            ImportDateFocusUnit importDateFocusUnit = GetNoAdd<ImportDateFocusUnit>();
            if (importDateFocusUnit.Min != null) {
                albumQueryCriteria.MinImportDate = importDateFocusUnit.Min;
            }
            if (importDateFocusUnit.Max != null) {
                albumQueryCriteria.MaxImportDate = importDateFocusUnit.Max;
            }
            if (importDateFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.InvertImportDateRange = true;
            }
            // IntFocusUnit pattern used from here on: Value 0 means off, and a non-zero Value is
            // sent under the require or exclude field named by the sign. For example, Value 30
            // with sign "-" gives ExcludePlayedInLastNDays 30, and RequirePlayedInLastNDays stays
            // unset.
            IntFocusUnit intFocusUnit = GetNoAdd<PlayedInTheLastDaysFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequirePlayedInLastNDays = intFocusUnit.Value;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludePlayedInLastNDays = intFocusUnit.Value;
            }
            // For the flag units only whether Value is non-zero matters; the constructor stores 1,
            // but any non-zero value counts as on.
            intFocusUnit = GetNoAdd<BackCoverFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasBackCover = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasBackCover = true;
            }
            intFocusUnit = GetNoAdd<AdditionalImagesFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasAdditionalImages = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasAdditionalImages = true;
            }
            intFocusUnit = GetNoAdd<LinerNotesFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasLinerNotes = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasLinerNotes = true;
            }
            intFocusUnit = GetNoAdd<PdfFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasPdf = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasPdf = true;
            }
            intFocusUnit = GetNoAdd<HasGenresFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasGenres = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasGenres = true;
            }
            // The imported-recently unit sends its day count, not a boolean, under the signed
            // field.
            intFocusUnit = GetNoAdd<AddedInTheLastDaysFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireImportedInLastNDays = intFocusUnit.Value;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeImportedInLastNDays = intFocusUnit.Value;
            }
            // Most-played sends N itself under the require or exclude field.
            intFocusUnit = GetNoAdd<MostPlayedFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireInTheMostPlayedN = intFocusUnit.Value;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeInTheMostPlayedN = intFocusUnit.Value;
            }
            // Range units hold nullable bounds, and each bound is copied only when it has a value,
            // matching the constructor's HasValue checks.
            IntRangeFocusUnit intRangeFocusUnit = GetNoAdd<ImageCountFocusUnit>();
            if (intRangeFocusUnit.Min.HasValue) {
                albumQueryCriteria.MinImageCount = intRangeFocusUnit.Min.Value;
            }
            if (intRangeFocusUnit.Max.HasValue) {
                albumQueryCriteria.MaxImageCount = intRangeFocusUnit.Max.Value;
            }
            intRangeFocusUnit = GetNoAdd<TrackCountFocusUnit>();
            if (intRangeFocusUnit.Min.HasValue) {
                albumQueryCriteria.MinTrackCount = intRangeFocusUnit.Min.Value;
            }
            if (intRangeFocusUnit.Max.HasValue) {
                albumQueryCriteria.MaxTrackCount = intRangeFocusUnit.Max.Value;
            }
            // The bit-rate unit maps to the lossy bit-rate bounds.
            intRangeFocusUnit = GetNoAdd<BitRateFocusUnit>();
            if (intRangeFocusUnit.Min.HasValue) {
                albumQueryCriteria.MinLossyBitRate = intRangeFocusUnit.Min.Value;
            }
            if (intRangeFocusUnit.Max.HasValue) {
                albumQueryCriteria.MaxLossyBitRate = intRangeFocusUnit.Max.Value;
            }
            intRangeFocusUnit = GetNoAdd<MediaCountFocusUnit>();
            if (intRangeFocusUnit.Min.HasValue) {
                albumQueryCriteria.MinMediaCount = intRangeFocusUnit.Min.Value;
            }
            if (intRangeFocusUnit.Max.HasValue) {
                albumQueryCriteria.MaxMediaCount = intRangeFocusUnit.Max.Value;
            }
            // The rating unit fills the criteria's own RequireRatings and ExcludeRatings lists
            // rather than returning new ones.
            GetNoAdd<RatingFocusUnit>().Populate(albumQueryCriteria.RequireRatings, albumQueryCriteria.ExcludeRatings);
            albumQueryCriteria.Ordering.VariousArtistsSortKey = _sortva;
            // The flag units below are read in a different order from the one the constructor
            // writes them in; each one sets only its own fields, so the order does not change the
            // result.
            intFocusUnit = GetNoAdd<IdentifiedFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsIdentified = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsIdentified = true;
            }
            intFocusUnit = GetNoAdd<HasDateFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasDate = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasDate = true;
            }
            intFocusUnit = GetNoAdd<HasMainImageFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasMainImage = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasMainImage = true;
            }
            intFocusUnit = GetNoAdd<CorruptFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireHasCorruptTracks = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeHasCorruptTracks = true;
            }
            intFocusUnit = GetNoAdd<AlbumBansFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsBanned = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsBanned = true;
            }
            intFocusUnit = GetNoAdd<MultipleFormatsFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireMultipleFileFormats = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeMultipleFileFormats = true;
            }
            intFocusUnit = GetNoAdd<ContiguousTracksFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireContiguousTracks = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeContiguousTracks = true;
            }
            // Also-hidden, only-hidden and duplicates test Value alone, so a "-" sign on these
            // units still switches them on.
            intFocusUnit = GetNoAdd<AlsoHiddenFocusUnit>();
            if (intFocusUnit.Value != 0) {
                albumQueryCriteria.IncludeHidden = true;
            }
            intFocusUnit = GetNoAdd<OnlyHiddenFocusUnit>();
            if (intFocusUnit.Value != 0) {
                albumQueryCriteria.RequireHidden = true;
            }
            intFocusUnit = GetNoAdd<DuplicatesFocusUnit>();
            if (intFocusUnit.Value != 0) {
                albumQueryCriteria.RequireDuplicates = true;
            }
            // Favorites follow the signed pattern, so a favorites unit signed "-" with Value 1
            // becomes ExcludeIsFavorite.
            intFocusUnit = GetNoAdd<AlbumFavoritesFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsFavorite = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsFavorite = true;
            }
            intFocusUnit = GetNoAdd<AlbumPicksFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsPick = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsPick = true;
            }
            intFocusUnit = GetNoAdd<ExportableFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsExportSupported = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsExportSupported = true;
            }
            intFocusUnit = GetNoAdd<LiveFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsLive = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsLive = true;
            }
            intFocusUnit = GetNoAdd<MQAFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsMQA = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsMQA = true;
            }
            intFocusUnit = GetNoAdd<BootlegFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsBootleg = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsBootleg = true;
            }
            intFocusUnit = GetNoAdd<CompilationFocusUnit>();
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "+") {
                albumQueryCriteria.RequireIsCompilation = true;
            }
            if (intFocusUnit.Value != 0 && intFocusUnit.PlusMinus == "-") {
                albumQueryCriteria.ExcludeIsCompilation = true;
            }
            // The ordering fields are copied last along with the random seed, so a random ordering
            // is replayed with the same seed on every call until method_update_random_seed
            // replaces it.
            albumQueryCriteria.Ordering.Ordering = _order;
            albumQueryCriteria.Ordering.Direction = _direction;
            albumQueryCriteria.Ordering.OrderByLastFirstName = _lastnamesort;
            albumQueryCriteria.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
            albumQueryCriteria.Ordering.AlbumDatePreference = _datesort;
            albumQueryCriteria.Ordering.OrderVariousArtistsByAlbumTitle = _sort_va_by_album_title;
            albumQueryCriteria.Ordering.RandomSeed = _order_random_seed;
            // Language preferences and UI language come from app-wide state at call time, not from
            // the focus. Two calls on the same focus can therefore give different criteria if the
            // language changes in between.
            albumQueryCriteria.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            albumQueryCriteria.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            // The text filter is sent only when its unit reports non-empty, so an empty filter
            // leaves TextFilter as the criteria default.
            FilterFocusUnit filterFocusUnit = GetNoAdd<FilterFocusUnit>();
            if (!filterFocusUnit.IsEmpty) {
                albumQueryCriteria.TextFilter = filterFocusUnit.Value;
            }
            return albumQueryCriteria;
        }

        /// <summary>
        /// Same as ToQueryCriteria.
        /// </summary>
        public AlbumQueryCriteria method_to_query_criteria ()
        {
            // Both names give the same fresh criteria object from ToQueryCriteria.
            return ToQueryCriteria ();
        }

        /// <summary>
        /// True if the user has asked for favorites only. Setting updates the
        /// backing FocusUnit and raises Changed.
        /// </summary>
        public bool property_favorites {
            get {
                // Any non-empty favorites unit reads as true, including one signed "-" that
                // excludes favorites.
                return !GetNoAdd<AlbumFavoritesFocusUnit> ().IsEmpty;
            }
            set {
                // The setter changes only Value, not the sign, so a unit that was signed "-" stays
                // an exclusion after being set to true.
                Get<AlbumFavoritesFocusUnit> ().Value = (value ? 1 : 0);
                n();
            }
        }

        /// <summary>Year range filter unit (min/max calendar year).</summary>
        public YearFocusUnit property_year {
            get {
                // The getters below return the live unit rather than a copy. Changing a returned
                // unit changes the focus directly, and the next ToQueryCriteria call sees it.
                return GetNoAdd<YearFocusUnit> ();
            }
        }

        /// <summary>Import date range filter unit.</summary>
        public ImportDateFocusUnit property_import_date {
            get {
                return GetNoAdd<ImportDateFocusUnit> ();
            }
        }

        /// <summary>"Added in the last N days" filter unit.</summary>
        public IntFocusUnit property_added_in_the_last_days {
            get {
                return GetNoAdd<AddedInTheLastDaysFocusUnit> ();
            }
        }

        /// <summary>"Played in the last N days" filter unit.</summary>
        public IntFocusUnit property_played_in_the_last_days {
            get {
                return GetNoAdd<PlayedInTheLastDaysFocusUnit> ();
            }
        }

        /// <summary>Rating filter unit.</summary>
        public IntFocusUnit property_min_rating {
            // The rating unit is exposed through the IntFocusUnit type, although ToQueryCriteria
            // uses its LoadFrom and Populate pair rather than Value.
            get {
                return GetNoAdd<RatingFocusUnit> ();
            }
        }

        /// <summary>Export support filter unit.</summary>
        public IntFocusUnit property_is_exportable {
            get {
                return GetNoAdd<ExportableFocusUnit> ();
            }
        }

        /// <summary>Availability filter unit.</summary>
        public IntFocusUnit property_is_available {
            get {
                return GetNoAdd<AvailableFocusUnit> ();
            }
        }

        /// <summary>Live recording filter unit.</summary>
        public IntFocusUnit property_live {
            get {
                return GetNoAdd<LiveFocusUnit> ();
            }
        }

        /// <summary>MQA filter unit.</summary>
        public IntFocusUnit property_mqa {
            get {
                return GetNoAdd<MQAFocusUnit> ();
            }
        }

        /// <summary>Bootleg filter unit.</summary>
        public IntFocusUnit property_bootleg {
            get {
                return GetNoAdd<BootlegFocusUnit> ();
            }
        }

        /// <summary>Compilation filter unit.</summary>
        public IntFocusUnit property_compilation {
            get {
                return GetNoAdd<CompilationFocusUnit> ();
            }
        }

        /// <summary>Back cover filter unit.</summary>
        public IntFocusUnit property_has_back_cover {
            get {
                return GetNoAdd<BackCoverFocusUnit> ();
            }
        }

        /// <summary>Additional images filter unit.</summary>
        public IntFocusUnit property_has_additional_images {
            get {
                return GetNoAdd<AdditionalImagesFocusUnit> ();
            }
        }

        /// <summary>Liner notes filter unit.</summary>
        public IntFocusUnit property_has_liner_notes {
            get {
                return GetNoAdd<LinerNotesFocusUnit> ();
            }
        }

        /// <summary>PDF filter unit.</summary>
        public IntFocusUnit property_has_pdf {
            get {
                return GetNoAdd<PdfFocusUnit> ();
            }
        }

        /// <summary>Has-genres filter unit.</summary>
        public IntFocusUnit property_has_genres {
            get {
                return GetNoAdd<HasGenresFocusUnit> ();
            }
        }

        /// <summary>Picks filter unit.</summary>
        public IntFocusUnit property_picks {
            get {
                return GetNoAdd<AlbumPicksFocusUnit> ();
            }
        }

        /// <summary>Identified filter unit.</summary>
        public IntFocusUnit property_is_identified {
            get {
                return GetNoAdd<IdentifiedFocusUnit> ();
            }
        }

        /// <summary>Has-date filter unit.</summary>
        public IntFocusUnit property_has_date {
            get {
                return GetNoAdd<HasDateFocusUnit> ();
            }
        }

        /// <summary>Has-main-image filter unit.</summary>
        public IntFocusUnit property_has_main_image {
            get {
                return GetNoAdd<HasMainImageFocusUnit> ();
            }
        }

        /// <summary>Corrupt filter unit.</summary>
        public IntFocusUnit property_corrupt {
            get {
                return GetNoAdd<CorruptFocusUnit> ();
            }
        }

        /// <summary>Ban filter unit.</summary>
        public IntFocusUnit property_bans {
            get {
                return GetNoAdd<AlbumBansFocusUnit> ();
            }
        }

        /// <summary>Duplicates filter unit.</summary>
        public IntFocusUnit property_duplicates {
            get {
                return GetNoAdd<DuplicatesFocusUnit> ();
            }
        }

        /// <summary>Show-hidden-only filter unit.</summary>
        public IntFocusUnit property_only_hidden {
            get {
                return GetNoAdd<OnlyHiddenFocusUnit> ();
            }
        }

        /// <summary>Also-hidden filter unit.</summary>
        public IntFocusUnit property_also_hidden {
            get {
                return GetNoAdd<AlsoHiddenFocusUnit> ();
            }
        }

        /// <summary>Multiple-formats filter unit.</summary>
        public IntFocusUnit property_multiple_formats {
            get {
                return GetNoAdd<MultipleFormatsFocusUnit> ();
            }
        }

        /// <summary>Contiguous-tracks filter unit.</summary>
        public IntFocusUnit property_contiguous_tracks {
            get {
                return GetNoAdd<ContiguousTracksFocusUnit> ();
            }
        }

        /// <summary>"Most played N" filter unit.</summary>
        public IntFocusUnit property_most_played {
            get {
                return GetNoAdd<MostPlayedFocusUnit> ();
            }
        }

        /// <summary>Image-count range filter unit.</summary>
        public IntRangeFocusUnit property_image_count {
            get {
                // Range units expose nullable Min and Max; leaving one null keeps that side of the
                // range open when criteria are built.
                return GetNoAdd<ImageCountFocusUnit> ();
            }
        }

        /// <summary>Track-count range filter unit.</summary>
        public IntRangeFocusUnit property_track_count {
            get {
                return GetNoAdd<TrackCountFocusUnit> ();
            }
        }

        /// <summary>Lossy bit-rate range filter unit.</summary>
        public IntRangeFocusUnit property_bit_rate {
            get {
                return GetNoAdd<BitRateFocusUnit> ();
            }
        }

        /// <summary>Media-count range filter unit.</summary>
        public IntRangeFocusUnit property_media_count {
            get {
                return GetNoAdd<MediaCountFocusUnit> ();
            }
        }

        /// <summary>Album type filter unit.</summary>
        public AlbumTypesFocusUnit property_album_types {
            get {
                // Set-valued units are returned whole; values added to them come out through
                // GetAll in ToQueryCriteria.
                return GetNoAdd<AlbumTypesFocusUnit> ();
            }
        }

        /// <summary>Album main image-size filter unit.</summary>
        public AlbumMainImageSizesFocusUnit property_album_main_image_sizes {
            get {
                return GetNoAdd<AlbumMainImageSizesFocusUnit> ();
            }
        }

        /// <summary>Sample-rate filter unit.</summary>
        public SampleRatesFocusUnit property_sample_rates {
            get {
                return GetNoAdd<SampleRatesFocusUnit> ();
            }
        }

        /// <summary>Bits-per-sample filter unit.</summary>
        public BitsPerSampleFocusUnit property_bits_per_sample {
            get {
                return GetNoAdd<BitsPerSampleFocusUnit> ();
            }
        }

        /// <summary>Channel-layout filter unit.</summary>
        public ChannelLayoutFocusUnit property_channel_layout {
            get {
                return GetNoAdd<ChannelLayoutFocusUnit> ();
            }
        }

        /// <summary>File-format filter unit.</summary>
        public FileFormatsFocusUnit property_file_formats {
            get {
                return GetNoAdd<FileFormatsFocusUnit> ();
            }
        }

        /// <summary>
        /// Sort key for various-artists album ordering. Setting updates the
        /// backing field and raises Changed.
        /// </summary>
        public String property_sort_various_artists_by {
            get {
                // The VA sort key is a plain field, copied into Ordering.VariousArtistsSortKey
                // when criteria are built.
                return _sortva;
            }
            set {
                _sortva = value;
                n();
            }
        }

        /// <summary>
        /// True to sort VA albums by album title rather than artist. Setting
        /// updates the backing field and raises Changed.
        /// </summary>
        public bool property_sort_various_artists_by_album_title {
            get {
                // This flag goes into Ordering.OrderVariousArtistsByAlbumTitle when criteria are
                // built.
                return _sort_va_by_album_title;
            }
            set {
                _sort_va_by_album_title = value;
                n();
            }
        }

        /// <summary>
        /// Free-text album filter value. Setting writes through to the
        /// FilterFocusUnit and raises Changed.
        /// </summary>
        public String property_text_filter {
            get {
                // Reads and writes go straight to the filter unit. ToQueryCriteria then sends the
                // text only when that unit is not empty.
                return GetNoAdd<FilterFocusUnit> ().Value;
            }
            set {
                GetNoAdd<FilterFocusUnit> ().Value = value;
                n();
            }
        }

        /// <summary>
        /// Current album ordering. Setting updates the backing field and
        /// raises Changed.
        /// </summary>
        public AlbumOrdering property_order {
            get {
                // Changing the ordering also changes what IJumpTo.JumpType reports, since that
                // switch reads this field.
                return _order;
            }
            set {
                _order = value;
                n();
            }
        }

        /// <summary>
        /// Ascending or descending direction. Setting updates the backing
        /// field and raises Changed.
        /// </summary>
        public OrderingDirection property_direction {
            get {
                // The direction field starts as Ascending unless criteria supply another value.
                return _direction;
            }
            set {
                _direction = value;
                n();
            }
        }

        /// <summary>
        /// True to sort by last, first name. Setting updates the backing
        /// field and raises Changed.
        /// </summary>
        public bool property_order_by_last_name {
            get {
                // Copied into Ordering.OrderByLastFirstName when criteria are built.
                return _lastnamesort;
            }
            set {
                _lastnamesort = value;
                n();
            }
        }

        /// <summary>
        /// True to sort composers by last, first name. Setting updates the
        /// backing field and raises Changed.
        /// </summary>
        public bool property_order_composers_by_last_name {
            get {
                // Copied into Ordering.OrderComposersByLastFirstName when criteria are built.
                return _composerlastnamesort;
            }
            set {
                _composerlastnamesort = value;
                n();
            }
        }

        /// <summary>
        /// Album date column preference. Setting updates the backing field
        /// and raises Changed.
        /// </summary>
        public AlbumDatePreference property_date_order_mode {
            get {
                // Copied into Ordering.AlbumDatePreference when criteria are built.
                return _datesort;
            }
            set {
                _datesort = value;
                n();
            }
        }

        /// <summary>
        /// Refresh the random-ordering seed to a new value derived from the
        /// current UTC ticks. Used when the user wants a different shuffle.
        /// </summary>
        public void method_update_random_seed ()
        {
            // Same 31-bit mask as the default constructor, so the seed stays non-negative. Unlike
            // the setters, this method calls neither n nor OnChanged.
            _order_random_seed = Convert.ToInt32 (DateTime.UtcNow.Ticks & 0x7FFFFFFF);
        }

        /// <summary>Number of tag rules in this focus.</summary>
        public int property_tag_count {
            get {
                // The counts match exact runtime type, so each count covers one unit type only and
                // ignores the sign: require and exclude rules are counted together.
                return (
                from x in _list
                where x.GetType() == typeof(TagFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of label rules in this focus.</summary>
        public int property_label_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(LabelFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of location rules in this focus.</summary>
        public int property_location_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(LocationFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of genre rules in this focus.</summary>
        public int property_genre_count {
            get {
                // Only string genre units are counted here; genre-object units are counted
                // separately below, so with localized names enabled this count can be 0 while
                // genre rules exist.
                return (
                from x in _list
                where x.GetType() == typeof(GenreFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of genre-object rules in this focus.</summary>
        public int property_genreobject_count {
            get {
                // Counts only GenreLiteFocusUnit entries, the form the criteria constructor
                // creates when localized names are enabled.
                return (
                from x in _list
                where x.GetType() == typeof(GenreLiteFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of performer rules in this focus.</summary>
        public int property_performer_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(AlbumPerformerFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of production rules in this focus.</summary>
        public int property_production_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(ProductionFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of composer rules in this focus.</summary>
        public int property_composer_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(AlbumComposerFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>Number of similar-album rules in this focus.</summary>
        public int property_similar_album_count {
            get {
                return (
                from x in _list
                where x.GetType() == typeof(SimilarAlbumFocusUnit)
                select x).Count<FocusUnit> ();
            }
        }

        /// <summary>List of tag rules in this focus.</summary>
        public IList<TagFocusUnit> property_tags {
            get {
                // Each call builds a new list, so adding to or removing from it leaves the focus
                // unchanged, while changes to the units inside it do reach the focus.
                return (from x in _list
                where x.GetType() == typeof(TagFocusUnit)
                select x into x
                select (TagFocusUnit)x).ToList<TagFocusUnit> ();
            }
        }

        /// <summary>List of label rules in this focus.</summary>
        public IList<LabelFocusUnit> property_labels {
            get {
                return (from x in _list
                where x.GetType() == typeof(LabelFocusUnit)
                select x into x
                select (LabelFocusUnit)x).ToList<LabelFocusUnit> ();
            }
        }

        /// <summary>List of location rules in this focus.</summary>
        public IList<LocationFocusUnit> property_locations {
            get {
                return (from x in _list
                where x.GetType() == typeof(LocationFocusUnit)
                select x into x
                select (LocationFocusUnit)x).ToList<LocationFocusUnit> ();
            }
        }

        /// <summary>List of genre rules in this focus.</summary>
        public IList<GenreFocusUnit> property_genres {
            get {
                // Like the other list getters, this returns only string genre units and not
                // genre-object units.
                return (from x in _list
                where x.GetType() == typeof(GenreFocusUnit)
                select x into x
                select (GenreFocusUnit)x).ToList<GenreFocusUnit> ();
            }
        }

        /// <summary>Remove every tag rule and raise Changed.</summary>
        public void method_clear_tags ()
        {
            // RemoveAll works on the backing list directly with an exact type match and removes
            // both signs. OnChanged runs even when nothing was removed.
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(TagFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every label rule and raise Changed.</summary>
        public void method_clear_labels ()
        {
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(LabelFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every location rule and raise Changed.</summary>
        public void method_clear_locations ()
        {
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(LocationFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every genre rule and raise Changed.</summary>
        public void method_clear_genres ()
        {
            // Clears string genre units only; genre-object units are untouched because their type
            // differs.
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(GenreFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every performer rule and raise Changed.</summary>
        public void method_clear_performers ()
        {
            // Performer clearing leaves production and composer units in place, since each role
            // has its own type.
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(AlbumPerformerFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every production rule and raise Changed.</summary>
        public void method_clear_production ()
        {
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(ProductionFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every composer rule and raise Changed.</summary>
        public void method_clear_composers ()
        {
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(AlbumComposerFocusUnit));
            OnChanged ();
        }

        /// <summary>Remove every similar-album rule and raise Changed.</summary>
        public void method_clear_similar_albums ()
        {
            // Removes all similar-album units, which are never signed anyway.
            _list.RemoveAll ((FocusUnit x) => x.GetType() == typeof(SimilarAlbumFocusUnit));
            OnChanged ();
        }

        /// <summary>Find the TagFocusUnit matching val, or null.</summary>
        public TagFocusUnit? constmethod_get_tag (TagLite val)
        {
            // These finders use an "is" test, which also matches subclasses, unlike the exact type
            // used by counts and ToQueryCriteria. Casting both sides to object makes the value
            // test a reference comparison, so an equal but separate TagLite is not found.
            return (
            from x in _list
            where (object)x is TagFocusUnit && (object)((TagFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as TagFocusUnit;
        }

        /// <summary>Find the LabelFocusUnit matching val, or null.</summary>
        public LabelFocusUnit? constmethod_get_label (String val)
        {
            // The label finder compares Value with val without the object casts used by the
            // reference-typed finders.
            return (
            from x in _list
            where (object)x is LabelFocusUnit && ((LabelFocusUnit)x).Value == val
            select x).FirstOrDefault<FocusUnit> () as LabelFocusUnit;
        }

        /// <summary>Find the LocationFocusUnit matching val, or null.</summary>
        public LocationFocusUnit? constmethod_get_location (Location val)
        {
            return (
            from x in _list
            where (object)x is LocationFocusUnit && (object)((LocationFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as LocationFocusUnit;
        }

        /// <summary>Find the GenreFocusUnit matching val, or null.</summary>
        public GenreFocusUnit? constmethod_get_genre (String val)
        {
            // Genre strings are compared the same way as labels, without object casts.
            return (
            from x in _list
            where (object)x is GenreFocusUnit && ((GenreFocusUnit)x).Value == val
            select x).FirstOrDefault<FocusUnit> () as GenreFocusUnit;
        }

        /// <summary>Find the GenreLiteFocusUnit matching val, or null.</summary>
        public GenreLiteFocusUnit? constmethod_get_genreobject (GenreLite val)
        {
            // Genre objects are matched by reference, so the caller must pass the same GenreLite
            // instance that the unit holds.
            return (
            from x in _list
            where (object)x is GenreLiteFocusUnit && (object)((GenreLiteFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as GenreLiteFocusUnit;
        }

        /// <summary>Find the AlbumPerformerFocusUnit matching val, or null.</summary>
        public AlbumPerformerFocusUnit? constmethod_get_performer (PerformerLite val)
        {
            // The first matching unit is returned whatever its sign, so with a performer both
            // required and excluded the earlier one in the list wins.
            return (
            from x in _list
            where (object)x is AlbumPerformerFocusUnit && (object)((AlbumPerformerFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as AlbumPerformerFocusUnit;
        }

        /// <summary>Find the ProductionFocusUnit matching val, or null.</summary>
        public ProductionFocusUnit? constmethod_get_production (PerformerLite val)
        {
            return (
            from x in _list
            where (object)x is ProductionFocusUnit && (object)((ProductionFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as ProductionFocusUnit;
        }

        /// <summary>Find the AlbumComposerFocusUnit matching val, or null.</summary>
        public AlbumComposerFocusUnit? constmethod_get_composer (PerformerLite val)
        {
            return (
            from x in _list
            where (object)x is AlbumComposerFocusUnit && (object)((AlbumComposerFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as AlbumComposerFocusUnit;
        }

        /// <summary>Find the SimilarAlbumFocusUnit matching val, or null.</summary>
        public SimilarAlbumFocusUnit? constmethod_get_similar_album (AlbumLite val)
        {
            // Similar albums are matched by AlbumLite reference, like the other object-valued
            // finders.
            return (
            from x in _list
            where (object)x is SimilarAlbumFocusUnit && (object)((SimilarAlbumFocusUnit)x).Value == (object)val
            select x).FirstOrDefault<FocusUnit> () as SimilarAlbumFocusUnit;
        }

        /// <summary>Add a new genre rule and raise Changed.</summary>
        public void method_add_genre (String s)
        {
            // The add methods set no sign, so a new unit keeps its own default PlusMinus. A caller
            // who wants an exclusion has to change the sign on the unit afterwards.
            Add (new GenreFocusUnit () {
                  Parent = this,
                  Value = s
              });
        }

        /// <summary>Add a new genre-object rule and raise Changed.</summary>
        public void method_add_genreobject (GenreLite s)
        {
            // Genre objects can be added here even when localized names are off; ToQueryCriteria
            // still writes them out.
            Add (new GenreLiteFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new label rule and raise Changed.</summary>
        public void method_add_label (String s)
        {
            Add (new LabelFocusUnit () {
                  Parent = this,
                  Value = s
              });
        }

        /// <summary>Add a new location rule and raise Changed.</summary>
        public void method_add_location (Location s)
        {
            Add (new LocationFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new tag rule and raise Changed.</summary>
        public void method_add_tag (TagLite s)
        {
            Add (new TagFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new performer rule and raise Changed.</summary>
        public void method_add_performer (PerformerLite s)
        {
            // The role is fixed by the unit type chosen here; the same PerformerLite passed to
            // method_add_composer goes to the composer lists instead.
            Add (new AlbumPerformerFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new production rule and raise Changed.</summary>
        public void method_add_production (PerformerLite s)
        {
            Add (new ProductionFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new composer rule and raise Changed.</summary>
        public void method_add_composer (PerformerLite s)
        {
            Add (new AlbumComposerFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Add a new similar-album rule and raise Changed.</summary>
        public void method_add_similar_album (AlbumLite s)
        {
            // Similar albums added here are sent in SimilarToAlbums by every later ToQueryCriteria
            // call.
            Add (new SimilarAlbumFocusUnit (s) {
                  Parent = this
              });
        }

        /// <summary>Remove every genre rule whose value matches s.</summary>
        public void method_remove_genre (String s)
        {
            // Removal goes through RemoveIf with an "is" type test, and every match is removed
            // whatever its sign, not just the first.
            RemoveIf ((FocusUnit fu) => (object)fu is GenreFocusUnit && ((GenreFocusUnit)fu).Value == s);
        }

        /// <summary>Remove every genre-object rule whose value matches s.</summary>
        public void method_remove_genreobject (GenreLite s)
        {
            // Object-valued removals compare by reference because of the object casts, so only
            // units holding this exact instance are removed.
            RemoveIf ((FocusUnit fu) => (object)fu is GenreLiteFocusUnit && (object)((GenreLiteFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every label rule whose value matches s.</summary>
        public void method_remove_label (String s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is LabelFocusUnit && ((LabelFocusUnit)fu).Value == s);
        }

        /// <summary>Remove every location rule whose value matches s.</summary>
        public void method_remove_location (Location s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is LocationFocusUnit && (object)((LocationFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every tag rule whose value matches s.</summary>
        public void method_remove_tag (TagLite s)
        {
            // Tag removal takes out require and exclude units for the same tag instance together.
            RemoveIf ((FocusUnit fu) => (object)fu is TagFocusUnit && (object)((TagFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every performer rule whose value matches s.</summary>
        public void method_remove_performer (PerformerLite s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is AlbumPerformerFocusUnit && (object)((AlbumPerformerFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every production rule whose value matches s.</summary>
        public void method_remove_production (PerformerLite s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is ProductionFocusUnit && (object)((ProductionFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every composer rule whose value matches s.</summary>
        public void method_remove_composer (PerformerLite s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is AlbumComposerFocusUnit && (object)((AlbumComposerFocusUnit)fu).Value == (object)s);
        }

        /// <summary>Remove every similar-album rule whose value matches s.</summary>
        public void method_remove_similar_album (AlbumLite s)
        {
            RemoveIf ((FocusUnit fu) => (object)fu is SimilarAlbumFocusUnit && (object)((SimilarAlbumFocusUnit)fu).Value == (object)s);
        }

        /// <summary>
        /// How label rules combine. Setting updates the backing field and
        /// raises Changed.
        /// </summary>
        public CriteriaMode property_label_mode {
            // The mode setters call OnChanged, while the ordering and favorites setters call n.
            get {
                return _labels_mode;
            }
            set {
                _labels_mode = value;
                OnChanged ();
            }
        }

        /// <summary>
        /// How genre rules combine. Setting updates the backing field and
        /// raises Changed.
        /// </summary>
        public CriteriaMode property_genre_mode {
            get {
                return _genres_mode;
            }
            set {
                _genres_mode = value;
                OnChanged ();
            }
        }

        /// <summary>
        /// How performer rules combine. Setting updates the backing field
        /// and raises Changed.
        /// </summary>
        public CriteriaMode property_performer_mode {
            get {
                return _performer_mode;
            }
            set {
                _performer_mode = value;
                OnChanged ();
            }
        }

        /// <summary>
        /// How composer rules combine. Setting updates the backing field and
        /// raises Changed.
        /// </summary>
        public CriteriaMode property_composer_mode {
            get {
                return _composer_mode;
            }
            set {
                _composer_mode = value;
                OnChanged ();
            }
        }

        /// <summary>
        /// How production rules combine. Setting updates the backing field
        /// and raises Changed.
        /// </summary>
        public CriteriaMode property_production_mode {
            get {
                return _production_mode;
            }
            set {
                _production_mode = value;
                OnChanged ();
            }
        }

        /// <summary>
        /// Album jump category: "string", "date", "numeric", or "none"
        /// depending on the current ordering.
        /// </summary>
        public String property_jump_type {
            get {
                // Goes through the explicit interface implementation, so the rules live in one
                // place.
                return ((IJumpTo)this).JumpType;
            }
        }

        String IJumpTo.JumpType {
            get {
                // The jump kind follows the current ordering field, so changing property_order
                // changes this result.
                switch (_order) {
                    // Title and main performer name both map to "string".
                    case AlbumOrdering.Title:
                        return "string";
                    // Import date and release date share the "date" kind.
                    case AlbumOrdering.ImportDate:
                    case AlbumOrdering.Date:
                        return "date";
                    // Most played is the only ordering mapped to "numeric".
                    case AlbumOrdering.MostPlayed:
                        return "numeric";
                    case AlbumOrdering.MainPerformerName:
                        return "string";
                    // Random order reports "none".
                    case AlbumOrdering.Random:
                        return "none";
                    // Any ordering value not listed throws instead of returning a fallback, so a
                    // new AlbumOrdering member needs a case here before that ordering can be
                    // selected safely.
                    default:
                        throw new Exception("unknown order: " + _order.ToString ());
                }
            }
        }

        /// <summary>Current album ordering used when listing albums.</summary>
        AlbumOrdering _order;

        /// <summary>Ascending or descending album order.</summary>
        OrderingDirection _direction = OrderingDirection.Ascending;

        /// <summary>True to sort by last name, first second among ties.</summary>
        bool _lastnamesort;

        /// <summary>True to sort compositions by composer's last name.</summary>
        bool _composerlastnamesort;

        /// <summary>Preferred album-date column.</summary>
        AlbumDatePreference _datesort;

        /// <summary>Sort key for various-artists albums.</summary>
        String _sortva;

        /// <summary>True to bucket VA albums by album title rather than artist.</summary>
        bool _sort_va_by_album_title;

        /// <summary>Labels match-mode toggle.</summary>
        CriteriaMode _labels_mode = CriteriaMode.Or;

        /// <summary>Genres match-mode toggle.</summary>
        CriteriaMode _genres_mode;

        /// <summary>Performers match-mode toggle.</summary>
        CriteriaMode _performer_mode;

        /// <summary>Composers match-mode toggle.</summary>
        CriteriaMode _composer_mode;

        /// <summary>Production-performer match-mode toggle.</summary>
        CriteriaMode _production_mode;

        /// <summary>Random-order seed; refreshed by method_update_random_seed.</summary>
        int _order_random_seed;
    }
}
