using Base;

namespace Zalsabex.BitsManagement;

/// <summary>
/// The single point where a destination's <c>/bits</c> collection is described.
///
/// <para><b>The seam stays as it is for the old server's NUETs and Roonstone.</b>
/// <list type="bullet">
/// <item><description><c>prefixes</c> — prefix filtering stays server-side — sending the
/// manifest's names already scopes what comes back, narrowing it again locally
/// would only hide a server bug behind a smaller reply.</description></item>
///
/// <item><description><c>identity</c> — a JSON object of whatever that destination's endpoint
/// wants to know about <i>this</i> client, sent as the request body rather than smuggled into query
/// parameters. Empty today for every destination, but the argument is plumbed end to end so that
/// growing it later is a change to what callers <i>pass</i> and nothing else.</description></item>
///
/// <item><description>the result is a <see cref="JDictionary"/> — direct, no refetch.</description></item></list></para>
///
/// <para>Cancellation is a caller concern — a fetch must bring its own <see cref="CancellationToken"/>
/// rather than being shielded behind a hardcoded <see cref="CancellationToken.None"/>.</para>
/// </summary>
public interface IBitFetch
{
    /// <summary>
    /// Fetches the destination's current <c>/bits</c> collection, filtered by <paramref name="prefixes"/>
    /// where the destination supports it.
    /// </summary>
    /// <param name="prefixes">The manifest's own names — see the interface docs. Never trimmed down.</param>
    /// <param name="identity">See the interface docs — a new empty dictionary is the right argument everywhere today.</param>
    /// <param name="cancellationToken">Abandons the in-flight request when fired.</param>
    Task<JDictionary> FetchAsync(IReadOnlyCollection<string> prefixes, JDictionary identity, CancellationToken cancellationToken);

    /// <summary>
    /// <see cref="FetchAsync"/> plus the destination's per-path revision counters, delivered WITH the
    /// dictionary so the guard and the diff see the same round.
    /// <para>Default delegates with none: a destination WITHOUT counters inherits this default rather than
    /// overriding it.</para>
    /// </summary>
    async Task<BitsFetchResult> FetchWithRevisionsAsync(IReadOnlyCollection<string> prefixes,
        JDictionary identity, CancellationToken cancellationToken)
        => new(await FetchAsync(prefixes, identity, cancellationToken), null);
}
