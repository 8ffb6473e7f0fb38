/*
 * Extends BackgroundStatus with imported, identified and total item counts and an ImportsCompleted
 * event that carries an int.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface ImportStatus : BackgroundStatus
    {
        int ImportedItems { get; }
        int IdentifiedItems { get; }
        int TotalItems { get; }

        event       Action<ImportStatus, int> ImportsCompleted;
    }
}
