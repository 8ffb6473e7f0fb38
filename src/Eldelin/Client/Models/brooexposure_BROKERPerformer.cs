/*
 * Exposes Performer members to script code and adds computed ones: the Zalsabex external id, the
 * active year range, a high-resolution image list and a localized biography. The image list is
 * cached per performer in an attached property. Subscribe clears it and notifies the root on every
 * Changed event, and Unsubscribe stops that.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using System;
using System.Security.Cryptography;

namespace Eldelin.Client.Models
{
	[Extension(typeof(Performer))]
	[ExposeProperty("is_available", "IsAvailable")]
	[ExposeProperty("biography", "Biography")]
	[ExposeProperty("classical_biography", "ClassicalBiography")]
	[ExposeProperty("periods", "Periods")]
	[ExposeProperty("country", "Country")]
	[ExposeProperty("type", "Type")]
	[ExposeProperty("member_of", "MemberOf")]
	[ExposeProperty("members", "Members")]
	[ExposeProperty("conducted", "Conducted")]
	[ExposeProperty("conductors", "Conductors")]
	[ExposeProperty("founded", "Founded")]
	[ExposeProperty("founders", "Founders")]
	[ExposeProperty("also_performed_as", "AlsoPerformedAs")]
	[ExposeProperty("similar_to", "SimilarTo")]
	[ExposeProperty("composer_similar_to", "ComposerSimilarTo")]
	[ExposeProperty("influenced", "Influenced")]
	[ExposeProperty("followed", "Followed")]
	[ExposeProperty("collaborator_with", "CollaboratorWith")]
	[ExposeProperty("is_associated_with", "IsAssociatedWith")]
	[ExposeProperty("studied_with", "StudiedWith")]
	[ExposeProperty("relative_of", "RelativeOf")]
	[ExposeProperty("sibling_of", "SiblingOf")]
	[ExposeProperty("child_of", "ChildOf")]
	[ExposeProperty("parent_of", "ParentOf")]
	[ExposeProperty("grandparent_of", "GrandparentOf")]
	[ExposeProperty("grandchild_of", "GrandchildOf")]
	[ExposeProperty("married_to", "MarriedTo")]
	[ExposeProperty("catalog_numbering_systems", "CatalogNumberingSystemNames")]
	[ExposeProperty("related_urls", "RelatedUrls")]
	[ExposeProperty("genres", "Genres")]
	[ExposeProperty("local_genres", "LocalGenres")]
	[ExposeProperty("metadata_genres", "MetadataGenres")]
	[ExposeProperty("edit_genres", "EditGenres")]
	[ExposeProperty("external_performer_id", "ExternalPerformerId")]
	[ExposeMethod("discard", "Destroy")]
	public static class brooexposure_BROKERPerformer
	{
		// Per-performer cache. Null means not built yet.
		readonly static AttachedProperty<Performer, ListDataSource<Image>> AllHighResImagesProperty = new AttachedProperty<Performer, ListDataSource<Image>>(performer => null);

		public static void Subscribe(Performer performer, BrooContext cx)
		{
			// Clears the cache and notifies once before attaching, so the first read is fresh.
			ev_changed(performer);
			performer.Changed += ev_changed;
		}

		public static void Unsubscribe(Performer performer, BrooContext cx)
		{
			performer.Changed -= ev_changed;
		}

		static void ev_changed(PerformerLite performerlite)
		{
			var performer = (Performer)performerlite;
			AllHighResImagesProperty.Set(performer, null);
			RootBase.Instance.NotifyChanged(performer);
		}

		// Returns the external id only when it is of the Zalsabex type. A missing id or an id of
		// any other type gives null.
		public static Sooid? property_get_zalsabex_performer_id(Performer performer)
		{
			if(performer.ExternalPerformerId==null)
			{
				return null;
			}

			if(performer.ExternalPerformerId.Value.Type != Sooid.IdType.Zalsabex)
			{
				return null;
			}

			return performer.ExternalPerformerId;
		}

		public static ListDataSource<Image> property_get_all_highres_images(Performer performer)
		{
			var ds = AllHighResImagesProperty.Get(performer);
			if (ds == null)
				AllHighResImagesProperty.Set(performer, ds = new Image[] { performer.Photo }.ToListDataSource());

			return ds;
		}

		// Gives null when YearsActive is missing, or else its StartYear; the max property gives
		// its EndYear the same way.
		public static int? property_get_min_year_active(Performer performer)
		{
			if (performer.YearsActive != null)
			{
				return performer.YearsActive.StartYear;
			}

			return null;
		}

		public static int? property_get_max_year_active(Performer performer)
		{
			if (performer.YearsActive != null)
			{
				return performer.YearsActive.EndYear;
			}

			return null;
		}

		public static void method_delete_image(Performer performer, string key)
		{
		}

		public static void method_set_main_image(Performer performer, string key)
		{
		}

		// Looks up the "biography" text by both the external and the local performer id. The
		// result arrives through cb.
		public static void method_get_localized_biography(this Performer performer, Action<LocalizedDescriptionContainer> cb)
		{
			RootBase.Instance.Localization.GetLocalizedTextForBroo(performer.ExternalPerformerId, performer.PerformerId, "biography", cb);
		}
	}

}
