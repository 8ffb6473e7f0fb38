/*
 * Builds a map from source name to whether that streaming service can be used here, with the
 * browser entry always set to true. ForState turns each TIDAL or Qobuz module present on the State
 * into an account. Read first asks the account owner for accounts that have a backend id and are
 * not mid-login. It then hands those ids to the location owner to test whether each backend is
 * online. A failure, whether for one source or for the whole read, is logged once per name for the
 * life of the instance and leaves that source out of the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Qobuz;
using Zalsabex.Broker.Tidal;

namespace Zalsabex.Broker.Music
{
    // One account: its MediaSource, its storage backend and how to read that account's login status.
    internal sealed class YearInSoundStreamingAccount
    {
        /// <summary>
        /// Both readers are delegates, so each Read sees the module's current backend id and login
        /// status rather than values fixed at construction.
        /// </summary>
        public YearInSoundStreamingAccount(MediaSource source, Func<Guid?> backend_id, Func<LoginStatus> status)
        {
            this.Source = source;
            this.BackendId = backend_id;
            this.Status = status;
        }

        public MediaSource Source { get; }
        public Func<Guid?> BackendId { get; }
        public Func<LoginStatus> Status { get; }
    }

    // Whether the streaming services are available on this machine; the browser source always counts as available.
    internal sealed class YearInSoundAvailability
    {
        public YearInSoundAvailability(IReadOnlyList<YearInSoundStreamingAccount> accounts, IYearInSoundOwner account_owner,
            IYearInSoundOwner location_owner, Func<Guid, bool> is_online, IPhase2CensusLogger log)
        {
            this.accounts_ = accounts;
            this.account_owner = account_owner;
            this.location_owner = location_owner;
            this.is_online = is_online;
            this.log = log;
        }

        // TIDAL and Qobuz, each where its module exists; accounts are read on the media thread, locations on the misc thread.
        public static YearInSoundAvailability ForState(State state, IPhase2CensusLogger log)
        {
            var accounts = new List<YearInSoundStreamingAccount>();
            var tidal = state.Tidal;
            if (tidal != null)
            {
                // The lambdas capture the module instance itself, so its properties are read
                // afresh on every call, on whichever thread invokes them.
                accounts.Add(new YearInSoundStreamingAccount(MediaSource.Tidal, () => tidal.StorageBackendId,
                    () => tidal.LoginStatus));
            }
            var qobuz = state.Qobuz;
            if (qobuz != null)
            {
                accounts.Add(new YearInSoundStreamingAccount(MediaSource.Qobuz, () => qobuz.StorageBackendId,
                    () => qobuz.LoginStatus));
            }
            return new YearInSoundAvailability(accounts,
                new PostedYearInSoundOwner(work => state.MediaThread.Post(work)),
                new PostedYearInSoundOwner(work => state.MiscThread.Post(work)),
                state.Locations.IsOnline, log);
        }

        /// <summary>
        /// Example: TIDAL has a backend id, is logged in and its location is online, while Qobuz is
        /// attempting login. The result then holds the browser entry plus TIDAL true, and no Qobuz
        /// key. A source whose read throws is likewise absent rather than false.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, bool>> Read()
        {
            // Two questions, two threads: which accounts are configured, and whether their locations are online.
            var online = new Dictionary<string, bool>(StringComparer.Ordinal) { { YearInSoundSources.Name(MediaSource.BROWSER), true } };
            try
            {
                // Accounts are read before locations and their ids are passed on, so the online
                // check only ever sees sources that ReadAccounts kept.
                List<(MediaSource Source, Guid BackendId)> configured = await account_owner.Run(ReadAccounts);
                foreach (var (source, value) in await location_owner.Run(() =>
                    configured.Select(x => (x.Source, Online: Guard(x.Source, () => (bool?)is_online(x.BackendId)))).ToList()))
                {
                    if (value.HasValue)
                    {
                        online[YearInSoundSources.Name(source)] = value.Value;
                    }
                }
            }
            catch (Exception e)
            {
                // Entries are written only after both awaits finish, so when an owner's task
                // faults here the returned map holds just the browser entry.
                Warn("all streaming sources", e);
            }
            return online;
        }

        private List<(MediaSource Source, Guid BackendId)> ReadAccounts()
        {
            var accounts = new List<(MediaSource Source, Guid BackendId)>();
            foreach (var account in accounts_)
            {
                var id = Guard(account.Source, () => {
                    var backend = account.BackendId();
                    // A source with no backend id, or one still attempting login, yields null and
                    // is skipped; any other login status passes.
                    return backend == null || account.Status() == LoginStatus.AttemptingLogin ? null : backend;
                });
                if (id.HasValue)
                {
                    accounts.Add((account.Source, id.Value));
                }
            }
            return accounts;
        }

        // A module that throws is reported once and counts as unavailable.
        private T? Guard<T>(MediaSource source, Func<T?> read) where T : struct
        {
            try { return read(); }
            catch (Exception e) { Warn(YearInSoundSources.Name(source), e); return null; }
        }

        private void Warn(string what, Exception e)
        {
            // HashSet.Add returns false for a name already present, so each name ("all streaming
            // sources" or a source name) is warned at most once per instance and later failures
            // are silent.
            if (!warned_.Add(what))
            {
                return;
            }
            // Only the exception's type name is logged, not its message or stack.
            log.Warning("[yearinsound] availability read failed for " + what + ", counted as unavailable: " + e.GetType().Name);
        }

        private readonly IReadOnlyList<YearInSoundStreamingAccount> accounts_;
        private readonly IYearInSoundOwner account_owner;
        private readonly IYearInSoundOwner location_owner;
        private readonly Func<Guid, bool> is_online;
        private readonly IPhase2CensusLogger log;
        /// <summary>
        /// Keys are the names passed to Warn, compared ordinally, and the set only grows.
        /// </summary>
        private readonly HashSet<string> warned_ = new HashSet<string>(StringComparer.Ordinal);
    }
}
