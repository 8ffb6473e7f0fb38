/*
 * Loads a performer's edit info from the broker library, wraps each field in an edit unit, and
 * sends the staged changes back as one library edit. method_load uses the V2 request when the
 * library supports it; on either path a successful result goes to ev_load, which sorts the genre
 * lists, rebuilds every edit unit and notifies the root. method_save reads _e and the units that
 * ev_load creates, so it relies on a completed load. When the main image is a new local edit, it
 * is uploaded first, and the library edit is sent only after that upload succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// One performer's edit session — load, stage, save. Owns the editable state.
	/// </summary>
	public class PerformerEdit
	{
		private readonly RootBase _root;
		/// <summary>
		/// Holds the last loaded edit info; it stays null until a load succeeds, which makes
		/// property_performer and property_images return null.
		/// </summary>
		private PerformerEditInfo _e;

		// these track the state of the edit
		private StringEditUnit _e_name;
		/// <summary>
		/// These units stay null until ev_load runs, so the property getters below return null
		/// before a successful load.
		/// </summary>
		private EnumEditUnit<PerformerType> _e_type;
		private StringEditUnit _e_last_first_name;
		private StringEditUnit _e_birth_place;
		private StringEditUnit _e_death_place;
		private StringEditUnit _e_country;
		private DateEditUnit _e_birth_date;
		private DateEditUnit _e_death_date;
		private StringsEditUnit _e_genres;
		private ImageEditUnit _e_main_image;
		private BoolEditUnit _e_is_classical_composer;

		public PerformerEdit(RootBase root)
		{
			_root = root;
		}

		public PerformerLite property_performer { get { return _e?.Performer; } }

		/// <summary>
		/// The callback gets the result status whether or not the load succeeded; ev_load runs only
		/// on success, so a failed load keeps the previous state.
		/// </summary>
		public void method_load(PerformerBase performer, Action<string> cb)
		{
			var library = _root.Broker.Library;
			if (library.SupportsGetPerformerEditInfoV2)
			{
				var pars = new PerformerEditInfoParameters
				{
					Performers          = new List<PerformerBase> { performer },
					LanguagePreferences = _root.Localization.LanguagePreferences,
				};
				library.GetPerformerEditInfoV2(pars, res =>
				{
					if (res.IsSuccess)
						ev_load(res.Value);
					cb(res.Status);
				});
			}
			else
			{
				library.GetPerformerEditInfo(performer, res =>
				{
					if (res.IsSuccess)
						ev_load(res.Value);
					cb(res.Status);
				});
			}
			// Raised once the request is started, independent of its outcome; ev_load raises
			// another notification when data arrives.
			_root.NotifyChanged(this);
		}

		public void method_save(Action<string> cb)
		{
			var le = new LibraryEdit();
			var e = new Zalsabex.Broker.Api.PerformerEdit();
			le.Performers.Add(e);
			// Reads _e, so this needs a successful load first.
			e.PerformerId = _e.Performer.PerformerId;
			_e_name.Save(e.Name);
			_e_type.Save(e.Type);
			_e_last_first_name.Save(e.LastFirstName);
			_e_birth_place.Save(e.BirthPlace);
			_e_death_place.Save(e.DeathPlace);
			_e_country.Save(e.Country);
			_e_birth_date.Save(e.BirthDate);
			_e_death_date.Save(e.DeathDate);
			// The identity selector makes each genre string its own saved value.
			_e_genres.Save(e.Genres, x => x);
			_e_is_classical_composer.Save(e.IsClassicalComposer);
			// A new image counts only when it is changed, chosen as the edit and present; the cast
			// below treats such an edit value as a local import whose data must be uploaded.
			if (_e_main_image.property_changed && _e_main_image.property_preference == EditUnitChoice.Edit && _e_main_image.property_has_edit)
			{
				//This requires us to upload locally referenced images first.
				RootBase.Instance.Broker.Images.AddImage(((FakeBrokerImage)(object)_e_main_image.property_value_edit).Data, imgres =>
				{
					// If the upload fails, the library edit is never sent and the callback
					// receives the upload status instead.
					if (imgres.IsSuccess)
					{
						// _e_main_image.Save is skipped in this branch, so the uploaded image
						// returned by the broker is the only main-image value written into the
						// edit.
						e.MainImage.EditValue = imgres.Value;
						_root.Broker.Library.Edit(le, res => cb(res.Status));
					}
					else
						cb(imgres.Status);
				});
			}
			else
			{
				// The image is unchanged or not a new edit, so its state is copied as is and the
				// edit is sent at once.
				_e_main_image.Save(e.MainImage);
				_root.Broker.Library.Edit(le, res => cb(res.Status));
			}
		}

		private void ev_load(PerformerEditInfo e)
		{
			_e = e;
			// Each genre list is sorted ascending before the edit units are built; a null list
			// stays null.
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
			_e_genres = new StringsEditUnit(e.Genres, true);
			_e_main_image = new ImageEditUnit(false, e.MainImage);
			_e_is_classical_composer = new BoolEditUnit(e.IsClassicalComposer);
			_root.NotifyChanged(this);
		}

		public void method_discard()
		{

		}

		#region property_images
		public IList<Image> property_images
		{
			get
			{
				// Joins local, metadata and added images in that order, treating a null list as
				// empty, and builds a new list on every call; for example 1 local, 2 metadata and
				// no added images give 3 images.
				if (_e != null)
					return (_e.Images.LocalValues ?? Enumerable.Empty<Image>())
						.Concat(_e.Images.MetadataValues ?? Enumerable.Empty<Image>())
						.Concat(_e.Images.AddValues ?? Enumerable.Empty<Image>())
						.ToList();
				return null;
			}
		}
		#endregion

		#region property_name
		public StringEditUnit property_name
		{
			get { return _e_name; }
		}
		#endregion

		#region property_type
		public EnumEditUnit<PerformerType> property_type
		{
			get { return _e_type; }
		}
		#endregion

		#region property_last_first_name
		public StringEditUnit property_last_first_name
		{
			get { return _e_last_first_name; }
		}
		#endregion

		#region property_birth_place
		public StringEditUnit property_birth_place
		{
			get { return _e_birth_place; }
		}
		#endregion

		#region property_death_place
		public StringEditUnit property_death_place
		{
			get { return _e_death_place; }
		}
		#endregion

		#region property_country
		public StringEditUnit property_country
		{
			get { return _e_country; }
		}
		#endregion

		#region property_birth_date
		public DateEditUnit property_birth_date
		{
			get { return _e_birth_date; }
		}
		#endregion

		#region property_death_date
		public DateEditUnit property_death_date
		{
			get { return _e_death_date; }
		}
		#endregion

		#region property_genres
		public StringsEditUnit property_genres
		{
			get { return _e_genres; }
		}
		#endregion

		#region property_main_image
		public ImageEditUnit property_main_image
		{
			get { return _e_main_image; }
		}
		#endregion

		#region property_is_classical_composer
		public BoolEditUnit property_is_classical_composer
		{
			get { return _e_is_classical_composer; }
		}
		#endregion

	}
}
