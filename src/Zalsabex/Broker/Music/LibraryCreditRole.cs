/*
 * Holds a named credit role with a credit type, built on NameBase for its cached keys. The
 * two-argument constructor passes no environment and the "creditRole" localization category, so
 * localized lookups go through the dictionary. The environment constructor marks the role dirty as
 * new and passes no category, so localized lookups return the plain name.
 */
using System;
using System.Collections.Concurrent;
using Eldelin.Broker.Music;
using MusicDb;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public class LibraryCreditRole : NameBase<LibraryCreditRole>, CreditRoleLite
    {
        readonly CreditType _type;

        public LibraryCreditRole(string name, CreditType type)
            : base(null, name, "creditRole")
        {
            _type = type;
        }

        public LibraryCreditRole(LibraryMutationEnv env, string name, CreditType type) : base(env, name)
        {
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
            _type = type;
        }

        public CreditType Type
        {
            get { return _type; }
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        public event Action<CreditRoleLite> Changed
        {
            // Handlers are neither kept nor invoked, so subscribers never hear from this event.
            add { }
            remove { }
        }

        public override string ToString()
        {
            return $"LibraryCreditRole[name={Name}, sortkey={SortKey}, type={Type}]";
        }
    }
}
