namespace Eldelin.Media.FTMSIB
{
    /// <summary> <c>BlockRequestCompletedCallBack</c> delegate. </summary>
    /// When all the requested datamof a block has been received, or when an error returns, this callback is called.
    /// <param name="i"> Block index. </param>
    /// <param name="error"> Error code</param>
    public delegate void BlockRequestCompletedCallBack(uint i, HttpRequestError error);

    /// <summary>
    /// Reported to the BlockRequestCompletedCallBack. None means the whole block was received.
    /// </summary>
    public enum HttpRequestError
    {
        None                = 0,
        Timeout             = 1,
        ConnectionError     = 2,
        ServerError         = 3,
        UnrecoverableError  = 4
    }
}
