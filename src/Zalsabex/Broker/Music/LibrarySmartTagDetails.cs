/*
 * Presents a smart tag, whose contents come from stored query criteria, to broker clients for one
 * viewing profile. CriteriaType reports which kind of criteria the tag holds. GetCriteria reads
 * the stored criteria inside Post and calls back on the client context. Private helpers run album,
 * performer, work or track focus queries synchronously for the viewer's profile.
 */
using System.Collections.Generic;
using Zalsabex.Concurrency;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    public class LibrarySmartTagDetails : LibraryTagDetails<LibrarySmartTagDetails>, Broker.Api.SmartTag
    {
        private readonly LibrarySmartTag _tag;

#region Protected

        public LibrarySmartTagDetails(Library library, Profile profile, LibrarySmartTag tag)
            : base(library, profile, tag)
        {
            _tag = tag;
        }

        public string CriteriaType
        {
            get
            {
                Api.SmartTagCriteria criteria = _tag.Criteria;

                // Checks run in a fixed order and the first non-null kind wins: criteria carrying
                // both album and track parts report "album", and criteria with none of the five
                // report "unknown".
                if (criteria.AlbumCriteria != null)
                    return "album";
                else if (criteria.TrackCriteria != null)
                    return "track";
                else if (criteria.PerformerCriteria != null)
                    return "performer";
                else if (criteria.WorkCriteria != null)
                    return "work";
                else if (criteria.ComposerCriteria != null)
                    return "composer";
                else
                    return "unknown";
            }
        }

        List<LibraryAlbum> _OneShotAlbumQuery(AlbumQueryCriteria criteria)
        {
            // Built for the viewer's profile and performed at once; the list comes straight back
            // without going through the library's query manager.
            LibraryAlbumFocusQuery query = new LibraryAlbumFocusQuery(_library, _profile.ProfileId, criteria);
            
            return query.Perform();
        }

        List<LibraryPerformer> _OneShotPerformerQuery(PerformerQueryCriteria criteria)
        {
            LibraryPerformerFocusQuery query = new LibraryPerformerFocusQuery(_library, _profile.ProfileId, criteria);

            return query.Perform();
        }

        List<LibraryWork> _OneShotWorkQuery(WorkQueryCriteria criteria)
        {
            LibraryWorkFocusQuery query = new LibraryWorkFocusQuery(_library, _profile.ProfileId, criteria);

            return query.Perform();
        }

        List<LibraryTrack> _OneShotTrackQuery(TrackQueryCriteria criteria)
        {
            LibraryTrackFocusQuery query = new LibraryTrackFocusQuery(_library, _profile.ProfileId, criteria);

            return query.Perform();
        }

#endregion

#region SmartTag

        public void GetCriteria(ResultCallback<Api.SmartTagCriteria> cb_result)
        {
            Post((clientcx) =>
            {
                var criteria = _tag.Criteria;

                clientcx.Post(() =>
                {
                    cb_result(criteria);
                });
            });
        }

#endregion
    }
}
