/*
 * Disposes a fixed list of subscription tokens together, at most once, even when Dispose is called
 * from several threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// Composer for many <see cref="IDisposable"/> subscription tokens under one
    /// disposal target. Tracks idempotency so a second
    /// <see cref="Dispose"/> no-ops.
    /// </summary>
    public sealed class CompositeSubscription : IDisposable
    {
        private readonly IReadOnlyList<IDisposable> _tokens;
        private int _disposed;

        public CompositeSubscription(IReadOnlyList<IDisposable> tokens)
        {
            ArgumentNullException.ThrowIfNull(tokens);
            _tokens = tokens;
        }

        public void Dispose()
        {
            // Interlocked.Exchange lets only the first caller through, so later or concurrent
            // calls return at once.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            List<Exception> errors = null;
            // A throwing token does not stop the rest. Every token is disposed, and any exceptions
            // are collected and rethrown together as one AggregateException at the end.
            foreach (var token in _tokens)
            {
                try
                {
                    token.Dispose();
                }
                catch (Exception ex)
                {
                    (errors ??= new List<Exception>()).Add(ex);
                }
            }
            if (errors is not null) throw new AggregateException(errors);
        }
    }
}
