/*
 * Loads one album's editable metadata from the broker library, wraps each field in an edit unit,
 * and sends the chosen changes back as a library edit. method_load picks the V2 or legacy request.
 * On success its callback runs ev_load, which sorts the genre and main-performer lists and
 * rebuilds every unit from the result. method_save needs a completed load: it copies each unit
 * into a new broker album edit, adds the placeholder performers that new values refer to, and
 * uploads a newly chosen main image before submitting. The property_ getters hand the units to
 * callers and return null until a load completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Client.Models;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    public class AlbumEdit
    {
        readonly RootBase _root;
        /// <summary>
        /// Last loaded edit info; null until ev_load runs, which is what property_images and
        /// property_album check.
        /// </summary>
        AlbumEditInfo _albumedit;

        StringEditUnit _e_title;
        StringEditUnit _e_version;
        StringEditUnit _e_performed_by;
        StringEditUnit _e_country;
        StringEditUnit _e_product_code;
        StringEditUnit _e_catalog_number;
        DateEditUnit _e_original_release_date;
        DateEditUnit _e_release_date;
        DateEditUnit _e_recording_start_date;
        DateEditUnit _e_recording_end_date;
        BoolEditUnit _e_is_compilation;
        BoolEditUnit _e_is_live;
        BoolEditUnit _e_is_bootleg;
        BoolEditUnit _e_is_pick;
        BoolEditUnit _e_is_explicit;
        BoolEditUnit _e_is_hidden;
        IntEditUnit _e_rating;
        PerformersEditUnit _e_main_performers;
        StringsEditUnit _e_genres;
        StringsEditUnit _e_labels;
        EnumEditUnit<AlbumType> _e_type;
        ImageEditUnit _e_main_image;
        CreditsEditUnit _e_credits;
        PerformanceGroupingEditUnit _e_performance_grouping;

        /// <summary>
        /// Placeholder performers keyed by performer id. The same dictionary goes to both the
        /// main-performer and credits units, so method_save can look up ids coming from either.
        /// </summary>
        readonly Dictionary<long, FakePerformer> _fakes = new Dictionary<long, FakePerformer>();

        public AlbumEdit(RootBase root)
        {
            _root = root;
        }

        /// <summary>
        /// Requests the edit info for one album. cb receives the result status on both success and
        /// failure, while ev_load runs only on success.
        /// </summary>
        public void method_load(AlbumBase album, Action<string> cb)
        {
            var lib = _root.Broker.Library;

            // Newer libraries take a parameter object that also carries language preferences;
            // older ones take the album directly. Both branches handle the result the same way.
            if (lib.SupportsGetAlbumEditInfoV2)
            {
                var p = new AlbumEditInfoParameters
                {
                    Albums = new List<AlbumBase> { album },
                    LanguagePreferences = _root.Localization.LanguagePreferences
                };
                lib.GetAlbumEditInfoV2(p, new ResultCallback<AlbumEditInfo>(res =>
                {
                    if (res.IsSuccess) ev_load(res.Value);
                    cb(res.Status);
                }));
            }
            else
            {
                lib.GetAlbumEditInfo(album, new ResultCallback<AlbumEditInfo>(res =>
                {
                    if (res.IsSuccess) ev_load(res.Value);
                    cb(res.Status);
                }));
            }

            // Raised once the request call returns, whether or not its callback has fired yet;
            // ev_load raises its own notification when the data is in.
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Replaces every edit unit, so a second load drops any edits made in the previous units.
        /// </summary>
        void ev_load(AlbumEditInfo e)
        {
            _albumedit = e;

            // Sorts each genre list in place with the default string comparer; lists that are null
            // stay null rather than becoming empty.
            if (e.Genres.LocalValues != null)
                e.Genres.LocalValues = e.Genres.LocalValues.OrderBy(x => x).ToList();
            if (e.Genres.MetadataValues != null)
                e.Genres.MetadataValues = e.Genres.MetadataValues.OrderBy(x => x).ToList();
            if (e.Genres.AddValues != null)
                e.Genres.AddValues = e.Genres.AddValues.OrderBy(x => x).ToList();

            // Main performers are ordered by Name, so names "Zed", "Abe" become "Abe", "Zed".
            if (e.MainPerformers.LocalValues != null)
                e.MainPerformers.LocalValues = e.MainPerformers.LocalValues.OrderBy(x => x.Name).ToList();
            if (e.MainPerformers.MetadataValues != null)
                e.MainPerformers.MetadataValues = e.MainPerformers.MetadataValues.OrderBy(x => x.Name).ToList();
            if (e.MainPerformers.AddValues != null)
                e.MainPerformers.AddValues = e.MainPerformers.AddValues.OrderBy(x => x.Name).ToList();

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
            // Main performers and credits share _fakes, so both units see the same placeholder
            // set.
            _e_main_performers = new PerformersEditUnit(e.MainPerformers, _fakes);
            _e_genres = new StringsEditUnit(e.Genres, genres: true);
            _e_labels = new StringsEditUnit(e.Labels, genres: false);
            _e_type = new EnumEditUnit<AlbumType>(e.Type);
            _e_main_image = new ImageEditUnit(dynamic_images: true, e.MainImage);
            _e_credits = new CreditsEditUnit(e.Credits, _fakes);
            _e_performance_grouping = new PerformanceGroupingEditUnit(e.PerformanceGrouping);

            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Requires a prior successful load, because before that _albumedit and the units are null
        /// and the first dereference throws. cb gets the upload status if the image upload fails,
        /// and otherwise the library edit's status.
        /// </summary>
        public void method_save(Action<string> cb)
        {
            // One LibraryEdit carries the album edit together with any placeholder performers it
            // needs.
            var le = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.AlbumEdit();

            le.Albums.Add(e);
            e.AlbumId = _albumedit.Album.AlbumId;

            _e_title.Save(e.Title);
            _e_version.Save(e.Version);
            _e_performed_by.Save(e.PerformedBy);
            _e_country.Save(e.Country);
            _e_product_code.Save(e.ProductCode);
            _e_catalog_number.Save(e.CatalogNumber);
            _e_original_release_date.Save(e.OriginalReleaseDate);
            _e_release_date.Save(e.ReleaseDate);
            _e_recording_start_date.Save(e.RecordingStartDate);
            _e_recording_end_date.Save(e.RecordingEndDate);
            _e_is_compilation.Save(e.IsCompilation);
            _e_is_live.Save(e.IsLive);
            _e_is_bootleg.Save(e.IsBootleg);
            _e_is_pick.Save(e.IsPick);
            _e_is_explicit.Save(e.ContainsExplicitContent);
            _e_is_hidden.Save(e.IsUserHidden);
            _e_rating.Save(e.Rating);
            // List units are given a mapping from item to sent value. A performer becomes its
            // PerformerId, genres and labels pass through unchanged, and a credit becomes a
            // CreditEdit with performer id and role.
            _e_main_performers.Save(e.MainPerformers, x => x.PerformerId);
            _e_genres.Save(e.Genres, x => x);
            _e_labels.Save(e.Labels, x => x);
            _e_type.Save(e.Type);
            _e_credits.Save(e.Credits, x => new CreditEdit { Performer = x.Performer.PerformerId, Role = x.Role });
            _e_performance_grouping.Save(e.PerformanceGrouping);

            // Placeholder performers referenced by new main performers or new credits go into the
            // same edit. added_fakes limits each id to one entry. For example, id X appearing in
            // both lists is added by the first loop; in the second loop added_fakes.Add(X) returns
            // false, so X is skipped. Ids missing from _fakes are recorded but add nothing.
            var added_fakes = new HashSet<long>();
            foreach (var x in e.MainPerformers.AddValues)
            {
                if (added_fakes.Add(x) && _fakes.TryGetValue(x, out var fake))
                    le.Performers.Add(fake.Fake);
            }
            foreach (var x in e.Credits.AddValues.Select(x => x.Performer))
            {
                if (added_fakes.Add(x) && _fakes.TryGetValue(x, out var fake))
                    le.Performers.Add(fake.Fake);
            }

            // A newly chosen image is uploaded first so the edit can hold the broker's image. Its
            // edit value must be a FakeBrokerImage or the cast throws. If the upload fails, no
            // library edit is sent.
            if (_e_main_image.property_changed && _e_main_image.property_preference == EditUnitChoice.Edit && _e_main_image.property_has_edit)
            {
                RootBase.Instance.Broker.Images.AddImage(((FakeBrokerImage)_e_main_image.property_value_edit).Data, new ResultCallback<Zalsabex.Broker.Api.Image>(imgres =>
                {
                    if (imgres.IsSuccess)
                    {
                        e.MainImage.EditValue = imgres.Value;
                        _root.Broker.Library.Edit(le, new ResultCallback(res => cb(res.Status)));
                    }
                    else
                    {
                        cb(imgres.Status);
                    }
                }));
            }
            else
            {
                // In every other case the image unit writes its own state, like the other units.
                _e_main_image.Save(e.MainImage);
                _root.Broker.Library.Edit(le, new ResultCallback(res => cb(res.Status)));
            }
        }

        /// <summary>
        /// Does nothing; the loaded info and units stay as they are.
        /// </summary>
        public void method_discard() { }

        /// <summary>
        /// Null before a load. Afterwards it lists local images, then metadata images, then added
        /// images. All three lists must be non-null, since Concat throws on null.
        /// </summary>
        public IList<Zalsabex.Broker.Api.Image> property_images { get { return _albumedit == null ? null : _albumedit.Images.LocalValues.Concat(_albumedit.Images.MetadataValues).Concat(_albumedit.Images.AddValues).ToList(); } }
        public AlbumLite property_album { get { return _albumedit?.Album; } }

        public StringEditUnit property_title { get { return _e_title; } }
        public StringEditUnit property_version { get { return _e_version; } }
        public StringEditUnit property_performed_by { get { return _e_performed_by; } }
        public StringEditUnit property_country { get { return _e_country; } }
        public StringEditUnit property_product_code { get { return _e_product_code; } }
        public StringEditUnit property_catalog_number { get { return _e_catalog_number; } }
        public DateEditUnit property_original_release_date { get { return _e_original_release_date; } }
        public DateEditUnit property_release_date { get { return _e_release_date; } }
        public DateEditUnit property_recording_start_date { get { return _e_recording_start_date; } }
        public DateEditUnit property_recording_end_date { get { return _e_recording_end_date; } }
        public BoolEditUnit property_is_compilation { get { return _e_is_compilation; } }
        public BoolEditUnit property_is_live { get { return _e_is_live; } }
        public BoolEditUnit property_is_bootleg { get { return _e_is_bootleg; } }
        public BoolEditUnit property_is_pick { get { return _e_is_pick; } }
        public BoolEditUnit property_is_explicit { get { return _e_is_explicit; } }
        public BoolEditUnit property_is_hidden { get { return _e_is_hidden; } }
        public IntEditUnit property_rating { get { return _e_rating; } }
        public PerformersEditUnit property_main_performers { get { return _e_main_performers; } }
        public StringsEditUnit property_genres { get { return _e_genres; } }
        public StringsEditUnit property_labels { get { return _e_labels; } }
        public EnumEditUnit<AlbumType> property_type { get { return _e_type; } }
        public ImageEditUnit property_main_image { get { return _e_main_image; } }
        public CreditsEditUnit property_credits { get { return _e_credits; } }
        public PerformanceGroupingEditUnit property_performance_grouping { get { return _e_performance_grouping; } }
    }
}
