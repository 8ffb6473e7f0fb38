/*
 * Holds a period by name; its localized name and keys are looked up under the period category and
 * cached per language.
 */
using System;
using System.Collections.Concurrent;
using Eldelin.Broker.Music;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A named period entry. The "period" category enables localized names.
    /// </summary>
    public class LibraryPeriod : NameBase<LibraryPeriod>, PeriodLite
    {
        public LibraryPeriod(LibraryMutationEnv env, string name) : base(env, name, "period")
        {
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
        }

        /// <summary>
        /// Marks an existing period with the Load flag; unlike construction, isnew is false.
        /// </summary>
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        public event Action<PeriodLite> Changed
        {
            add { }
            remove { }
        }
    }
}
