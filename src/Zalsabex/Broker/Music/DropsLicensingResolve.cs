using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Music
{
    public static class DropsLicensingResolve
    {
        // Ordered signed-in collections; the first provider that successfully
        // translates the drop to a track that belongs to it wins. Failures are
        // recorded but do not prematurely fail a later provider attempt; when
        // none hits, the library's track is used if there is one.
        public static void FirstHit<T>(
            IReadOnlyList<string> collections,
            Action<string, Action<Result<IList<T>>>> translate,
            Func<string, T, bool> belongs,
            T fromLibrary,
            Action<Result<T>> done) where T : class
        {
            // Only the most recent failure is kept; one found by an earlier collection is replaced
            // by a later one.
            Result failed = null;
            RunNext(0);

            void RunNext(int i)
            {
                if (i == collections.Count)
                {
                    if (fromLibrary != null)
                    {
                        // A library track wins over any recorded failure, so failed translations
                        // are hidden when the library has the track.
                        done(new Result<T>(fromLibrary));
                        return;
                    }

                    // NotFound means every translation succeeded but nothing belonged; a failure
                    // status means at least one translate call failed.
                    done(failed == null
                        ? new Result<T>(Status.NotFound)
                        : new Result<T>(failed));
                    return;
                }

                var collection = collections[i];
                // Collections are tried one at a time in order: the next translate starts only
                // after this callback runs, and done is called exactly once.
                translate(collection, res =>
                {
                    if (res.IsSuccess)
                    {
                        foreach (var track in res.Value)
                        {
                            // A successful result can still miss when none of its tracks belongs
                            // to this collection; the search then moves on.
                            if (track != null && belongs(collection, track))
                            {
                                done(new Result<T>(track));
                                return;
                            }
                        }
                    }

                    if (!res.IsSuccess) failed = res;

                    RunNext(i + 1);
                });
            }
        }
    }
}
