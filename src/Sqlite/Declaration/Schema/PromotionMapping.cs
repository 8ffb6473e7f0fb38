namespace Sqlite.Declaration.Schema;

/// <summary>Binds a declaration <c>.From(RealType, 0xNN)</c> — how a promotion gains its target (Q3).</summary>
public sealed record PromotionMapping(string Type, byte RecordType, PromotionKind Kind = PromotionKind.Message);
