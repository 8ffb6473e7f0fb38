using System;
using System.Collections.Concurrent;
using MusicDb;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A named form entry. The "form" category enables localized names.
    /// </summary>
    public class LibraryForm : NameBase<LibraryForm>, FormLite
    {
        public LibraryForm(LibraryMutationEnv env, string name) : base(env, name, "form")
        {
            env.Dirty(this, dirty: true, flag: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, dirty: false, flag: DirtyFlag.Load);
        }

        public event Action<FormLite> Changed
        {
            add { }
            remove { }
        }
    }
}
