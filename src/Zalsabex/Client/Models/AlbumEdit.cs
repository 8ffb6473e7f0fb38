/*
 * Holds the editable state of one album. Loading asks the broker library for the album's edit
 * info, and ev_load turns the reply into one edit unit per field plus one per disc, all built from
 * that info. The screen reads and changes those units through the property_ getters. Changes to
 * the loaded data, the disc filter and the disc result call NotifyChanged on the root. Saving
 * gathers the units' results into a single LibraryEdit and adds the phantom performers the edits
 * refer to. It then uploads pending disc artwork one at a time, then the album image, and only
 * then sends the edit; a load must have been applied before method_save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models {
    public class AlbumEdit {
        readonly RootBase _root;
        /// <summary>
        /// The edit info from the reply most recently applied. It is null until a load succeeds,
        /// and method_save and property_album depend on it.
        /// </summary>
        AlbumEditInfo? _albumedit;
        // The id of the album last loaded.
        long _loaded_albumid;
        // Counts load requests, so only the latest reply is applied.
        int _load_seq;
        // The last disc result, so the screen can show it.
        DiscEditUnit? _last_disc;
        string? _last_disc_title;
        // The loaded album itself, when it is a full album.
        AlbumLite? _loaded_album;

        // Units
        StringEditUnit? _e_title;
        StringEditUnit? _e_version;
        StringEditUnit? _e_performed_by;
        StringEditUnit? _e_country;
        StringEditUnit? _e_product_code;
        StringEditUnit? _e_catalog_number;
        DateEditUnit? _e_original_release_date;
        DateEditUnit? _e_release_date;
        DateEditUnit? _e_recording_start_date;
        DateEditUnit? _e_recording_end_date;
        BoolEditUnit? _e_is_compilation;
        BoolEditUnit? _e_is_live;
        BoolEditUnit? _e_is_bootleg;
        BoolEditUnit? _e_is_pick;
        BoolEditUnit? _e_is_explicit;
        BoolEditUnit? _e_is_hidden;
        IntEditUnit? _e_rating;
        /// <summary>
        /// The main performers and credits units share _fakes with this model, so the phantom
        /// performers they propose can be found again by id when saving.
        /// </summary>
        PerformersEditUnit? _e_main_performers;
        StringsEditUnit? _e_genres;
        StringsEditUnit? _e_labels;
        EnumEditUnit<AlbumType>? _e_type;
        ImageEditUnit? _e_main_image;
        CreditsEditUnit? _e_credits;
        PerformanceGroupingEditUnit? _e_performance_grouping;

        // Phantom performers proposed by the main performer and credit edits.
        // Found by fake id when saving, so a phantom that has been removed is
        // never sent along.
        readonly System.Collections.Generic.Dictionary<long, FakePerformer> _fakes = new();

        // One edit unit per disc
        System.Collections.Generic.List<DiscEditUnit> _e_discs = new();

        // The disc filter text
        string _disc_filter = "";

        /// <summary>
        /// Nothing is loaded here, so every edit unit stays null until a reply from method_load is
        /// applied.
        /// </summary>
        public AlbumEdit(RootBase root) {
            _root = root;
        }

        // The id of the album last loaded.
        internal long LoadedAlbumId { get { return _loaded_albumid; } }

        // The loaded album's image object.
        internal object? ImageObj {
            get { return _loaded_album != null ? brooexposure_BROKERAlbumLite.property_get_imageobj(_loaded_album) : null; }
        }


        // The year the loaded album was released.
        internal int? ReleaseYear {
            get { return _loaded_album != null ? brooexposure_BROKERAlbumLite.property_get_release_year(_loaded_album) : null; }
        }

        public void method_load(AlbumBase album, Action<string> cb) {
            _loaded_albumid = album.AlbumId;
            // The as cast leaves _loaded_album null for any AlbumBase that is not an AlbumLite,
            // and ImageObj and ReleaseYear then return null.
            _loaded_album = album as AlbumLite;
            // Each call takes a new number, and a reply only updates the model when its number
            // still equals _load_seq. For example, loading album A (seq 1) and then album B (seq
            // 2) before A's reply arrives makes A's reply skip ev_load, though its status still
            // reaches A's callback.
            int seq = ++_load_seq;
            var lib = _root.Broker.Library;

            // The V2 call takes a parameter object carrying the album and the user's language
            // preferences. Brokers without it get the single-album call, and both replies are
            // handled the same way.
            if (lib.SupportsGetAlbumEditInfoV2) {
                var param = new AlbumEditInfoParameters {
                    Albums = new List<AlbumBase> { album },
                    LanguagePreferences = _root.Localization.LanguagePreferences,
                };
                lib.GetAlbumEditInfoV2(param, new ResultCallback<AlbumEditInfo>(res => {
                    if (res.IsSuccess && seq == _load_seq)
                        ev_load(res.Value);
                    // Runs for every reply, whether it was applied, stale or failed, so the caller
                    // learns the status either way.
                    cb(res.Status);
                }));
            } else {
                lib.GetAlbumEditInfo(album, new ResultCallback<AlbumEditInfo>(res => {
                    if (res.IsSuccess && seq == _load_seq)
                        ev_load(res.Value);
                    cb(res.Status);
                }));
            }

            // Notifies before the reply arrives, so the screen already sees the new LoadedAlbumId
            // while the units still hold the previous album's values, or null.
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Replaces every field unit and the disc units with fresh ones built from e, dropping
        /// unsaved changes in the old ones. The disc filter and the last disc result are kept.
        /// </summary>
        void ev_load(AlbumEditInfo e) {
            _albumedit = e;

            // Sort the genres, and the main performers by name; the labels are left as they are.
            if (e.Genres.LocalValues != null) e.Genres.LocalValues = e.Genres.LocalValues.OrderBy(x => x).ToList();
            // The sort rewrites the lists on e itself before the units are built, so the units and
            // _albumedit both start from the sorted order.
            if (e.Genres.MetadataValues != null) e.Genres.MetadataValues = e.Genres.MetadataValues.OrderBy(x => x).ToList();
            if (e.Genres.AddValues != null) e.Genres.AddValues = e.Genres.AddValues.OrderBy(x => x).ToList();
            if (e.MainPerformers.LocalValues != null) e.MainPerformers.LocalValues = e.MainPerformers.LocalValues.OrderBy(x => x.Name).ToList();
            if (e.MainPerformers.MetadataValues != null) e.MainPerformers.MetadataValues = e.MainPerformers.MetadataValues.OrderBy(x => x.Name).ToList();
            if (e.MainPerformers.AddValues != null) e.MainPerformers.AddValues = e.MainPerformers.AddValues.OrderBy(x => x.Name).ToList();

            // Units
            _e_title = new StringEditUnit(e.Title);
            _e_version = new StringEditUnit(e.Version);
            _e_performed_by = new StringEditUnit(e.PerformedBy);
            _e_country = new StringEditUnit(e.Country);
            _e_product_code = new StringEditUnit(e.ProductCode);
            _e_catalog_number = new StringEditUnit(e.CatalogNumber);
            _e_original_release_date = new DateEditUnit(e.OriginalReleaseDate);
            _e_release_date = new DateEditUnit(e.ReleaseDate);
            _e_recording_start_date = new DateEditUnit(e.RecordingStartDate);
            _e_recording_end_date = new DateEditUnit(e.RecordingEndDate);
            _e_is_compilation = new BoolEditUnit(e.IsCompilation);
            _e_is_live = new BoolEditUnit(e.IsLive);
            _e_is_bootleg = new BoolEditUnit(e.IsBootleg);
            _e_is_pick = new BoolEditUnit(e.IsPick);
            _e_is_explicit = new BoolEditUnit(e.ContainsExplicitContent);
            _e_is_hidden = new BoolEditUnit(e.IsUserHidden);
            _e_rating = new IntEditUnit(e.Rating);
            _e_main_performers = new PerformersEditUnit(e.MainPerformers, _fakes);
            _e_genres = new StringsEditUnit(e.Genres, true);
            _e_labels = new StringsEditUnit(e.Labels, false);
            _e_type = new EnumEditUnit<AlbumType>(e.Type);
            _e_main_image = new ImageEditUnit(true, e.MainImage);
            _e_credits = new CreditsEditUnit(e.Credits, _fakes);
            _e_performance_grouping = new PerformanceGroupingEditUnit(e.PerformanceGrouping);
            // Disc units are only built when BoxSetsBit.Enabled holds. Otherwise the list is
            // empty, so the disc counts are 0, the filter finds nothing and method_save adds no
            // disc edits. Each disc unit receives this model.
            _e_discs = BoxSetsBit.Enabled
                ? e.Discs.Select(x => new DiscEditUnit(x, this)).ToList()
                : new List<DiscEditUnit>();

            _root.NotifyChanged(this);
        }

        /// <summary>
        /// The ! operators throw a NullReferenceException if no load has been applied yet. The
        /// callback gets one status: that of the first failed image upload, or else that of the
        /// library edit.
        /// </summary>
        public void method_save(Action<string> cb) {
            var edit = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.AlbumEdit();
            edit.Albums.Add(e);

            // The id comes from the applied edit info, not from _loaded_albumid. A newer load
            // whose reply has not yet arrived therefore does not change which album is saved.
            e.AlbumId = _albumedit!.Album.AlbumId;

            _e_title!.Save(e.Title);
            _e_version!.Save(e.Version);
            _e_performed_by!.Save(e.PerformedBy);
            _e_country!.Save(e.Country);
            _e_product_code!.Save(e.ProductCode);
            _e_catalog_number!.Save(e.CatalogNumber);
            _e_original_release_date!.Save(e.OriginalReleaseDate);
            _e_release_date!.Save(e.ReleaseDate);
            _e_recording_start_date!.Save(e.RecordingStartDate);
            _e_recording_end_date!.Save(e.RecordingEndDate);
            _e_is_compilation!.Save(e.IsCompilation);
            _e_is_live!.Save(e.IsLive);
            _e_is_bootleg!.Save(e.IsBootleg);
            _e_is_pick!.Save(e.IsPick);
            _e_is_explicit!.Save(e.ContainsExplicitContent);
            _e_is_hidden!.Save(e.IsUserHidden);
            _e_rating!.Save(e.Rating);
            // The list units take a selector for what the edit stores: a performer becomes its
            // PerformerId, a credit becomes a CreditEdit of performer id and role, and genres and
            // labels go in unchanged.
            _e_main_performers!.Save(e.MainPerformers, x => x.PerformerId);
            _e_genres!.Save(e.Genres, x => x);
            _e_labels!.Save(e.Labels, x => x);
            _e_type!.Save(e.Type);
            _e_credits!.Save(e.Credits, x => new CreditEdit { Performer = x.Performer.PerformerId, Role = x.Role });
            _e_performance_grouping!.Save(e.PerformanceGrouping);

            // Discs that changed
            var pending = new List<(Zalsabex.Broker.Api.DiscEdit disc, FakeBrokerImage img)>();
            // Only discs whose property_changed is set are sent. Their artwork is kept paired with
            // the disc edit already added to e.Discs, so the upload can fill in that edit later.
            foreach (var u in _e_discs) {
                if (u.property_changed) {
                    var d = u.ToEdit();
                    e.Discs.Add(d);
                    // Upload the disc's pending artwork, when there is some
                    if (u.PendingArtwork != null)
                        pending.Add((d, u.PendingArtwork));
                }
            }

            // Phantom artists the album artists and credits added
            foreach (var id in e.MainPerformers.AddValues) {
                // An id found in _fakes is a phantom, and its Fake goes into edit.Performers. Any
                // other id is an existing performer and adds nothing here.
                if (_fakes.TryGetValue(id, out var f))
                    edit.Performers.Add(f.Fake);
            }
            // Credits are matched on the performer id of each added credit.
            foreach (var id in e.Credits.AddValues.Select(x => x.Performer)) {
                if (_fakes.TryGetValue(id, out var f))
                    edit.Performers.Add(f.Fake);
            }

            // Upload the artwork the discs carry, then the album image, then
            // save the edit itself.
            void AlbumImageThenSave() {
                // An edited album image is uploaded first, and the edit then
                // refers to the uploaded image.
                if (_e_main_image!.property_changed && _e_main_image.property_preference == EditUnitChoice.Edit && _e_main_image.property_has_edit) {
                    // The cast expects an edited main image to be a FakeBrokerImage, whose Data
                    // holds the bytes to upload.
                    var albumFake = (FakeBrokerImage)_e_main_image.property_value_edit!;
                    RootBase.Instance!.Broker.Images.AddImage(albumFake.Data, new ResultCallback<Zalsabex.Broker.Api.Image>(imgres => {
                        if (imgres.IsSuccess) {
                            // The uploaded image is set as EditValue directly, in place of
                            // _e_main_image.Save, so the edit refers to the broker's stored image.
                            // If the upload fails, the edit is never sent.
                            e.MainImage.EditValue = imgres.Value;
                            _root.Broker.Library.Edit(edit, new ResultCallback(res => cb(res.Status)));
                        } else {
                            cb(imgres.Status);
                        }
                    }));
                    return;
                }

                // When the image was not edited, or a choice other than Edit is kept, the unit
                // saves itself like the others.
                _e_main_image!.Save(e.MainImage);
                _root.Broker.Library.Edit(edit, new ResultCallback(res => cb(res.Status)));
            }

            // Starts the chain at index 0. With no pending artwork, AlbumImageThenSave runs at
            // once.
            _UploadDiscArtwork(pending, 0, cb, AlbumImageThenSave);
        }

        // Uploads the artwork one by one, and only when all of them are
        // uploaded runs `then`.
        void _UploadDiscArtwork(
            List<(Zalsabex.Broker.Api.DiscEdit disc, FakeBrokerImage img)> pending, int index, Action<string> cb, Action then
        ) {
            // Each upload's callback starts the next one, so uploads run strictly one after
            // another. With two items, index 0 uploads and sets its disc image, index 1 does the
            // same, then index 2 meets this test and runs then.
            if (index >= pending.Count) {
                then();
                return;
            }

            var item = pending[index];
            RootBase.Instance!.Broker.Images.AddImage(item.img.Data, new ResultCallback<Zalsabex.Broker.Api.Image>(imgres => {
                // A failure ends the chain: later items are not uploaded and then never runs, so
                // nothing is saved.
                if (!imgres.IsSuccess) {
                    cb(imgres.Status);
                    return;
                }

                // Writes into the DiscEdit already held by e.Discs, so the saved edit carries the
                // uploaded image.
                item.disc.Image.EditValue = imgres.Value;
                _UploadDiscArtwork(pending, index + 1, cb, then);
            }));
        }

        public void method_discard() {
        }

        public IList<Image>? property_images {
            get {
                // Builds a new list of the local, then the metadata, then the added images. It is
                // null until a load has been applied.
                return _albumedit != null ? _albumedit.Images.LocalValues.Concat(_albumedit.Images.MetadataValues).Concat(_albumedit.Images.AddValues).ToList() : null;
            }
        }

        public AlbumLite? property_album {
            get { return _albumedit != null ? _albumedit.Album : null; }
        }

        public IList<DiscEditUnit> property_discs {
            // Returns the live list, not a copy. A later load replaces the list rather than
            // changing it.
            get { return _e_discs; }
        }

        public int property_disc_count {
            get { return _e_discs.Count; }
        }

        // How many discs are identified
        public int property_identified_disc_count {
            get { return _e_discs.Count(d => d.property_is_identified); }
        }

        // The disc filter, across every disc at once.
        public string property_disc_filter {
            get { return _disc_filter; }
            set {
                // A null value is stored as an empty string, which lets every disc through the
                // filter.
                _disc_filter = value ?? "";
                _root.NotifyChanged(this);
            }
        }

        // The discs the filter admits, in the list's own order
        public IList<DiscEditUnit> property_filtered_discs {
            get {
                // Trims and lowercases the text, so "  Disc 2 " becomes "disc 2". An empty result
                // returns the live disc list itself; any other result gives a new list of the
                // discs whose FilterKey contains it.
                string q = _disc_filter.Trim().ToLowerInvariant();
                if (q.Length == 0)
                    return _e_discs;
                return _e_discs.Where(d => d.FilterKey.Contains(q)).ToList();
            }
        }


        // The last disc result and its title.
        public DiscEditUnit? property_last_disc { get { return _last_disc; } }

        public string? property_last_disc_title { get { return _last_disc_title; } }


        // Records the last disc result and notifies the owning screen.
        internal void NoteDiscResult(DiscEditUnit disc, string? title) {
            _last_disc = disc;
            _last_disc_title = title;
            _root.NotifyChanged(this);
        }

        public void method_clear_disc_result() {
            _last_disc = null;
            _last_disc_title = null;
            _root.NotifyChanged(this);
        }


        /// <summary>
        /// Each getter returns the unit itself, null before the first applied load. The screen
        /// edits it in place, and method_save reads it.
        /// </summary>
        public StringEditUnit? property_title { get { return _e_title; } }
        public StringEditUnit? property_version { get { return _e_version; } }
        public StringEditUnit? property_performed_by { get { return _e_performed_by; } }
        public StringEditUnit? property_country { get { return _e_country; } }
        public StringEditUnit? property_product_code { get { return _e_product_code; } }
        public StringEditUnit? property_catalog_number { get { return _e_catalog_number; } }
        public DateEditUnit? property_original_release_date { get { return _e_original_release_date; } }
        public DateEditUnit? property_release_date { get { return _e_release_date; } }
        public DateEditUnit? property_recording_start_date { get { return _e_recording_start_date; } }
        public DateEditUnit? property_recording_end_date { get { return _e_recording_end_date; } }
        public BoolEditUnit? property_is_compilation { get { return _e_is_compilation; } }
        public BoolEditUnit? property_is_live { get { return _e_is_live; } }
        public BoolEditUnit? property_is_bootleg { get { return _e_is_bootleg; } }
        public BoolEditUnit? property_is_pick { get { return _e_is_pick; } }
        public BoolEditUnit? property_is_explicit { get { return _e_is_explicit; } }
        public BoolEditUnit? property_is_hidden { get { return _e_is_hidden; } }
        public IntEditUnit? property_rating { get { return _e_rating; } }
        public PerformersEditUnit? property_main_performers { get { return _e_main_performers; } }
        public StringsEditUnit? property_genres { get { return _e_genres; } }
        public StringsEditUnit? property_labels { get { return _e_labels; } }
        public EnumEditUnit<AlbumType>? property_type { get { return _e_type; } }
        public ImageEditUnit? property_main_image { get { return _e_main_image; } }
        public CreditsEditUnit? property_credits { get { return _e_credits; } }
        public PerformanceGroupingEditUnit? property_performance_grouping { get { return _e_performance_grouping; } }
    }
}
