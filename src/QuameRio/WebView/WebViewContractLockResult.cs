namespace QuameRio.WebView
{
    /// <summary>Result of one contract-lock comparison: the verdict, whether it is
    /// an error, the report message, and the candidate lock text.</summary>
    public sealed class WebViewContractLockResult
    {
        public WebViewContractLockVerdict Verdict { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Proposed replacement lock content; the comparison only fills it in and nothing here
        /// writes it.
        /// </summary>
        public string NewLockText { get; set; }
    }
}
