/*
 * Builds the Year In Sound upload pipeline from broker state and the library, starts it, and ties
 * its lifetime to this object. The constructor creates the shared pieces once: a logger, options,
 * a store, and a scheduler bound to the calling thread. It hands them to a row source, an uploader
 * and a YearInSoundScheduler, then starts that scheduler, and Dispose passes shutdown on to it.
 */
namespace Zalsabex.Broker.Music {
    using Base;
    using Eldelin;

    /// <summary>
    /// Wires the once-a-year Year In Sound upload into the broker and owns its lifetime. The upload runs on
    /// its own scheduler.
    /// </summary>
    internal sealed class LibraryYearInSound : System.IDisposable {
        readonly YearInSoundScheduler _scheduler;

        public LibraryYearInSound(State state, Library library) {
            var log = new BasePhase2CensusLogger();
            var scheduler = new CxPhase2CensusScheduler(Zalsabex.CallingThread.Current);
            var options = new YearInSoundOptions();

            // Development override: a settle override compresses the core age and settle intervals.
            var hourly = YearInSoundBits.ReadSettleOverride();
            // When the override is present, the same span replaces both the minimum core age and
            // the settle interval, so both shrink together.
            if (hourly.HasValue) {
                options.MinCoreAge = hourly.Value;
                options.SettleInterval = hourly.Value;
            }

            var store = new RegistryYearInSoundStore(null, log);
            // Legacy state is cleared through the same store that the uploader and scheduler
            // receive below, before either of them exists.
            YearInSoundLegacyState.Remove(store, state.Database.DataDirectory, log);

            var version = Debug.Version;
            var library_reader = new YearInSoundLibraryReader(library);
            var rows = new BrokerYearInSoundRowSource(
                version?.DisplayValue,
                AppEnvironment.Platform,
                AppEnvironment.OSVersion,
                () => library.ProfileDb.LoadPlays(),
                library_reader);
            // Wrapping scheduler.Post means callbacks sent through this owner run on the same
            // thread as the scheduler's timers.
            var owner = new PostedYearInSoundOwner(scheduler.Post);
            var source_probe = new BrokerYearInSoundSourceProbe(owner, library_reader, YearInSoundAvailability.ForState(state, log).Read);
            var uploader = new YearInSoundUploader(
                owner,
                new SystemYearInSoundClock(),
                new SystemPhase2CensusRandom(),
                new YearInSoundHttpClient(),
                store,
                rows,
                new BrokerYearInSoundIdentitySource(state),
                YearInSoundBits.ReadTarget,
                log,
                options,
                source_probe);

            _scheduler = new YearInSoundScheduler(
                scheduler,
                new SystemPhase2CensusRandom(),
                uploader,
                store,
                log,
                options,
                is_ready: () => !library.IsInitialLoad,
                dump_directory: CommandLine.Get("yearinsounddump"),
                skip_delays: YearInSoundBits.HasTargetOverride);
            // Start is called here, on the thread the scheduler was bound to above, so this
            // constructor must run on that thread.
            _scheduler.Start();
        }

        public void Dispose() {
            _scheduler.Dispose();
        }
    }
}
