using System;
using System.Collections.Concurrent;
using Base;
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
        public LibraryCountry(LibraryMutationEnv env, string name) : base(env, name)
        {
            env.Dirty(this, dirty: true, flag: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, dirty: false, flag: DirtyFlag.Load);
        }

        public event Action<CountryLite> Changed
        {
            add { }
            remove { }
        }
    }
}
