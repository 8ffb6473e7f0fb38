/*
 * Base for filters over browser items, holding the library and the profile they filter against.
 * Subclasses map lite works and performers to library entries with the Transform helpers and
 * decide for each item in AcceptsImp, which Accepts wraps. When a Transform call with requireall
 * finds an entry missing, the filter is marked so that Accepts rejects every item from then on.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Eldelin;

namespace Zalsabex.Broker.Music
{
   public abstract class BrowserLibraryFilterBase<TItem>
   {
      /// <summary>
      /// Set once and never cleared.
      /// </summary>
      private bool _scuttle;

      protected readonly Library _library;
      protected readonly Api.Profile _profile;
      protected readonly Sooid _profileid;
      protected readonly Guid _profileidguid;

      public BrowserLibraryFilterBase(Library library, Api.Profile profile)
      {
         _library = library;
         _profile = profile;

         // With no profile (no account), the dummy profile's id, as the library's other readers take it.
         _profileid = profile?.ProfileId ?? Profile.DummyProfileId;
         _profileidguid = _profileid.GuidData;
      }

      protected LibraryWork[] TransformWorks(Library library, IList<WorkLite> works, bool requireall = false)
      {
         List<LibraryWork> result = new List<LibraryWork>();
         foreach (WorkLite w in works)
         {
            LibraryWork lw = library.GetWorkById(w, true, false);
            // With requireall, the first missing entry stops the loop, so the returned array holds
            // only the entries found before it.
            if (lw == null && requireall)
            {
               _scuttle = true;
               break;
            }
            if (lw != null)
               result.Add(lw);
         }

         return result.ToArray();
      }

      protected LibraryPerformer[] TransformPerformers(Library library,
                                                       IList<PerformerLite> performers,
                                                       bool requireall = false)
      {
         List<LibraryPerformer> result = new List<LibraryPerformer>();
         foreach (PerformerLite p in performers)
         {
            LibraryPerformer lp = library.GetPerformerById(p, true, false);
            if (lp == null && requireall)
            {
               _scuttle = true;
               break;
            }
            if (lp != null)
               result.Add(lp);
         }

         return result.ToArray();
      }

      public abstract bool AcceptsImp(TItem item);

      public bool Accepts(TItem item)
      {
         if (_scuttle)
            return false;

         return AcceptsImp(item);
      }
   }
}
