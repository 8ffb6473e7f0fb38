using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// Passed by reference, so Name and SortKey are read live from the broker and Changed can fire.
    /// </summary>
    [ByRef]
    public interface FormLite {

        /// <summary>
        /// Name of the form (e.g., Concerto, Sonata, etc.)
        /// </summary>
        string     Name      { get; }

        /// <summary>
        /// Sort key of this form.
        /// </summary>
        string     SortKey       { get; }

        /// <summary>
        /// Fires any time any property on either this object or any objects owned by it changes.
        /// </summary>
        event Action<FormLite> Changed;
    }

    /// <summary>
    /// Only one ordering exists; new values must take numbers above zero.
    /// </summary>
    public enum FormOrdering {
        Name = 0,
    };
}
