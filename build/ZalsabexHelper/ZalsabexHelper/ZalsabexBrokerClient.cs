/*
 * Connects to a broker found by SOOD discovery and offers two operations: listing performers as
 * artists and setting a performer's main image. Both operations go through GetConnectionAsync,
 * which shares one lazily started ConnectAsync task under _connectionSync. ConnectAsync resolves
 * the host, discovers the broker id and TCP port, runs the raw Remoting V2 handshake, starts the
 * remoting client, authenticates and fetches the Broker service. Broker calls run on a dedicated
 * access thread through RunOnAccessAsync. A failure that is not the caller's own cancellation
 * drops the cached connection so the next call reconnects, and DisposeAsync blocks new calls and
 * disposes whatever connection is held.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Base;
using Messaging;
using Zalsabex;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Msg.DistributedBroker;
using Image = Zalsabex.Broker.Api.Image;

namespace ZalsabexHelper;

/// <summary>
/// Caches one broker connection as a Task so concurrent callers wait on the same connect attempt;
/// DisposeAsync must be called to stop the remoting and access threads of a live connection.
/// </summary>
internal sealed class ZalsabexBrokerClient : IAsyncDisposable
{
    /// <summary>
    /// Sent as ConnectRequest.ProtocolVersion during authentication; a rejection comes back as
    /// InvalidVersionResponse and becomes a ZalsabexException.
    /// </summary>
    private const string ProtocolVersion = "28";
    /// <summary>
    /// Passed to GetService after authentication; if the returned object is not a Broker,
    /// ConnectAsync fails.
    /// </summary>
    private static readonly Guid BrokerObject = new("846ED3BC-A378-11E1-B272-5B4A6188709B");

    private readonly string _host;
    /// <summary>
    /// Null until the first call and again after invalidation or disposal; read and replaced only
    /// under _connectionSync, together with _disposed.
    /// </summary>
    private Task<ZalsabexConnection>? _connection;
    private bool _disposed;
    /// <summary>
    /// Lives as long as this client and is handed to every RemotingClientV2 created, so reconnects
    /// reuse the same store.
    /// </summary>
    private readonly MemorySessionStore _sessionStore = new();
    /// <summary>
    /// GetOrCreate runs on each connect attempt; the id goes into both the handshake frame and
    /// ConnectRequest.
    /// </summary>
    private readonly ClientIdStore _clientIdStore = new();
    private readonly object _connectionSync = new();

    public ZalsabexBrokerClient()
    {
        var configured = Environment.GetEnvironmentVariable("ZALSABEX_HOST");
        _host = string.IsNullOrWhiteSpace(configured) ? "127.0.0.1" : configured.Trim();
    }

    public async Task<IReadOnlyList<ArtistResponse>> GetArtistsAsync(CancellationToken cancellationToken)
    {
        try
        {
            var connection = await GetConnectionAsync(cancellationToken).ConfigureAwait(false);

            // Hidden performers and both composer groups are included, and results are ordered by
            // name descending.
            var criteria = new PerformerQueryCriteria
            {
                IncludeHidden = true,
                IncludeInterestingComposers = true,
                IncludeUninterestingComposers = true,
                Ordering = new PerformerQueryOrdering
                {
                    Ordering = PerformerOrdering.Name,
                    Direction = OrderingDirection.Descending
                }
            };

            // ZalsabexCallbacks.Call wraps the callback-style PerformerQuery in a task, and
            // RunOnAccessAsync starts that call on the access thread.
            var query = await RunOnAccessAsync(
                    connection.AccessContext,
                    () =>
                        ZalsabexCallbacks.Call<Query<PerformerLite>>(
                            callback => connection.Broker.Library.PerformerQuery(Sooid.Empty, criteria, callback),
                            cancellationToken),
                    cancellationToken)
                .ConfigureAwait(false);

            // Rows are read in a second posted operation so that indexing the query and reading
            // performer properties also happen on the access thread.
            return await RunOnAccessAsync(
                    connection.AccessContext,
                    () =>
                    {
                        var artists = new List<ArtistResponse>(query.Count);
                        for (var index = 0; index < query.Count; index++)
                        {
                            var performer = query[index];
                            // Photo wins over Avatar for the primary URL; hasImage is also true
                            // when only the legacy flag or a positive count says so, and a null
                            // count compares as not greater than 0. Example: Photo null, Avatar
                            // present, counts null gives mediaImage = Avatar, hasImage true and
                            // both counts reported as 0.
                            var mediaImage = performer.Photo ?? performer.Avatar;
                            var hasImage = mediaImage is not null ||
                                           performer.HasLegacyImage ||
                                           performer.PhotoCount > 0 ||
                                           performer.AvatarCount > 0;
                            // The id is formatted with the invariant culture so its string form
                            // does not depend on the machine's locale.
                            artists.Add(new ArtistResponse(
                                performer.PerformerId.ToString(CultureInfo.InvariantCulture),
                                performer.Name,
                                hasImage,
                                mediaImage?.Url,
                                performer.Photo?.Url,
                                performer.Avatar?.Url,
                                performer.PhotoCount ?? 0,
                                performer.AvatarCount ?? 0,
                                performer.HasLegacyImage));
                        }

                        return Task.FromResult(artists);
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch when (!cancellationToken.IsCancellationRequested)
        {
            // Any failure other than the caller's own cancellation discards the cached connection
            // so the next call reconnects; the exception is rethrown unchanged.
            InvalidateConnection();
            throw;
        }
    }

    public async Task<ArtistImageResponse> SetArtistImageAsync(
        long performerId,
        byte[] imageBytes,
        CancellationToken cancellationToken)
    {
        try
        {
            var connection = await GetConnectionAsync(cancellationToken).ConfigureAwait(false);
            // The image bytes are uploaded first because the edit below must reference the Image
            // the broker returns.
            var image = await RunOnAccessAsync(
                    connection.AccessContext,
                    () => ZalsabexCallbacks.Call<Image>(
                        callback => connection.Broker.Images.AddImage(imageBytes, callback),
                        cancellationToken),
                    cancellationToken)
                .ConfigureAwait(false);

            // One edit both sets the uploaded image as the performer's main image and adds it to
            // the performer's image list.
            var edit = new LibraryEdit
            {
                Performers = new List<PerformerEdit>
                {
                    new()
                    {
                        PerformerId = performerId,
                        MainImage = new EditOptionalRef<Image> { EditValue = image },
                        Images = new EditList<Image> { AddValues = new List<Image> { image } }
                    }
                }
            };

            // The edit call yields no value, so the lambda returns true only to fit
            // RunOnAccessAsync's generic signature.
            await RunOnAccessAsync(
                    connection.AccessContext,
                    async () =>
                    {
                        await ZalsabexCallbacks.Call(
                                callback => connection.Broker.Library.Edit(edit, callback),
                                cancellationToken)
                            .ConfigureAwait(false);
                        return true;
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // Url is read on the access thread, like every other proxy property in this class.
            var url = await RunOnAccessAsync(
                    connection.AccessContext,
                    () => Task.FromResult(image.Url),
                    cancellationToken)
                .ConfigureAwait(false);
            return new ArtistImageResponse(performerId.ToString(CultureInfo.InvariantCulture), url);
        }
        catch when (!cancellationToken.IsCancellationRequested)
        {
            // Same invalidation rule as in GetArtistsAsync.
            InvalidateConnection();
            throw;
        }
    }

    public async ValueTask DisposeAsync()
    {
        Task<ZalsabexConnection>? connectionTask;
        // The first call sets _disposed and takes over the cached task; later calls return at
        // once, and GetConnectionAsync throws ObjectDisposedException from then on.
        lock (_connectionSync)
        {
            if (_disposed)
                return;
            _disposed = true;
            connectionTask = _connection;
            _connection = null;
        }

        if (connectionTask is not null)
        {
            try
            {
                // An in-flight connect is awaited here, which can take until ConnectAsync's own
                // 30-second timeout; a connect that faulted has already released its resources.
                var connection = await connectionTask.ConfigureAwait(false);
                connection.Dispose();
            }
            catch
            {
                // A failed connection has no resources requiring disposal.
            }
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// WaitAsync lets this caller stop waiting when its token fires, without cancelling the connect
    /// that other callers share.
    /// </summary>
    private async Task<ZalsabexConnection> GetConnectionAsync(CancellationToken cancellationToken)
    {
        Task<ZalsabexConnection> pending;
        lock (_connectionSync)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // Using ??= under the lock makes concurrent first callers share a single ConnectAsync
            // task.
            pending = _connection ??= ConnectAsync();
        }

        try
        {
            return await pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Only a connect that itself failed is discarded; if just this caller's token fired
            // while the connect is still running, the task stays cached for other callers.
            if (pending.IsFaulted || pending.IsCanceled)
                InvalidateConnection(pending);
            throw;
        }
    }

    /// <summary>
    /// With expected set, the cache is cleared only if it still holds that exact task, so a failing
    /// waiter cannot discard a newer connection created meanwhile; without it, whatever is cached
    /// is dropped.
    /// </summary>
    private void InvalidateConnection(Task<ZalsabexConnection>? expected = null)
    {
        Task<ZalsabexConnection>? connectionTask;
        lock (_connectionSync)
        {
            connectionTask = _connection;
            if (connectionTask is null || expected is not null && connectionTask != expected)
                return;

            _connection = null;
        }

        // Disposal waits for the task to finish: a connection that completed successfully is
        // disposed, while a faulted or cancelled task is left alone.
        connectionTask.ContinueWith(
            completed =>
            {
                if (completed.Status == TaskStatus.RanToCompletion)
                    completed.Result.Dispose();
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Posts the operation to the access thread, whose Entry and Exit hooks bracket it with
    /// BeginAccess and EndAccess on both shared states, and relays its result or exception through
    /// a TaskCompletionSource. Cancellation only ends the caller's wait; the posted operation still
    /// runs.
    /// </summary>
    private static async Task<T> RunOnAccessAsync<T>(
        SynchronizationContextThread accessContext,
        Func<Task<T>> operation,
        CancellationToken cancellationToken)
    {
        // RunContinuationsAsynchronously keeps the caller's continuation from running inline
        // inside the access thread's posted callback.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        accessContext.Post(async _ =>
        {
            try
            {
                completion.TrySetResult(await operation().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }, null);

        return await completion.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Order matters: the raw handshake runs on the socket before RemotingClientV2 takes it over,
    /// the access thread finishes InitAccess before any proxy work, and types are registered before
    /// client.Start. All steps share one 30-second timeout that does not depend on any caller's
    /// token.
    /// </summary>
    private async Task<ZalsabexConnection> ConnectAsync()
    {
        // This token also bounds discovery, which otherwise keeps waiting for a matching reply.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var cancellationToken = timeout.Token;
        TcpClient? tcpClient = null;
        RemotingClientContext? context = null;
        SynchronizationContextThread? accessContext = null;
        RemotingClientV2? client = null;

        try
        {
            var clientId = _clientIdStore.GetOrCreate();
            var discovery = await DiscoverAsync(cancellationToken).ConfigureAwait(false);
            await Console.Error.WriteLineAsync(
                $"zalsabex-helper discovered {discovery.Address}:{discovery.Port}");

            // The socket family follows the discovered address, so an IPv6 result gets an IPv6
            // socket; NoDelay sends the small handshake frames without Nagle buffering.
            tcpClient = new TcpClient(discovery.Address.AddressFamily)
            {
                NoDelay = true
            };
            await tcpClient.ConnectAsync(discovery.Address, discovery.Port, cancellationToken)
                .ConfigureAwait(false);
            await Console.Error.WriteLineAsync("zalsabex-helper TCP connected");

            await InitializeProtocolV2Async(tcpClient.Client, discovery.BrokerId, clientId, cancellationToken)
                .ConfigureAwait(false);
            await Console.Error.WriteLineAsync("zalsabex-helper protocol initialized");

            // The remoting thread's Entry and Exit hooks bracket each of its callbacks with
            // BeginMutation and EndMutation.
            context = new RemotingClientContext<RemotingThread>();
            context.Entry += SharedState<RemotingThread>.BeginMutation;
            context.Exit += SharedState<RemotingThread>.EndMutation;
            // The proxies are of both built shared states (the Broker, Library and query proxies
            // Zalsabex's, the performer and image proxies Eldelin's), so both threads join both.
            context.Entry += Zalsabex.Concurrency.SharedState<RemotingThread>.BeginMutation;
            context.Exit += Zalsabex.Concurrency.SharedState<RemotingThread>.EndMutation;
            context.Start();

            // The access thread begins and ends access on both shared states around each posted
            // item and calls FlushEvents on both after exit.
            accessContext = new SynchronizationContextThread("zalsabex-helper-access");
            accessContext.Entry += () =>
                SharedState<RemotingThread>.BeginAccess(null);
            accessContext.Exit += SharedState<RemotingThread>.EndAccess;
            accessContext.AfterExit += SharedState<RemotingThread>.FlushEvents;
            accessContext.Entry += () => Zalsabex.Concurrency.SharedState<RemotingThread>.BeginAccess();
            accessContext.Exit += Zalsabex.Concurrency.SharedState<RemotingThread>.EndAccess;
            accessContext.AfterExit += Zalsabex.Concurrency.SharedState<RemotingThread>.FlushEvents;
            accessContext.Start();

            // InitAccess for both states runs on the access thread itself and is awaited, so later
            // posted work starts after it; a failure there surfaces through accessReady and aborts
            // the connect.
            var accessReady = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously);
            accessContext.Post(_ =>
            {
                try
                {
                    SharedState<RemotingThread>.InitAccess();
                    Zalsabex.Concurrency.SharedState<RemotingThread>.InitAccess("zalsabex-helper-access");
                    accessReady.TrySetResult();
                }
                catch (Exception ex)
                {
                    accessReady.TrySetException(ex);
                }
            }, null);
            await accessReady.Task.WaitAsync(cancellationToken).ConfigureAwait(false);

            client = new RemotingClientV2(
                context,
                _sessionStore,
                tcpClient.Client,
                null);

            IRemotingContext remotingContext = client;
            // Every type TypeDirectory lists for this context is registered before the client
            // starts.
            foreach (var type in TypeDirectory.GetTypes(remotingContext))
                remotingContext.RegisterType(type);

            client.Start();

            // Authentication checks that the broker's reported id matches the discovered one.
            await AuthenticateAsync(client, discovery.BrokerId, clientId, cancellationToken)
                .ConfigureAwait(false);
            await Console.Error.WriteLineAsync("zalsabex-helper authenticated");

            var service = await RunOnAccessAsync(
                    accessContext,
                    () => ZalsabexCallbacks.Call<object>(
                        callback => client.GetService(BrokerObject, callback),
                        cancellationToken),
                    cancellationToken)
                .ConfigureAwait(false);

            // Any other service type is treated as a failed connect and goes through the cleanup
            // below.
            if (service is not Broker broker)
                throw new ZalsabexException("Zalsabex did not return the BrokerObject service.");

            return new ZalsabexConnection(broker, client, context, accessContext, tcpClient);
        }
        catch (Exception ex)
        {
            // Resources are released in reverse order of creation, skipping any not yet created;
            // the exception, including a timeout cancellation, is wrapped in a ZalsabexException
            // naming the configured host.
            await Console.Error.WriteLineAsync(ex.ToString()).ConfigureAwait(false);
            client?.Dispose();
            accessContext?.Stop();
            context?.Dispose();
            tcpClient?.Dispose();
            throw new ZalsabexException($"Failed to connect to Zalsabex at {_host}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Resolves the configured host, then waits for the first SOOD reply that passes the address
    /// and field checks. Windows uses the hand-built UDP query below; other platforms use the
    /// shared Eldelin SOOD connection, whose reply callback completes a TaskCompletionSource.
    /// </summary>
    private async Task<DiscoveryResponse> DiscoverAsync(CancellationToken cancellationToken)
    {
        var address = await ResolveAddressAsync(cancellationToken).ConfigureAwait(false);
        if (OperatingSystem.IsWindows())
            return await DiscoverWindowsAsync(address, cancellationToken).ConfigureAwait(false);

        var completion = new TaskCompletionSource<DiscoveryResponse>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // Cancellation is the only way this wait ends without a valid reply; the registration is
        // disposed in finally.
        var registration = cancellationToken.Register(
            () => completion.TrySetCanceled(cancellationToken));

        try
        {
            var values = new Dictionary<string, string>
            {
                ["service_id"] =
                    BrokerConfig.ZalsabexDiscoveryServiceId.ToString()
            };

            var connection = Eldelin.SOOD.Connection.Instance;
            // The resolved address is registered with the shared SOOD connection before the query
            // is sent.
            connection.AddUserIP(address);
            try
            {
                connection.SendMessage(
                    values,
                    (remoteAddress, replyValues) =>
                    {
                        Console.Error.WriteLine(
                            $"zalsabex-helper SOOD reply {remoteAddress}: " +
                            $"{string.Join(", ", replyValues.Select(item => $"{item.Key}={item.Value}"))}");
                        // With a non-loopback host, replies from any other address are ignored;
                        // with a loopback host, replies from any address are considered.
                        var loopbackDiscovery = IPAddress.IsLoopback(address);
                        if (!remoteAddress.Equals(address) && !loopbackDiscovery)
                            return;
                        if (loopbackDiscovery && OperatingSystem.IsWindows() &&
                            !remoteAddress.Equals(address) &&
                            (!replyValues.TryGetValue(
                                 "device_class",
                                 out var deviceClass) ||
                                !string.Equals(
                                    deviceClass,
                                    "PC",
                                    StringComparison.OrdinalIgnoreCase)))
                            return;

                        // A reply must carry a parseable unique_id GUID and a tcp_port_v2 in
                        // 1..65535; for example tcp_port_v2=0 or 70000 is skipped.
                        if (!replyValues.TryGetValue("unique_id", out var brokerIdText) ||
                            !Guid.TryParse(brokerIdText, out var brokerId) ||
                            !replyValues.TryGetValue("tcp_port_v2", out var portText) ||
                            !int.TryParse(
                                portText,
                                NumberStyles.Integer,
                                CultureInfo.InvariantCulture,
                                out var port) ||
                            port is <= 0 or > ushort.MaxValue)
                        {
                            return;
                        }

                        var socketAddress = OperatingSystem.IsWindows() && IPAddress.IsLoopback(address)
                            ? remoteAddress
                            : address;
                        // TrySetResult lets the first valid reply win; later replies have no
                        // effect.
                        completion.TrySetResult(new DiscoveryResponse(socketAddress, brokerId, port));
                    },
                    () => { });
            }
            catch (IOException exception) when (OperatingSystem.IsWindows())
            {
                Console.Error.WriteLine(
                    $"zalsabex-helper ignoring Windows SOOD ARP error: {exception.Message}");
            }

            return await completion.Task.ConfigureAwait(false);
        }
        finally
        {
            await registration.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds a SOOD query packet by hand, sends it to several targets, then reads UDP replies
    /// until one passes the same checks as the other path, or until the token cancels ReceiveAsync.
    /// </summary>
    private static async Task<DiscoveryResponse> DiscoverWindowsAsync(
        IPAddress address,
        CancellationToken cancellationToken)
    {
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        udp.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
        udp.EnableBroadcast = true;
        udp.Client.MulticastLoopback = true;
        udp.Client.Ttl = 1;

        using var packetStream = new MemoryStream();
        // The header is the four ASCII bytes SOOD, format byte 2 and message type Q; TryParseSood
        // checks the same format byte on replies, and only type R is accepted below.
        packetStream.Write("SOOD"u8);
        packetStream.WriteByte(2);
        packetStream.WriteByte((byte)'Q');
        WriteSoodProperty(
            packetStream,
            "service_id",
            BrokerConfig.ZalsabexDiscoveryServiceId.ToString());
        WriteSoodProperty(packetStream, "_tid", Guid.NewGuid().ToString());
        var packet = packetStream.ToArray();

        // The query goes to the resolved address, a multicast group and the limited broadcast
        // address on the same port; a SocketException on one target is logged and the remaining
        // targets are still tried.
        IPEndPoint[] targets =
        [
            new(address, 9003),
            new(IPAddress.Parse("239.255.90.90"), 9003),
            new(IPAddress.Broadcast, 9003)
        ];
        foreach (var target in targets)
        {
            try
            {
                await udp.SendAsync(packet, target, cancellationToken).ConfigureAwait(false);
            }
            catch (SocketException exception)
            {
                Console.Error.WriteLine(
                    $"zalsabex-helper SOOD send skipped {target.Address}: {exception.Message}");
            }
        }

        var loopbackDiscovery = IPAddress.IsLoopback(address);
        while (true)
        {
            var received = await udp.ReceiveAsync(cancellationToken).ConfigureAwait(false);
            if (!TryParseSood(received.Buffer, out var messageType, out var values) ||
                messageType != "R")
                continue;

            var remoteAddress = received.RemoteEndPoint.Address;
            // A _replyaddr value that parses as an IP replaces the packet's source address for
            // every check below.
            if (values.TryGetValue("_replyaddr", out var replyAddress) &&
                IPAddress.TryParse(replyAddress, out var reported))
                remoteAddress = reported;

            await Console.Error.WriteLineAsync(
                    $"zalsabex-helper SOOD reply {remoteAddress}: " +
                    string.Join(", ", values.Select(item => $"{item.Key}={item.Value}")))
                .ConfigureAwait(false);
            if (!remoteAddress.Equals(address) && !loopbackDiscovery)
                continue;
            // With a loopback host, replies from other addresses are accepted only when
            // device_class is PC, compared case-insensitively; a reply from the loopback address
            // itself skips this check.
            if (loopbackDiscovery && !remoteAddress.Equals(address) &&
                (!values.TryGetValue("device_class", out var deviceClass) ||
                 !string.Equals(deviceClass, "PC", StringComparison.OrdinalIgnoreCase)))
                continue;
            if (!values.TryGetValue("unique_id", out var brokerIdText) ||
                !Guid.TryParse(brokerIdText, out var brokerId) ||
                !values.TryGetValue("tcp_port_v2", out var portText) ||
                !int.TryParse(
                    portText,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var port) ||
                port is <= 0 or > ushort.MaxValue)
                continue;

            // For a loopback host the connection goes to the replying address; otherwise it goes
            // to the resolved host address.
            return new DiscoveryResponse(
                loopbackDiscovery ? remoteAddress : address,
                brokerId,
                port);
        }
    }

    /// <summary>
    /// Writes one property as a one-byte name length, the UTF-8 name, a two-byte big-endian value
    /// length and the UTF-8 value. Example: service_id is 10 bytes, so 0x0A precedes it, and a
    /// 36-character GUID string is preceded by 0x00 0x24.
    /// </summary>
    private static void WriteSoodProperty(Stream output, string name, string value)
    {
        var nameBytes = System.Text.Encoding.UTF8.GetBytes(name);
        var valueBytes = System.Text.Encoding.UTF8.GetBytes(value);
        // Names must be 1..255 bytes and values under 65535 bytes, since TryParseSood reads a
        // 0xFFFF length as an empty value rather than as a length.
        if (nameBytes.Length is > byte.MaxValue or 0 || valueBytes.Length >= ushort.MaxValue)
            throw new ZalsabexException("Invalid SOOD query property length.");

        output.WriteByte((byte)nameBytes.Length);
        output.Write(nameBytes);
        output.WriteByte((byte)(valueBytes.Length >> 8));
        output.WriteByte((byte)valueBytes.Length);
        output.Write(valueBytes);
    }

    /// <summary>
    /// Checks the SOOD magic and format byte 2, takes byte 5 as the message type, then reads
    /// properties in the layout WriteSoodProperty produces. Returns false on a zero-length name or
    /// a truncated packet, in which case values may already be partly filled.
    /// </summary>
    private static bool TryParseSood(
        byte[] packet,
        out string type,
        out Dictionary<string, string> values)
    {
        type = string.Empty;
        // Names are matched case-insensitively, and a repeated name keeps its last value.
        values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // At least seven bytes are required, so a header without even one name-length byte is
        // rejected.
        if (packet.Length < 7 ||
            System.Text.Encoding.ASCII.GetString(packet, 0, 4) != "SOOD" ||
            packet[4] != 2)
            return false;

        type = System.Text.Encoding.ASCII.GetString(packet, 5, 1);
        var offset = 6;
        while (offset < packet.Length)
        {
            var nameLength = packet[offset++];
            // The check covers the name plus its two length bytes, so reading packet[offset + 1]
            // below stays in range.
            if (nameLength == 0 || offset + nameLength + 2 > packet.Length)
                return false;

            var name = System.Text.Encoding.UTF8.GetString(packet, offset, nameLength);
            offset += nameLength;
            var valueLength = packet[offset] << 8 | packet[offset + 1];
            offset += 2;
            if (valueLength == 0)
            {
                values[name] = string.Empty;
            }
            else if (valueLength == ushort.MaxValue)
            {
                // A 0xFFFF length yields an empty value and consumes no value bytes.
                values[name] = string.Empty;
            }
            else
            {
                // A value longer than the remaining bytes makes the whole packet invalid.
                if (offset + valueLength > packet.Length)
                    return false;
                values[name] = System.Text.Encoding.UTF8.GetString(packet, offset, valueLength);
                offset += valueLength;
            }
        }

        return true;
    }

    /// <summary>
    /// A literal IP is used as is; otherwise the first IPv4 result is preferred, then the first
    /// result of any family, and an empty DNS answer raises ZalsabexException.
    /// </summary>
    private async Task<IPAddress> ResolveAddressAsync(CancellationToken cancellationToken)
    {
        if (IPAddress.TryParse(_host, out var address))
            return address;

        var addresses = await Dns.GetHostAddressesAsync(_host, cancellationToken).ConfigureAwait(false);
        return addresses.FirstOrDefault(item => item.AddressFamily == AddressFamily.InterNetwork)
               ?? addresses.FirstOrDefault()
               ?? throw new ZalsabexException($"ZALSABEX_HOST did not resolve to an address: {_host}.");
    }

    /// <summary>
    /// Sends ConnectRequest and waits for a ConnectResponse, InvalidVersionResponse or
    /// DisconnectedResponse; the callback ignores all other messages, timed out or not, so only
    /// those three or cancellation end the wait. Success requires the response's BrokerId to equal
    /// the discovered one.
    /// </summary>
    private static async Task AuthenticateAsync(
        RemotingClientV2 client,
        Guid brokerId,
        Guid clientId,
        CancellationToken cancellationToken)
    {
        var completion = new TaskCompletionSource<IMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var registration = cancellationToken.Register(
            () => completion.TrySetCanceled(cancellationToken));

        var request = new ConnectRequest
        {
            ClientBrokerId = clientId,
            ClientBrokerName = Environment.MachineName,
            ProtocolVersion = ProtocolVersion,
            ProtocolHash = "3fcca3a997c898cadd357db545148a2a57186156",
            ClientBranch = "production"
        };

        client.SendRequest(request, Callback);

        var response = await completion.Task.ConfigureAwait(false);
        switch (response)
        {
            case ConnectResponse connect when connect.BrokerId == brokerId:
                return;
            case ConnectResponse connect:
                throw new ZalsabexException($"Zalsabex returned an unexpected BrokerId: {connect.BrokerId}.");
            case InvalidVersionResponse invalidVersion:
                throw new ZalsabexException(
                    $"Zalsabex rejected protocol {invalidVersion.ProtocolVersion}/{invalidVersion.ProtocolHash}: " +
                    $"{invalidVersion.Reason}.");
            // Only a DisconnectedResponse can reach this case, since the callback completes on no
            // other type.
            default:
                throw new ZalsabexException("Zalsabex disconnected during authentication.");
        }

        void Callback(IMessage message, bool timedOut)
        {
            if (message is ConnectResponse or InvalidVersionResponse or DisconnectedResponse)
                completion.TrySetResult(message);
        }
    }

    /// <summary>
    /// Runs the raw exchange before the remoting client owns the socket: send command 4 with broker
    /// and client ids, expect a six-byte header with command 128, send command 2, expect command
    /// 130, then read 16 more bytes.
    /// </summary>
    private static async Task InitializeProtocolV2Async(
        Socket socket,
        Guid brokerId,
        Guid clientId,
        CancellationToken cancellationToken)
    {
        await SendAllAsync(
                socket,
                Pack(4, brokerId, clientId),
                cancellationToken)
            .ConfigureAwait(false);
        ValidateHeader(
            await ReceiveExactlyAsync(socket, 6, cancellationToken).ConfigureAwait(false),
            128);

        await SendAllAsync(
                socket,
                Pack(2),
                cancellationToken)
            .ConfigureAwait(false);
        ValidateHeader(
            await ReceiveExactlyAsync(socket, 6, cancellationToken).ConfigureAwait(false),
            130);
        // These bytes are consumed and dropped so that RemotingClientV2 does not receive them as
        // part of its own stream.
        await ReceiveExactlyAsync(socket, 16, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Frame layout is the ZALSABEX magic's first four bytes, version byte 1, the command byte, then each GUID's 16 bytes;
    /// command 4 with two ids is 38 bytes.
    /// </summary>
    private static byte[] Pack(byte command, params Guid[] values)
    {
        using var stream = new MemoryStream();
        stream.Write("ZALSABEX"u8[..4]);
        stream.WriteByte(1);
        stream.WriteByte(command);
        foreach (var value in values)
            stream.Write(value.ToByteArray());
        return stream.ToArray();
    }

    /// <summary>
    /// Checks the six-byte header layout Pack writes: the first four magic bytes, version 1, then
    /// the expected command; a wrong command is reported with both values.
    /// </summary>
    private static void ValidateHeader(byte[] header, byte expectedCommand)
    {
        if (header.Length != 6 ||
            header[0] != (byte)'Z' ||
            header[1] != (byte)'A' ||
            header[2] != (byte)'L' ||
            header[3] != (byte)'S' ||
            header[4] != 1)
        {
            throw new ZalsabexException("Zalsabex returned an invalid Remoting V2 header.");
        }

        if (header[5] != expectedCommand)
        {
            throw new ZalsabexException(
                $"Zalsabex returned Remoting V2 command {header[5]}, expected {expectedCommand}.");
        }
    }

    private static async Task SendAllAsync(
        Socket socket,
        byte[] payload,
        CancellationToken cancellationToken)
    {
        // Loops because a socket send may accept only part of the buffer; a zero count is treated
        // as a closed socket.
        var offset = 0;
        while (offset < payload.Length)
        {
            var sent = await socket.SendAsync(
                    payload.AsMemory(offset),
                    SocketFlags.None,
                    cancellationToken)
                .ConfigureAwait(false);
            if (sent <= 0)
                throw new ZalsabexException("Zalsabex closed the socket during initialization.");
            offset += sent;
        }
    }

    private static async Task<byte[]> ReceiveExactlyAsync(
        Socket socket,
        int length,
        CancellationToken cancellationToken)
    {
        // Loops until exactly length bytes arrive, since TCP may split them; for example a
        // six-byte header arriving as 4 then 2 bytes takes two reads. Zero bytes means the peer
        // closed.
        var payload = new byte[length];
        var offset = 0;
        while (offset < length)
        {
            var received = await socket.ReceiveAsync(
                    payload.AsMemory(offset),
                    SocketFlags.None,
                    cancellationToken)
                .ConfigureAwait(false);
            if (received <= 0)
                throw new ZalsabexException("Zalsabex closed the socket during initialization.");
            offset += received;
        }

        return payload;
    }

    /// <summary>
    /// Address is where the TCP connection goes, BrokerId is checked during authentication, and
    /// Port comes from tcp_port_v2.
    /// </summary>
    private sealed record DiscoveryResponse(IPAddress Address, Guid BrokerId, int Port);

    /// <summary>
    /// Owns the resources of one successful connect and releases them in the same reverse-creation
    /// order as ConnectAsync's failure path.
    /// </summary>
    private sealed class ZalsabexConnection : IDisposable
    {
        private readonly RemotingClientV2 _client;
        private readonly RemotingClientContext _context;
        private readonly SynchronizationContextThread _accessContext;
        private readonly TcpClient _tcpClient;

        public ZalsabexConnection(
            Broker broker,
            RemotingClientV2 client,
            RemotingClientContext context,
            SynchronizationContextThread accessContext,
            TcpClient tcpClient)
        {
            Broker = broker;
            _client = client;
            _context = context;
            _accessContext = accessContext;
            _tcpClient = tcpClient;
        }

        public Broker Broker { get; }
        /// <summary>
        /// Every broker call in the outer class is posted to this thread through RunOnAccessAsync.
        /// </summary>
        public SynchronizationContextThread AccessContext => _accessContext;

        public void Dispose()
        {
            _client.Dispose();
            _accessContext.Stop();
            _context.Dispose();
            _tcpClient.Dispose();
        }
    }
}
