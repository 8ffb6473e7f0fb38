using System;

namespace Eldelin.Media.FTMSIB
{
    /// <summary> <c>FileInfoCallBack</c> delegate. </summary>
    /// Right after the file size is received from the server, the following callback is called.
    /// <param name="filesize"> Size of the file on the server. -1 if the filesize is not available. </param>
    /// <param name="mimeType"> Mime type</param>
    /// returns the block size. Will ensure that it is power of 2 and at least the size of the BFC block size.
    /// The returned value will also be used for HTTP range requests.
    public delegate UInt32 FileInfoCallBack(Int64 fileSize, string mimeType);
}
