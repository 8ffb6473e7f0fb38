using System;
using Base;
using Zendazo;
using Newtonsoft.Json;

namespace QuameRio.WebView
{
    /// <summary>
    /// One managed page's state bridge. The connection owns the page's state and
    /// pushes it over the state channel once the page is ready: a full snapshot
    /// when the page becomes ready, encoded changes after that.
    /// </summary>
    public abstract class WebViewConnection<TState> : WebViewConnection where TState : class
    {
        /// <summary>
        /// The wire name of the state channel the pushes are sent on.
        /// </summary>
        protected abstract string StateChannelWire { get; }

        private TState _state;
        private bool _ready;

        // Commit coalescing. While a Batch is open every Commit only CHANGES
        // the state, and the single push happens once when the OUTERMOST Batch
        // closes. Depth-counted so a Batch inside a Batch folds into the
        // enclosing one rather than pushing twice.
        private int _batchDepth;
        private bool _batchDirty;

        protected WebViewConnection(TState initial) { _state = initial; }

        /// <summary>The current state. Read-only from outside by design: every change
        /// goes through Commit.</summary>
        protected TState State => _state;

        /// <summary>
        /// Apply an edit and, when the page is ready, push the change to it.
        /// The edit returns the new value; when it returns the very same instance
        /// nothing is published.
        /// </summary>
        protected void Commit(Func<TState, TState> edit)
        {
            // The edit receives the live instance; returning it unchanged (even after mutating it
            // in place) counts as no change and sends nothing.
            var updated = edit(_state);
            if (ReferenceEquals(updated, _state)) return;
            _state = updated;

            // Inside a Batch the change is only recorded; the outermost Batch close sends one
            // encoded push covering all edits.
            if (_batchDepth > 0) { _batchDirty = true; return; }
            // Before the page is ready the change is kept but not sent; the full snapshot on ready
            // carries it.
            if (_ready) Push(_sync.Encode(_state));
        }

        // ---- snapshot sync ---------------------------------------------------

        private readonly StateSync _sync = new StateSync();

        /// <summary>
        /// Run <paramref name="edits"/> as one coalesced state change. The nested
        /// <see cref="Commit"/> calls only mutate; the push happens once, when the
        /// outermost Batch closes and something changed. Depth-counted, so nesting
        /// is safe.
        /// </summary>
        protected internal void Batch(Action edits)
        {
            if (edits == null) return;
            _batchDepth++;
            // The finally runs even when edits throw, so the depth is restored and any commits
            // made before the throw are still pushed.
            try { edits(); }
            finally
            {
                _batchDepth--;
                // Only the outermost close pushes, and only if some Commit inside actually changed
                // the state.
                if (_batchDepth == 0 && _batchDirty)
                {
                    // Cleared before pushing so a Commit triggered during the push starts a fresh
                    // dirty cycle.
                    _batchDirty = false;
                    if (_ready) Push(_sync.Encode(_state));
                }
            }
        }

        /// <summary>True while inside a <see cref="Batch"/>.</summary>
        internal bool BatchOpen => _batchDepth > 0;

        /// <summary>The page is ready: mark it ready and push the full current state
        /// BEFORE calling the base class, so a Commit made from the base's handling
        /// already reaches the page.</summary>
        internal override void OnPageReady()
        {
            // Ready is set and the full state sent first, so Commits made during the base handling
            // go out as encoded changes after it.
            NotifyReady();
            base.OnPageReady();
        }

        /// <summary>The page is gone: Commit has nothing to deliver until the page is
        /// ready again (which re-sends the full state).</summary>
        internal override void OnPageLost()
        {
            // Base runs while still marked ready; Commits after NotifyGone only update the state.
            base.OnPageLost();
            NotifyGone();
        }

        /// <summary>Marks the page ready and pushes the full current state.</summary>
        protected void NotifyReady()
        {
            _ready = true;
            // Sent on every ready transition, including a repeat, so the page always restarts from
            // a complete snapshot.
            Push(_sync.FullSnapshot(_state));
        }

        /// <summary>Called when the page is gone, so a Commit after this waits for the
        /// page to be ready again.</summary>
        protected void NotifyGone() { _ready = false; }

        /// <summary>The page was reattached: re-send the full state, then let the base
        /// handle the reattach.</summary>
        public override void Reattached(string reason)
        {
            // The full state is re-sent before the base reattach handling, matching the order in
            // OnPageReady.
            NotifyReady();
            base.Reattached(reason);
        }

        /// <summary>
        /// Push the FULL state to the page immediately, when the page is ready.
        /// </summary>
        internal void RequestFullState()
        {
            if (_ready) Push(_sync.FullSnapshot(_state));
        }

        private void Push(DeltaMessage m)
        {
            SendToPage(StateChannelWire, JsonConvert.SerializeObject(m));
        }
    }
}
