using System.Reflection;
using Eldelin;
using Zalsabex.Broker.Api;
using ZalsabexHelper;

namespace RemotingClient;

/// <summary>
/// The backups and search tests' client (tests/Zalsabex.Tests/Backups/BackupsOverRemotingTests.cs,
/// Transport/ExtensionBrowseTests.cs). It connects through the helper's connection (its
/// ZalsabexBrokerClient: SOOD, the v2 handshake, the session, the Broker service), then:
/// `RemotingClient backups <broker id> <folder>` makes the calls of the client's backup settings
/// (Zalsabex.Client's BrooBackups) on the folder, reached on the server's root drive as its file
/// browser reaches it; `RemotingClient autocomplete <broker id> <text>` makes the client's search
/// as the user types (Library.UnifiedAutocomplete). Each prints a line for what each call answers.
/// Exits 3 when another server answered SOOD.
/// </summary>
internal static class Program
{
    static SynchronizationContextThread _access;

    // The proxies' shared state is read on the helper's access thread.
    static Task<T> On<T>(Func<T> read)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _access.Post(_ => { try { done.SetResult(read()); } catch (Exception e) { done.SetException(e); } }, null);
        return done.Task;
    }

    static async Task<T> Call<T>(Action<Base.ResultCallback<T>> call) => await await On(() => ZalsabexCallbacks.Call(call, CancellationToken.None));

    // A value that a status shows once the server is done, waited for.
    static async Task<T> Until<T>(Func<T> read) where T : class
    {
        for (int i = 0; i < 150; i++)
        {
            if (await On(read) is { } value)
                return value;
            await Task.Delay(200);
        }
        return null;
    }

    static async Task<int> Main(string[] args)
    {
        await using var client = new ZalsabexBrokerClient();
        var connecting = (Task)typeof(ZalsabexBrokerClient).GetMethod("GetConnectionAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { CancellationToken.None });
        await connecting;
        var connection = connecting.GetType().GetProperty("Result").GetValue(connecting);
        _access = (SynchronizationContextThread)connection.GetType().GetProperty("AccessContext").GetValue(connection);
        var broker = (Broker)connection.GetType().GetProperty("Broker").GetValue(connection);
        if (await On(() => broker.BrokerId) != Guid.Parse(args[1]))
            return 3;
        return args[0] == "autocomplete" ? await Autocomplete(broker, args[2]) : await Backups(broker, args[2]);
    }

    static async Task<int> Autocomplete(Broker broker, string text)
    {
        // The account's profile, as the client takes its current one; none is there behind the
        // licence check, where the server's own dummy profile stands for it.
        var profile = await On(() => broker.Accounts.Account?.Profiles.FirstOrDefault()?.ProfileId) ?? Zalsabex.Broker.Profile.DummyProfileId;
        var answer = await Call<UnifiedAutocompleteSearchResults>(cb => broker.Library.UnifiedAutocomplete(new AutocompleteParameters { ProfileId = profile, Terms = text, MaxCount = 10 }, cb));
        var results = await On(() => answer.AutocompleteResults.Select(r =>
            r.Album?.Title ?? r.Performer?.Name ?? r.Track?.Title ?? r.Work?.Title ?? r.Playlist?.Name ?? r.Tag?.Name ?? r.Genre?.Name).ToList());
        results.ForEach(r => Console.WriteLine("result: " + r));
        return 0;
    }

    static async Task<int> Backups(Broker broker, string path)
    {
        var drives = await Call<Drives>(cb => broker.FileBrowser.GetDrives(new GetDrivesOptions { EnableAttached = true }, cb));
        var drive = await Until(() => drives.DriveList.FirstOrDefault(d => d.VolumeId == "LINUXROOT"));
        var folder = await On(() => drive.Root);
        foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // A listing fails when one of its files goes while it is read (another process' file in
            // the temporary folder): the folder is listed again.
            IList<FileSystemEntry> entries = null;
            for (int i = 0; entries == null; i++)
                try { entries = await Call<IList<FileSystemEntry>>(cb => drive.GetEntries(null, folder, cb)); }
                catch (ZalsabexException) when (i < 10) { await Task.Delay(100); }
            folder = await On(() => entries.First(e => e.Name == name));
        }

        await On(() => { broker.Backups.StartImmediateBackupNow(folder); return 0; });
        var backup = await On(() => broker.Backups.ImmediateBackup.Status);
        Console.WriteLine("backup: " + await Until(() => backup.LastFailedBackupError ?? (backup.LastSuccessfulBackupTime != null ? "Success" : null)));
        // Behind the licence check the tests' hook makes the server's backup now (ZALSABEX_TEST_BACKUP).
        Console.WriteLine("server's backup: " + await Until(() => broker.Backups.ImmediateBackup.Status.LastSuccessfulBackupTime != null ? "Success" : null));

        var items = await Call<IList<RestoreItem>>(cb => broker.Backups.GetRestoreItems(folder, cb));
        foreach (var item in items)
            Console.WriteLine($"item: {item.BackupName} {item.MachineName}");
        var restoring = items.First();

        await On(() => { broker.Backups.RestoreBackup2(folder, restoring.MachineId, restoring.BackupName); return 0; });
        Console.WriteLine("restore: " + await Until(() => broker.Backups.RestoreProgress?.ResultStatus));

        var removal = await Call<BackupStatus>(cb => broker.Backups.RemoveBackup(folder, restoring.MachineId, restoring.BackupName, cb));
        Console.WriteLine("remove: " + await Until(() => removal.LastFailedBackupError ?? (removal.LastSuccessfulBackupTime != null ? "Success" : null)));
        Console.WriteLine("items: " + (await Call<IList<RestoreItem>>(cb => broker.Backups.GetRestoreItems(folder, cb))).Count);
        return 0;
    }
}
