namespace QuameRio
{
    /// <summary>
    /// Whether a frame is presented through the view's own backing store or through a <see cref="MacLayerPresenter"/>.
    /// </summary>
    // Extracted so the arbitration between whichever presentation path is attached can be tested without AppKit or OpenGL.
    internal sealed class GlPresentPolicy
    {
        // Capped back off so a long-lived window that never attaches a view does not poll for ever.
        private static readonly double[] RetryDelays = { 0.5, 1.0, 2.0, 4.0 };

        /// <summary>
        /// Forces the layer first; the view is tried only after the layer fails.
        /// </summary>
        private readonly bool _forceLayer;
        /// <summary>
        /// Forbids the layer entirely, so an unattached view just keeps its current path.
        /// </summary>
        private readonly bool _neverLayer;
        private bool _viewAttachConfirmed;
        private bool _layerFailed;
        private int _retries;

        public GlPresentPolicy(bool forceLayer, bool neverLayer)
        {
            _forceLayer = forceLayer;
            _neverLayer = neverLayer;
        }

        /// <summary>True while frames are presented through the layer.</summary>
        public bool PresentsThroughLayer { get; private set; }

        /// <summary>True once a view is confirmed as the attach target and the fallback is no longer needed.</summary>
        public bool ViewAttachConfirmed
        {
            get { return _viewAttachConfirmed; }
        }

        /// <summary>
        /// False while the layer is forced and has not failed, so the view is not tried.
        /// </summary>
        public bool TriesView
        {
            get { return !_forceLayer || _layerFailed; }
        }

        public GlPresentStep OnAttach(bool attached, bool windowVisible)
        {
            // The layer is requested up front, so the view is never probed.
            if (_forceLayer && !_layerFailed)
            {
                PresentsThroughLayer = true;
                return GlPresentStep.UseLayer;
            }

            if (_viewAttachConfirmed)
            {
                return GlPresentStep.Keep;
            }

            if (attached)
            {
                // A layer that is presenting is kept while the window is not visible.
                if (!windowVisible && PresentsThroughLayer)
                {
                    return GlPresentStep.Keep;
                }
                // Confirmed only while visible, so an attach seen while hidden can still be
                // revised on a later call.
                _viewAttachConfirmed = windowVisible;
                PresentsThroughLayer = false;
                return GlPresentStep.UseView;
            }

            // The layer is used only when it is allowed, has not failed and the window is visible.
            if (_neverLayer || _layerFailed || !windowVisible)
            {
                return GlPresentStep.Keep;
            }

            PresentsThroughLayer = true;
            return GlPresentStep.UseLayer;
        }

        public void OnLayerFailed()
        {
            _layerFailed = true;
            PresentsThroughLayer = false;
        }

        public double? NextRetryDelay()
        {
            // Retries only while the view is tried and unconfirmed, and only when the layer is
            // presenting or has failed. The fourth retry is the last: delays run 0.5, 1, 2 and 4
            // seconds, then null.
            if (!TriesView || _viewAttachConfirmed || (!PresentsThroughLayer && !_layerFailed) || _retries >= RetryDelays.Length)
            {
                return null;
            }

            return RetryDelays[_retries++];
        }
    }
}
