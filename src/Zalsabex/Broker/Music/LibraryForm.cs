/*
 * Holds a form by name, marking itself dirty with the Load flag: as new when built, and as
 * existing on later Dirty calls.
 */
using System;
using System.Collections.Concurrent;
using Eldelin.Broker.Music;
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
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        /// <summary>
        /// The handlers are dropped, not stored, so subscribing or unsubscribing has no effect.
        /// </summary>
        public event Action<FormLite> Changed
        {
            add { }
            remove { }
        }
    }
}
