using System;


namespace Zalsabex.BitsManagement;

/// <summary>One committed reload's change: the path, and the generation tag a reader ledger records per bit.</summary>
/// <param name="Path">The path whose effective value moved.</param>
/// <param name="Tag">Layer name, tag, or sink descriptor, verbatim from the reload trigger.</param>
/// <param name="Reason">The reload reason, verbatim.</param>
public readonly record struct BitGeneration(string Path, string Tag, string Reason);
