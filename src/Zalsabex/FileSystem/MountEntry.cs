/*
 * Describes one mount: its spec, mount directory, file system type, options and raw line.
 * Read-only status is fixed when the object is built.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.FileSystem;

public sealed class MountEntry
{
    private readonly HashSet<string> _mountoptions;

    public MountEntry(string spec, string mountdir, string vfstype, IEnumerable<string> mountoptions, string mountline)
    {
        // Duplicate options collapse into one entry in the set.
        _mountoptions = new HashSet<string>(mountoptions);
        Spec = spec;
        MountDir = mountdir;
        VFSType = vfstype;
        MountLine = mountline;
        // Only the exact option "ro" counts; "rw" or a missing option leaves it false.
        IsReadOnly = _mountoptions.Contains("ro");
    }

    public string Spec { get; private set; }
    public string MountDir { get; private set; }
    public string VFSType { get; private set; }
    public bool IsReadOnly { get; private set; }
    /// <summary>
    /// Each read builds a fresh copy that callers cannot change, in the set's order rather than
    /// input order.
    /// </summary>
    public IReadOnlyCollection<string> MountOptions => new System.Collections.ObjectModel.ReadOnlyCollection<string>(_mountoptions.ToList());
    public string MountLine { get; private set; }
}
