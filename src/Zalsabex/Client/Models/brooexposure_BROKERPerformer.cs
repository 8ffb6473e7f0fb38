/*
 * Adds derived values and methods to Performer for the Zendazo layer. Subscribe runs the change
 * handler once and then attaches it to Changed; each change clears the cached image list and
 * notifies RootBase. Other getters read the performer directly: the external id is returned only
 * when it has the ZalsabexPerformer type, and the active years come from YearsActive. The
 * biography request is passed to RootBase's localization service, which delivers the result
 * through a callback.
 */
using System;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(Performer))]
	[Zendazo.ExposeProperty("is_available",            "IsAvailable")]
	[Zendazo.ExposeProperty("biography",               "Biography")]
	[Zendazo.ExposeProperty("classical_biography",     "ClassicalBiography")]
	[Zendazo.ExposeProperty("periods",                 "Periods")]
	[Zendazo.ExposeProperty("country",                 "Country")]
	[Zendazo.ExposeProperty("type",                    "Type")]
	[Zendazo.ExposeProperty("member_of",               "MemberOf")]
	[Zendazo.ExposeProperty("members",                 "Members")]
	[Zendazo.ExposeProperty("conducted",               "Conducted")]
	[Zendazo.ExposeProperty("conductors",              "Conductors")]
	[Zendazo.ExposeProperty("founded",                 "Founded")]
	[Zendazo.ExposeProperty("founders",                "Founders")]
	[Zendazo.ExposeProperty("also_performed_as",       "AlsoPerformedAs")]
	[Zendazo.ExposeProperty("similar_to",              "SimilarTo")]
	[Zendazo.ExposeProperty("composer_similar_to",     "ComposerSimilarTo")]
	[Zendazo.ExposeProperty("influenced",              "Influenced")]
	[Zendazo.ExposeProperty("followed",                "Followed")]
	[Zendazo.ExposeProperty("collaborator_with",       "CollaboratorWith")]
	[Zendazo.ExposeProperty("is_associated_with",      "IsAssociatedWith")]
	[Zendazo.ExposeProperty("studied_with",            "StudiedWith")]
	[Zendazo.ExposeProperty("relative_of",             "RelativeOf")]
	[Zendazo.ExposeProperty("sibling_of",              "SiblingOf")]
	[Zendazo.ExposeProperty("child_of",                "ChildOf")]
	[Zendazo.ExposeProperty("parent_of",               "ParentOf")]
	[Zendazo.ExposeProperty("grandparent_of",          "GrandparentOf")]
	[Zendazo.ExposeProperty("grandchild_of",           "GrandchildOf")]
	[Zendazo.ExposeProperty("married_to",              "MarriedTo")]
	[Zendazo.ExposeProperty("catalog_numbering_systems", "CatalogNumberingSystemNames")]
	[Zendazo.ExposeProperty("related_urls",            "RelatedUrls")]
    [Zendazo.ExposeProperty("genres",                  "Genres")]
    [Zendazo.ExposeProperty("local_genres",            "LocalGenres")]
    [Zendazo.ExposeProperty("metadata_genres",         "MetadataGenres")]
	[Zendazo.ExposeProperty("edit_genres",             "EditGenres")]
	[Zendazo.ExposeProperty("external_performer_id",   "ExternalPerformerId")]
	[Zendazo.ExposeMethod("discard", "Destroy")]
    public static class brooexposure_BROKERPerformer
	{
		// Per-performer cache of the image list; null means it has not been built since the last
		// change.
		static AttachedProperty<Performer, ListDataSource<Image>> AllHighResImagesProperty = new (performer => null);

		public static void Subscribe(Performer performer, Zendazo.BrooContext cx)
		{
			// The initial call clears any earlier cache and notifies before later changes arrive.
			ev_changed(performer);
			performer.Changed += ev_changed;
		}

		public static void Unsubscribe(Performer performer, Zendazo.BrooContext cx)
		{
			performer.Changed -= ev_changed;
		}

        private static void ev_changed(PerformerLite performerlite)
        {
            var performer = (performerlite as Performer);
            // Clearing makes property_get_all_highres_images rebuild from the current Photo.
            AllHighResImagesProperty.Set(performer, null);
            RootBase.Instance.NotifyChanged(performer);
        }

        public static Sooid? property_get_zalsabex_performer_id(Performer performer)
		{
			// Returns null both when there is no external id and when its type is any other
			// SooidType, so callers get an id only of the ZalsabexPerformer type.
			if (performer.ExternalPerformerId == null || performer.ExternalPerformerId.Value.Type != SooidType.ZalsabexPerformer)
			{
				return null;
			}
			return performer.ExternalPerformerId.Value;
		}

		public static ListDataSource<Image> property_get_all_highres_images(Performer performer)
		{
			var images = AllHighResImagesProperty.Get(performer);
			if (images == null)
			{
				// Holds exactly one element, Photo, even when Photo is null, because the array is
				// always built with one slot.
				AllHighResImagesProperty.Set(performer, images = new [] {performer.Photo}.ToListDataSource());
			}
			return images;
		}

        public static int? property_get_min_year_active(Performer performer)
        {
            // Null when YearsActive is null; otherwise whatever StartYear holds.
            return performer.YearsActive?.StartYear;
        }

        public static int? property_get_max_year_active(Performer performer)
        {
            // Null when YearsActive is null; otherwise whatever EndYear holds.
            return performer.YearsActive?.EndYear;
        }

        public static void method_delete_image(Performer performer, string key)
		{
		}

		public static void method_set_main_image(Performer performer, string key)
		{
		}

		// Passes both the external and the internal performer id with the key "biography". The
		// lambda forwards the result unchanged to cb.
		public static void method_get_localized_biography(this Performer performer, Action<LocalizedDescriptionContainer> cb)
		{
			RootBase.Instance.Localization.GetLocalizedTextForBroo(performer.ExternalPerformerId, performer.PerformerId, "biography", result => { cb(result); }, null);
		}
	}
}
