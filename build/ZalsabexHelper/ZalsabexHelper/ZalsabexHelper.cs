/*
 * Turns callback-based broker operations into awaitable tasks, keeps per-session object bytes in
 * memory, keeps one client GUID on disk, and declares the artist response records. Each Call
 * overload passes the operation a callback that completes a TaskCompletionSource with the result
 * or a ZalsabexException, and cancelling the token cancels the task instead. A session is created
 * the first time its id is requested and holds byte arrays keyed by a long oid. The client id is
 * read from a file under ZALSABEX_HELPER_DATA or the working directory, or generated and written
 * if absent, then cached.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Broker.Remoting;

namespace ZalsabexHelper;

/// <summary>
/// Raised by the Call helpers when the broker reports a failed result.
/// </summary>
internal sealed class ZalsabexException : Exception
{
    public ZalsabexException(string message) : base(message)
    {
    }

    public ZalsabexException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

internal static class ZalsabexCallbacks
{
    /// <summary>
    /// Completes with the callback's value, while a failed result becomes a ZalsabexException. An
    /// exception thrown by operation itself faults the task rather than propagating. Whichever of
    /// callback, throw or cancellation comes first wins, because every completion uses TrySet.
    /// </summary>
    public static async Task<T> Call<T>(Action<Base.ResultCallback<T>> operation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // RunContinuationsAsynchronously keeps awaiting code from running inline on the thread
        // that invokes the callback.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The registration is disposed when the method returns, so cancelling the token after
        // completion has no effect.
        using var registration = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
        try
        {
            operation(result =>
            {
                if (result.IsFailure)
                {
                    completion.TrySetException(new ZalsabexException(ErrorText(result.ErrorText, result.Status.ToString())));
                }
                else
                {
                    completion.TrySetResult(result.Value);
                }
            });
        }
        catch (Exception exception)
        {
            completion.TrySetException(exception);
        }

        return await completion.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Same flow as the generic overload, for operations that report only success or failure.
    /// </summary>
    public static async Task Call(Action<Base.ResultCallback> operation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using var registration = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
        try
        {
            operation(result =>
            {
                if (result.IsFailure)
                {
                    completion.TrySetException(new ZalsabexException(ErrorText(result.ErrorText, result.Status.ToString())));
                }
                else
                {
                    completion.TrySetResult();
                }
            });
        }
        catch (Exception exception)
        {
            completion.TrySetException(exception);
        }

        await completion.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// When the broker gives null or whitespace error text, the message falls back to naming the
    /// status.
    /// </summary>
    private static string ErrorText(string? errorText, string status) =>
        string.IsNullOrWhiteSpace(errorText) ? $"Zalsabex request failed ({status})." : errorText;
}

internal sealed class MemorySessionStore : IClientSessionStore
{
    private readonly ConcurrentDictionary<Guid, MemorySession> _sessions = new();

    /// <summary>
    /// Concurrent callers with the same id get the same session, though GetOrAdd may build an extra
    /// MemorySession that is then discarded.
    /// </summary>
    public IClientSession GetSession(Guid sessionid) => _sessions.GetOrAdd(sessionid, _ => new MemorySession());

    private sealed class MemorySession : IClientSession, IDisposable
    {
        private readonly ConcurrentDictionary<long, byte[]> _objects = new();

        public bool TryGetObject(long oid, out byte[]? data)
        {
            if (_objects.TryGetValue(oid, out var value))
            {
                data = value;
                return true;
            }

            data = null;
            return false;
        }

        public void PutObject(long oid, byte[] data)
        {
            // Replaces any earlier bytes for the same oid and stores the given array itself.
            _objects[oid] = data;
        }

        public void Dispose()
        {
            _objects.Clear();
        }
    }
}

internal sealed class ClientIdStore
{
    private readonly string _path;
    private readonly object _sync = new();
    private Guid? _clientId;

    public ClientIdStore()
    {
        var dataDir = Environment.GetEnvironmentVariable("ZALSABEX_HELPER_DATA");
        _path = string.IsNullOrWhiteSpace(dataDir)
            ? Path.Combine(Directory.GetCurrentDirectory(), "client-id")
            : Path.Combine(dataDir, "client-id");
    }

    public Guid GetOrCreate()
    {
        // The lock makes the read-or-generate sequence run once per instance, so parallel callers
        // cannot write different ids.
        lock (_sync)
        {
            if (_clientId is { } clientId) return clientId;
            // If the file is missing or its text does not parse as a GUID, a new id is generated
            // and overwrites the file.
            if (File.Exists(_path) && Guid.TryParse(File.ReadAllText(_path).Trim(), out var existing))
            {
                _clientId = existing;
                return existing;
            }

            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            var generated = Guid.NewGuid();
            // Written in hyphenated "D" format with a trailing newline and no BOM; the Trim on
            // read removes that newline.
            File.WriteAllText(_path, generated.ToString("D") + Environment.NewLine, new UTF8Encoding(false));
            _clientId = generated;
            return generated;
        }
    }
}

/// <summary>
/// One artist of the library as the helper reports it: its id, name, whether any image source
/// exists, the image shown for it (the photo, else the avatar) and the image counts.
/// </summary>
internal sealed record ArtistResponse(
    string PerformerId,
    string Name,
    bool HasImage,
    string? ImageUrl,
    string? PhotoUrl,
    string? AvatarUrl,
    int PhotoCount,
    int AvatarCount,
    bool HasLegacyImage);

/// <summary>
/// The artist whose main image was set, and the URL of that image.
/// </summary>
internal sealed record ArtistImageResponse(string PerformerId, string? Url);
