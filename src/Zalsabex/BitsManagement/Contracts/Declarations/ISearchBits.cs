/*
 * Declares the zalsabex.broker.search group, which holds an A/B test value sent to the search
 * service, request logging, the choice of search engine backend, and memory reclaim after spelling
 * rebuilds.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.search")]
public interface ISearchBits : ITypedBitGroup
{
    /// <summary>
    /// Object-typed with a JSON null default, so any JSON value can be set as the group.
    /// </summary>
    [Bit("Bit that is sent to the search service so that a different set of results can be sent based on the group.")]
    [DefaultJson("null")]
    object? Abtest { get; }

    [Bit("Adds full search2 request content (including deps) to the log. This can mildly slow down searches, so it's behind a bit, only to be activated for troubleshooting.")]
    public bool Requestlog => false;

    // "tantivy-mmap" / "tantivy" -> the new Tantivy engine; any other value (e.g. "petitsearch-ram") -> old engine.
    [Bit("[INFERRED] Controls the search engine backend. `\"tantivy-mmap\"` or `\"tantivy\"` selects the newer Tantivy based engine. Any other value, such as `\"petitsearch-ram\"`, selects the older PetitSearch engine.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
    public string Engine => "tantivy-mmap";

    /// <summary>
    /// This bit is on by default.
    /// </summary>
    [Bit("Run a compacting full garbage collection after each large-change rebuild of the spelling data, so the memory that the rebuild committed goes back to the operating system. No playback guard applies.")]
    public bool SpellingRebuildReclaim => true;
}
