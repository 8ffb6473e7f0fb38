/*
 * Holds a named place and counts how many performers list it as a birth place or a death place.
 * The add and remove methods only adjust these counts, so every add needs a matching remove.
 * IsBirthPlace and IsDeathPlace read true while their count is above zero. The constructor marks
 * the place dirty as new, and Dirty marks it again as a reload.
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
    public class LibraryPlace : NameBase<LibraryPlace>, PlaceLite
    {
        public LibraryPlace(LibraryMutationEnv env, string name) : base(env, name)
        {
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        public bool IsBirthPlace => _birthperformercount > 0;

        public bool IsDeathPlace => _deathperformercount > 0;

        public void AddBirthPerformer(LibraryPerformer performer)
        {
            _birthperformercount++;
        }

        public void RemoveBirthPerformer(LibraryPerformer performer)
        {
            _birthperformercount--;
        }

        public void AddDeathPerformer(LibraryPerformer performer)
        {
            _deathperformercount++;
        }

        public void RemoveDeathPerformer(LibraryPerformer performer)
        {
            _deathperformercount--;
        }

        /// <summary>
        /// Both counters start at 0. A remove without a matching add makes a counter negative, and
        /// its flag then reads false.
        /// </summary>
        int _birthperformercount;
        int _deathperformercount;

        public event Action<PlaceLite> Changed
        {
            // Handlers are neither kept nor invoked.
            add { }
            remove { }
        }
    }
}
