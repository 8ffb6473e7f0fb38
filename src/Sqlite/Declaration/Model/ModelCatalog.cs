using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>The whole model catalog, straight off the node classes.</summary>
public static class ModelCatalog
{
    /// <summary>
    /// The type a node key and a foreign key id are declared as: the kv key tail.
    /// </summary>
    public const string KeyTailType = "System.Sooid";

    /// <summary>A stored node's key type: its opaque kv key tail, held as bytes.</summary>
    public const string StoredKeyType = "System.Byte[]";

    /// <summary>
    /// All node schemas the generator found.
    /// </summary>
    private static IReadOnlyList<NodeSchema> Build() => GeneratedNodes.Schemas;

    /// <summary>
    /// Whether <paramref name="declaredType"/> is the key tail a node's id and any promoted FK column holds,
    /// optionally followed by a '?' when <paramref name="allowNullable"/> is set.
    /// </summary>
    public static bool IsKeyTailType(string declaredType, bool allowNullable)
        => string.Equals(
            allowNullable && declaredType.EndsWith('?') ? declaredType[..^1] : declaredType,
            KeyTailType,
            StringComparison.Ordinal);

    /// <summary>
    /// The type a node's key is declared as: a stored node's byte-array key, or the key tail every other
    /// node's key holds.
    /// </summary>
    public static string KeyTypeOf(NodeSchema node)
        => node.Promotion?.Kind == PromotionKind.Stored ? StoredKeyType : KeyTailType;

    /// <summary>All node schemas the generator found.</summary>
    public static IReadOnlyList<NodeSchema> All { get; } = Build();

    /// <summary>The node schemas, by node name.</summary>
    public static IReadOnlyDictionary<string, NodeSchema> ByName { get; } =
        All.ToDictionary(s => s.Name, StringComparer.Ordinal);

    /// <summary>
    /// Checks the catalog's node keys and foreign keys, returning one message per problem found.
    /// </summary>
    public static IReadOnlyList<string> Validate() => Validate(All);

    /// <summary>
    /// Core of <see cref="Validate()"/>, taking the model as a parameter so the check itself is testable
    /// against a deliberately wrong one.
    ///
    /// <para>
    /// Each node's key must be declared as <see cref="KeyTypeOf(NodeSchema)"/> gives it. Each foreign key must
    /// point at a known node that is not a stored-type node, and its id must be declared as the key tail.
    /// </para>
    /// </summary>
    /// <param name="model">The node schemas to check.</param>
    /// <returns>One message per problem; empty when the model is consistent.</returns>
    public static IReadOnlyList<string> Validate(IEnumerable<NodeSchema> model)
    {
        var models = model.ToList();
        // Duplicate names throw here too rather than being reported as a problem; an empty model
        // gives no problems.
        var byName = models.ToDictionary(s => s.Name, StringComparer.Ordinal);
        var problems = new List<string>();
        foreach (var node in models)
        {
            // The expected key type depends on the node's own promotion: a stored node must use
            // the byte-array type and every other node the Sooid key tail.
            var keyType = KeyTypeOf(node);
            if (!string.Equals(node.Id.Type, keyType, StringComparison.Ordinal))
            {
                problems.Add(
                    $"{node.Name}.{node.Id.Name}: key is declared '{node.Id.Type}', but a node key holds " +
                    $"the `kv` key tail and must be declared '{keyType}'. " +
                    (node.Promotion?.Kind == PromotionKind.Stored
                        ? "A stored node's key is its opaque kv key tail, held as bytes."
                        : "Any FK pointing at this node stores that tail verbatim, so a key of another type is a column its FKs can never join against."));
            }
            foreach (var foreignKey in node.ForeignKeys)
            {
                // An unknown target is reported once and skips the stored-target check, but the id
                // type is still checked below.
                if (!byName.TryGetValue(foreignKey.Target, out var target))
                {
                    problems.Add($"{node.Name}.{foreignKey.Name}: FK target '{foreignKey.Target}' is not a known node.");
                }
                else if (target.Promotion?.Kind == PromotionKind.Stored)
                {
                    problems.Add(
                        $"{node.Name}.{foreignKey.Name}: FK target '{foreignKey.Target}' is a stored-type node, whose key is " +
                        "not a Sooid key tail, so no FK column can join against it.");
                }
                // FK ids may be nullable, so an optional reference can be declared
                // "System.Sooid?", but a node's own key may not.
                if (!IsKeyTailType(foreignKey.IdType, allowNullable: true))
                {
                    problems.Add(
                        $"{node.Name}.{foreignKey.Name}: FK id is declared '{foreignKey.IdType}', but a promoted FK column " +
                        "holds the same `kv` key tail its target's key does and must be declared " +
                        $"'{KeyTailType}'.");
                }
            }
        }
        // Problems are collected rather than thrown, so one run reports every bad key at once, in
        // node order.
        return problems;
    }
}
