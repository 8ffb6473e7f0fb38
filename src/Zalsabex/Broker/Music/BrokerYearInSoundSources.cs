/*
 * Captures the signed-in account's token, user id and profiles together with the broker id. It
 * also runs work on a posted thread and returns the result as a task. The source probe combines
 * the online map with album counts read on the library owner's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    internal sealed class YearInSoundIdentity
    {
        public string Token { get; }
        public string UserId { get; }
        public Guid BrokerId { get; }
        public IReadOnlyList<YearInSoundProfileRow> Profiles { get; }

        public YearInSoundIdentity(string token, string user_id, Guid broker_id, IReadOnlyList<YearInSoundProfileRow> profiles)
        {
            Token = token;
            UserId = user_id;
            BrokerId = broker_id;
            Profiles = profiles;
        }

        /// <summary>
        /// UserId and Profiles are not checked, so an identity with a token and broker id but no
        /// profiles still counts as complete.
        /// </summary>
        public bool IsComplete => !string.IsNullOrEmpty(Token) && BrokerId != Guid.Empty;
    }

    internal sealed class BrokerYearInSoundIdentitySource : IYearInSoundIdentitySource
    {
        public BrokerYearInSoundIdentitySource(State state)
        {
            this.state = state;
        }

        public YearInSoundIdentity Capture()
        {
            // A null account, or one of another type, leaves the token and user id null and the
            // profile list empty, so IsComplete is false; the broker id comes from state either
            // way.
            Account account = state.Accounts.Account as Account;
            var profiles = new List<YearInSoundProfileRow>();
            if (account != null)
            {
                foreach (var profile in account.Profiles)
                {
                    profiles.Add(new YearInSoundProfileRow(profile.ProfileId.GuidData, profile.Name));
                }
            }
            return new YearInSoundIdentity(account?.Token, account?.UserId, state.BrokerId, profiles);
        }

        private readonly State state;
    }

    // Runs work on a thread of the caller's choosing, e.g. state.MediaThread.Post or state.MiscThread.Post.
    internal sealed class PostedYearInSoundOwner : IYearInSoundOwner
    {
        public PostedYearInSoundOwner(Action<Action> post)
        {
            this.post = post;
        }

        public Task<T> Run<T>(Func<T> work)
        {
            // Continuations run asynchronously so they do not execute on the posting thread.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The task completes only when the posted action actually runs, so the caller awaits
            // it without blocking the posting thread.
            post(() =>
            {
                // An exception from work faults the task instead of propagating out of the posted
                // action.
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        private readonly Action<Action> post;
    }

    internal sealed class BrokerYearInSoundSourceProbe : IYearInSoundSourceProbe
    {
        public BrokerYearInSoundSourceProbe(IYearInSoundOwner library_owner, IYearInSoundLibrary library,
            Func<Task<IReadOnlyDictionary<string, bool>>> online)
        {
            this.library_owner = library_owner;
            this.library = library;
            this.online = online;
        }

        public async Task<YearInSoundSourceState> Read()
        {
            // The online map is awaited before album counts are requested, so the two reads run
            // one after the other, not in parallel.
            var local_online = await online();
            return new YearInSoundSourceState(await library_owner.Run(library.AlbumCountsBySource), local_online);
        }

        private readonly IYearInSoundOwner library_owner;
        private readonly IYearInSoundLibrary library;
        private readonly Func<Task<IReadOnlyDictionary<string, bool>>> online;
    }
}
