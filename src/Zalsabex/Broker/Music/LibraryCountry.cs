/*
 * Holds a country by name, marking itself dirty with the Load flag: as new when built, and as
 * existing on later Dirty calls.
 */
using System;
using System.Collections.Concurrent;
using Base;
using Eldelin.Broker.Music;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A named country entry. Change subscriptions are ignored.
    /// </summary>
    public class LibraryCountry : NameBase<LibraryCountry>, CountryLite
    {
        /// <summary>
        /// No localization category is passed, so localized lookups always return the default name
        /// and keys.
        /// </summary>
        public LibraryCountry(LibraryMutationEnv env, string name) : base(env, name)
        {
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        public event Action<CountryLite> Changed
        {
            add { }
            remove { }
        }
    }
}
