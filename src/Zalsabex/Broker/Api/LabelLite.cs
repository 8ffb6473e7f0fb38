using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// By reference, so Name and SortKey are live and Changed can fire.
    /// </summary>
    [ByRef]
    public interface LabelLite {
        /// <summary>
        /// Name of the label (e.g., Harmonia Mundi).
        /// </summary>
        string     Name      { get; }

        /// <summary>
        /// Sort key of name of this label.
        /// </summary>
        string     SortKey       { get; }

        /// <summary>
        /// Fires any time any property on either this object or any objects owned by it changes.
        /// </summary>
        event Action<LabelLite> Changed;
    }

    /// <summary>
    /// Only one ordering; new values get numbers above zero.
    /// </summary>
    public enum LabelOrdering {
        /// <summary>
        /// Sorts by name, with zero as the default.
        /// </summary>
        Name = 0,
    };
}
