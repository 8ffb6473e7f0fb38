/*
 * Exposes SwimDescription's genres, tags and labels as string lists, cached per description in
 * attached properties. The first read builds each list from the description's own values. When
 * AlbumCriteria is set, it also asks the library to deserialize that criteria. When the callback
 * arrives, it appends the album focus's values, caches the longer list and raises a change
 * notification so readers fetch again. Later reads return the cached list with no further query,
 * so each description is deserialized at most once per property.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Client.Models
{
    [Extension(typeof(SwimDescription))]
    [ExposeProperty("limit_to_seed", "LimitToSeed")]
    [ExposeProperty("is_play_artist", "IsPlayArtist")]
    [ExposeProperty("playlists", "Playlists")]
    [ExposeProperty("composers", "Composers")]
    [ExposeProperty("performers", "Performers")]
    [ExposeProperty("tracks", "Tracks")]
    [ExposeProperty("albums", "Albums")]
    [ExposeProperty("works", "Works")]
    [ExposeProperty("performances", "Performances")]
    public static class brooexposure_BROKERSwimDescription
    {
        /// <summary>
        /// The factory returns null, so Get yields null until a list has been Set. Null therefore
        /// marks a list that has not been built yet.
        /// </summary>
        static AttachedProperty<SwimDescription, IList<string>> GenresProperty = new AttachedProperty<SwimDescription, IList<string>>(factory: s => null);
        static AttachedProperty<SwimDescription, IList<string>> LabelsProperty = new AttachedProperty<SwimDescription, IList<string>>(factory: s => null);
        static AttachedProperty<SwimDescription, IList<string>> TagsProperty = new AttachedProperty<SwimDescription, IList<string>>(factory: s => null);

        public static IList<string> property_get_genres(SwimDescription d)
        {
            IList<string> properties = GenresProperty.Get(d);

            if (properties == null)
            {
                // The description's own genres come first, and album genres are appended after
                // them.
                properties = d.Genres.ToList();

                if (d.AlbumCriteria != null)
                {
                    // The callback reassigns the captured properties variable. If the callback
                    // runs before the Set below, that Set caches the combined list. If it runs
                    // later, the Set first caches the base list and the callback replaces it.
                    RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new ResultCallback<AlbumQueryCriteria>(res =>
                    {
                        properties = properties.Concat((new AlbumFocus(res.Value)).property_genres.Select(x => x.Value)).ToList();
                        GenresProperty.Set(d, properties);
                        // Observers that re-read after this notification hit the cache and get the
                        // combined list.
                        RootBase.Instance.NotifyChanged(d);
                    }));
                }

                GenresProperty.Set(d, properties);
            }

            return properties;
        }

        public static IList<string> property_get_tags(SwimDescription d)
        {
            IList<string> properties = TagsProperty.Get(d);

            if (properties == null)
            {
                // Only each tag's Name is kept, matching the Value.Name taken from the album focus
                // below.
                properties = d.Tags.Select(x => x.Name).ToList();

                if (d.AlbumCriteria != null)
                {
                    RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new ResultCallback<AlbumQueryCriteria>(res =>
                    {
                        properties = properties.Concat((new AlbumFocus(res.Value)).property_tags.Select(x => x.Value.Name)).ToList();
                        TagsProperty.Set(d, properties);
                        RootBase.Instance.NotifyChanged(d);
                    }));
                }

                TagsProperty.Set(d, properties);
            }

            return properties;
        }

        public static IList<string> property_get_labels(SwimDescription d)
        {
            IList<string> properties = LabelsProperty.Get(d);

            if (properties == null)
            {
                properties = d.Labels.ToList();

                if (d.AlbumCriteria != null) {
                    // Same two-stage caching as genres and tags: the base labels are cached at
                    // once, and the album labels are added when deserialization completes.
                    RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new ResultCallback<AlbumQueryCriteria>(res =>
                    {
                        properties = properties.Concat((new AlbumFocus(res.Value)).property_labels.Select(x => x.Value)).ToList();
                        LabelsProperty.Set(d, properties);
                        RootBase.Instance.NotifyChanged(d);
                    }));
                }

                LabelsProperty.Set(d, properties);
            }

            return properties;
        }
    }
}
