using System;
using System.Linq;

namespace Zalsabex;

/// <summary>
/// Bare switches of a program's arguments in their Windows forms: "-name" or "/name", in any case.
/// </summary>
public static class CommandLineFlags {
    public static bool IsSet(string[] argv, string name)
        => argv.Any(x => string.Equals(x, "-" + name, StringComparison.OrdinalIgnoreCase)
                      || string.Equals(x, "/" + name, StringComparison.OrdinalIgnoreCase));
}
