/*
 * Finds the library's tags that one viewer profile can see, filters them and sorts them for a tag
 * list query, and converts tag and tag-item criteria to and from versioned binary messages. The
 * query object captures the library, the viewer profile and a normalized text filter at
 * construction. Perform then walks every tag, builds per-profile details, keeps those that Accepts
 * passes and sorts them with the nested comparer. Accepts and Ordering are also public, so a
 * caller can test or order single items against the same rules. Diagnostic key and description
 * come from the shared key helpers, built from the same library, profile and criteria.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Zalsabex.Broker.Api;
using Eldelin.Broker;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music
{
   /// <summary>
   /// Holds the criteria and the resolved profile for one query; the comparer and filter text are
   /// derived once in the constructor and reused for every item.
   /// </summary>
   internal sealed class LibraryTagFocusQuery : IQueryCriteria<LibraryTagDetails>, IDiagKeyedCriteria
   {
      private readonly _TagQueryOrdering _ordering;
      private readonly Library _library;
      private readonly Sooid _profileid;
      private readonly TagQueryCriteria _criteria;
      private readonly string _textfilter;
      private Profile _profile;

      public byte[] BuildDiagKeyBytes() => MusicQueryShareKeys.Tag(_library, _profileid, _criteria);
      public string DiagDescription => MusicQueryShareKeys.Describe(_criteria.Ordering.Ordering, _criteria.Ordering.Direction, _criteria);

      public LibraryTagFocusQuery(Library library, Sooid profileid, TagQueryCriteria criteria)
      {
         _profileid = profileid;
         // The profile object is looked up once here, and Accepts compares tags to it by
         // reference, so details must be built against this same instance.
         _profile = (Profile)library.State.Accounts.GetProfile(profileid);
         _library = library;
         _criteria = criteria;
         // The filter is normalized in the same way as tag names in _Accepts, so both sides of the
         // Contains test share one form.
         _textfilter = _Normalize(_criteria.TextFilter);
         _ordering = new _TagQueryOrdering(criteria.Ordering);
      }

      /// <summary>
      /// Decomposes to FormD and lowercases invariantly, so accents become separate combining
      /// marks; for example "Émile" becomes "e" plus a combining acute followed by "mile", which
      /// contains the filter "e". A null input gives null, meaning no filter.
      /// </summary>
      private string _Normalize(string s)
      {
         if (s == null) return null;
         s = s.Normalize(System.Text.NormalizationForm.FormD);
         return s.ToLowerInvariant();
      }

      public List<LibraryTagDetails> Perform()
      {
         var results = new List<LibraryTagDetails>();

         // Details are built for every tag before filtering, because the filter reads fields of
         // the details such as the name and the viewer profile.
         foreach (var tag in _library.TagManager.Tags)
         {
            var details = tag.GetDetails(_library, _profile);
            if (Accepts(details)) results.Add(details);
         }

         results.Sort(_ordering);
         return results;
      }

      public bool Accepts(LibraryTagDetails tag) => _Accepts(tag);

      private bool _Accepts(LibraryTagDetails tag)
      {
         // A tag is kept only if it has references, is not deleted, is available, was built for
         // this query's viewer profile and, when a filter is set, its normalized name contains the
         // filter.
         if (!tag.LibraryTag.HasReferences) return false;
         if (tag.LibraryTag.IsDeleted) return false;
         if (!tag.LibraryTag.IsAvailable) return false;
         if (tag.ViewerProfile != _profile) return false;
         if (_textfilter != null && !_Normalize(tag.Name).Contains(_textfilter)) return false;

         // An empty RequireProfiles list means no profile filter; otherwise a tag with no profile
         // passes only when IncludeTagsWithNoProfile is exactly true, and any other tag passes
         // only if its profile id is in the list.
         if (_criteria.RequireProfiles.Count > 0)
         {
            if (tag.Profile == null)
            {
               return _criteria.IncludeTagsWithNoProfile == true;
            }
            else
            {
               if (!_criteria.RequireProfiles.Contains(tag.Profile.ProfileId)) return false;
            }
         }

         return true;
      }

      public IComparer<LibraryTagDetails> Ordering => _ordering;
      public int? EstimatedMaximumCount => null;
      public void NotifyEndUpdates() {}

      private sealed class _TagQueryOrdering : IComparer<LibraryTagDetails>
      {
         private readonly TagQueryOrdering _ordering;

         public _TagQueryOrdering(TagQueryOrdering ordering)
         {
            _ordering = ordering;
         }

         /// <summary>
         /// Orders by sort key, then by tag id, so tags with equal keys still get a fixed order.
         /// </summary>
         private int _CompareName(LibraryTag x, LibraryTag y)
         {
            var sc = x.SortKey.CompareTo(y.SortKey);
            if (sc == 0) return x.TagId.CompareTo(y.TagId);
            return sc;
         }

         private int _CompareModifiedTime(LibraryTag x, LibraryTag y)
         {
            // The arguments are swapped so that newer times come first by default; equal times
            // fall back to ascending tag id.
            var r = y.ModifiedTime.CompareTo(x.ModifiedTime);
            if (r == 0) return x.TagId.CompareTo(y.TagId);
            return r;
         }
         private int _CompareCreatedTime(LibraryTag x, LibraryTag y)
         {
            var r = y.CreatedTime.CompareTo(x.CreatedTime);
            if (r == 0) return x.TagId.CompareTo(y.TagId);
            return r;
         }

         /// <summary>
         /// Returns 1 when the requested direction matches the ordering's natural direction, and -1
         /// to reverse it. Default uses the natural direction, which is descending for dates
         /// and ascending for names.
         /// </summary>
         private int _Flip(OrderingDirection defdir)
         {
            var dir = _ordering.Direction;
            if (dir == OrderingDirection.Default) dir = defdir;
            if (dir != defdir) return -1;
            return 1;
         }

         /// <summary>
         /// Direction is applied by multiplying by _Flip. For example, CreatedTime with Ascending
         /// gives -1 times the newest-first comparison, so the oldest comes first. Any ordering
         /// value other than the two time values sorts by name.
         /// </summary>
         public int Compare(LibraryTagDetails x, LibraryTagDetails y)
         {
            switch (_ordering.Ordering)
            {
               case TagOrdering.CreatedTime:  return _Flip(OrderingDirection.Descending) * _CompareCreatedTime(x.LibraryTag, y.LibraryTag);
               case TagOrdering.ModifiedTime: return _Flip(OrderingDirection.Descending) * _CompareModifiedTime(x.LibraryTag, y.LibraryTag);
               default:                       return _Flip(OrderingDirection.Ascending)  * _CompareName(x.LibraryTag, y.LibraryTag);
            }
         }
      }
   }

   public static class TagQueryCriteriaSerializer
   {
      public static TagQueryCriteria Deserialize(Library library, byte[] bytes)
      {
         var msg = (MusicQuery.TagCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);
         // Only version 1 is read, and any other version throws FormatException. Absent ordering
         // or direction values become the enum's zero value.
         if (msg.Version != 1) throw new FormatException("unsupported version for tag query: " + msg.Version);

         return new TagQueryCriteria
         {
            UiLanguage       = msg.UiLanguage,
            Ordering         = new TagQueryOrdering
            {
               Ordering      = (TagOrdering)          msg.Ordering  .GetValueOrDefault(),
               Direction      = (OrderingDirection)   msg.Direction .GetValueOrDefault(),
            },
            TextFilter       = msg.TextFilter,
            RequireProfiles  = msg.RequireProfiles,
            IncludeTagsWithNoProfile = msg.IncludeTagsWithNoProfile,
         };
      }

      public static byte[] Serialize(Library library, TagQueryCriteria criteria)
      {
         // Writes version 1, the only version Deserialize accepts, and converts the enums to their
         // integer values for the message.
         return PELRAVIAMessageHelper.EncodeBinaryMessage(new MusicQuery.TagCriteria
         {
            Version         = 1,
            UiLanguage      = criteria.UiLanguage,
            Ordering        = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
            Direction       = ((int)criteria.Ordering.Direction).ToQueryEnum(),
            TextFilter      = criteria.TextFilter,
            RequireProfiles = criteria.RequireProfiles,
            IncludeTagsWithNoProfile = criteria.IncludeTagsWithNoProfile,
         });
      }
   }

   public static class TagItemQueryCriteriaSerializer
   {
      public static TagItemQueryCriteria Deserialize(Library library, byte[] bytes)
      {
         var msg = (MusicQuery.TagItemCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);
         // Tag-item criteria carry only language, ordering and text filter. Their version check
         // and message text are the same as those for tag criteria.
         if (msg.Version != 1) throw new FormatException("unsupported version for tag query: " + msg.Version);
         return new TagItemQueryCriteria
         {
            UiLanguage       = msg.UiLanguage,
            Ordering         = new TagItemQueryOrdering
            {
               Ordering      = (TagItemOrdering)     msg.Ordering  .GetValueOrDefault(),
               Direction     = (OrderingDirection)   msg.Direction .GetValueOrDefault(),
            },
            TextFilter       = msg.TextFilter,
         };
      }

      public static byte[] Serialize(Library library, TagItemQueryCriteria criteria)
      {
         return PELRAVIAMessageHelper.EncodeBinaryMessage(new MusicQuery.TagItemCriteria
         {
            Version         = 1,
            UiLanguage      = criteria.UiLanguage,
            Ordering        = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
            Direction       = ((int)criteria.Ordering.Direction).ToQueryEnum(),
            TextFilter      = criteria.TextFilter,
         });
      }
   }

   /// <summary>
   /// Provides a shared stateless instance for comparing tag details by their tag and profile.
   /// </summary>
   internal class LibraryTagDetailsEqualityComparer : IEqualityComparer<LibraryTagDetails>
   {
      public static readonly IEqualityComparer<LibraryTagDetails> Instance = new LibraryTagDetailsEqualityComparer();

      public bool Equals(LibraryTagDetails x, LibraryTagDetails y) => x.LibraryTag == y.LibraryTag && x.Profile == y.Profile;
      public int GetHashCode(LibraryTagDetails obj) => obj.LibraryTag.GetHashCode() ^ obj.ViewerProfile.GetHashCode();
   }
}
