/*
 * Holds a label by name with no localization category, so localized lookups always yield the
 * default name and keys.
 */
using Eldelin.Broker.Music;
using MusicDb;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A named label entry. Change subscriptions are accepted but never fire.
    /// </summary>
    public class LibraryLabel : NameBase<LibraryLabel>, LabelLite
    {
        public LibraryLabel(LibraryMutationEnv env, string name) : base(env, name)
        {
            // The label is marked new here; the Dirty override marks it again with isnew false,
            // and both use the Load flag.
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        public event System.Action<LabelLite> Changed
        {
            add { }
            remove { }
        }
    }
}
