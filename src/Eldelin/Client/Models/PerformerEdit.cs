/*
 * Loads one performer's editable details from the broker library into per-field edit units and
 * writes the changes back as a library edit. method_load chooses the V2 or legacy request and runs
 * ev_load on success, which sorts the genre lists and rebuilds all units. method_save reads those
 * units, so it needs a completed load. When a new main image was chosen, method_save uploads it
 * first and only then submits the edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Client.Models;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    public class PerformerEdit
    {
        readonly RootBase _root;
        /// <summary>
        /// Last loaded info; null until ev_load runs, which property_performer and property_images
        /// check.
        /// </summary>
        PerformerEditInfo _e;
        StringEditUnit _e_name;
        EnumEditUnit<PerformerType> _e_type;
        StringEditUnit _e_last_first_name;
        StringEditUnit _e_birth_place;
        StringEditUnit _e_death_place;
        StringEditUnit _e_country;
        DateEditUnit _e_birth_date;
        DateEditUnit _e_death_date;
        StringsEditUnit _e_genres;
        ImageEditUnit _e_main_image;
        BoolEditUnit _e_is_classical_composer;

        public PerformerEdit(RootBase root)
        {
            _root = root;
        }

        /// <summary>
        /// cb receives the status on both success and failure; the units are replaced only on
        /// success.
        /// </summary>
        public void method_load(PerformerBase performer, Action<string> cb)
        {
            var lib = _root.Broker.Library;

            // Newer libraries accept a parameter object that adds language preferences; older ones
            // take the performer directly.
            if (lib.SupportsGetPerformerEditInfoV2)
            {
                var p = new PerformerEditInfoParameters
                {
                    Performers = new List<PerformerBase> { performer },
                    LanguagePreferences = _root.Localization.LanguagePreferences
                };
                lib.GetPerformerEditInfoV2(p, new ResultCallback<PerformerEditInfo>(res =>
                {
                    if (res.IsSuccess) ev_load(res.Value);
                    cb(res.Status);
                }));
            }
            else
            {
                lib.GetPerformerEditInfo(performer, new ResultCallback<PerformerEditInfo>(res =>
                {
                    if (res.IsSuccess) ev_load(res.Value);
                    cb(res.Status);
                }));
            }

            // Fires after the request call returns, whether or not the data has arrived yet;
            // ev_load notifies again.
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Calling this before a successful load throws on _e.Performer. No placeholder performers
        /// are collected here, since none of these units holds performers.
        /// </summary>
        public void method_save(Action<string> cb)
        {
            var le = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.PerformerEdit();

            le.Performers.Add(e);
            e.PerformerId = _e.Performer.PerformerId;

            _e_name.Save(e.Name);
            _e_type.Save(e.Type);
            _e_last_first_name.Save(e.LastFirstName);
            _e_birth_place.Save(e.BirthPlace);
            _e_death_place.Save(e.DeathPlace);
            _e_country.Save(e.Country);
            _e_birth_date.Save(e.BirthDate);
            _e_death_date.Save(e.DeathDate);
            _e_genres.Save(e.Genres, x => x);
            _e_is_classical_composer.Save(e.IsClassicalComposer);

            // A new main image is uploaded first, and its edit value must be a FakeBrokerImage.
            // The returned broker image goes into the edit; if the upload fails, cb gets that
            // status and nothing is submitted.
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
                _e_main_image.Save(e.MainImage);
                _root.Broker.Library.Edit(le, new ResultCallback(res => cb(res.Status)));
            }
        }

        /// <summary>
        /// Replaces every unit, so edits held in the previous units are dropped on reload.
        /// </summary>
        void ev_load(PerformerEditInfo e)
        {
            _e = e;

            // Each genre list, including the combined Values, is sorted with the default string
            // comparer; null lists stay null.
            if (e.Genres.LocalValues != null)
                e.Genres.LocalValues = e.Genres.LocalValues.OrderBy(x => x).ToList();
            if (e.Genres.MetadataValues != null)
                e.Genres.MetadataValues = e.Genres.MetadataValues.OrderBy(x => x).ToList();
            if (e.Genres.AddValues != null)
                e.Genres.AddValues = e.Genres.AddValues.OrderBy(x => x).ToList();
            if (e.Genres.Values != null)
                e.Genres.Values = e.Genres.Values.OrderBy(x => x).ToList();

            _e_name = new StringEditUnit(e.Name);
            _e_type = new EnumEditUnit<PerformerType>(e.Type);
            _e_last_first_name = new StringEditUnit(e.LastFirstName);
            _e_birth_place = new StringEditUnit(e.BirthPlace);
            _e_death_place = new StringEditUnit(e.DeathPlace);
            _e_country = new StringEditUnit(e.Country);
            _e_birth_date = new DateEditUnit(e.BirthDate);
            _e_death_date = new DateEditUnit(e.DeathDate);
            _e_genres = new StringsEditUnit(e.Genres, genres: true);
            _e_main_image = new ImageEditUnit(dynamic_images: false, e.MainImage);
            _e_is_classical_composer = new BoolEditUnit(e.IsClassicalComposer);

            _root.NotifyChanged(this);
        }

        public PerformerLite property_performer { get { return _e?.Performer; } }

        public void method_discard() { }

        /// <summary>
        /// Null before a load. Afterwards it lists local, then metadata, then added images, and
        /// Concat requires each of the three lists to be non-null.
        /// </summary>
        public IList<Zalsabex.Broker.Api.Image> property_images { get { return _e == null ? null : _e.Images.LocalValues.Concat(_e.Images.MetadataValues).Concat(_e.Images.AddValues).ToList(); } }

        public StringEditUnit property_name { get { return _e_name; } }
        public EnumEditUnit<PerformerType> property_type { get { return _e_type; } }
        public StringEditUnit property_last_first_name { get { return _e_last_first_name; } }
        public StringEditUnit property_birth_place { get { return _e_birth_place; } }
        public StringEditUnit property_death_place { get { return _e_death_place; } }
        public StringEditUnit property_country { get { return _e_country; } }
        public DateEditUnit property_birth_date { get { return _e_birth_date; } }
        public DateEditUnit property_death_date { get { return _e_death_date; } }
        public StringsEditUnit property_genres { get { return _e_genres; } }
        public ImageEditUnit property_main_image { get { return _e_main_image; } }
        public BoolEditUnit property_is_classical_composer { get { return _e_is_classical_composer; } }
    }
}
