using System;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using Base;

namespace Zalsabex.Media.FTMSIB;

/// <summary>
/// A callback function for communicating the file size, and the mime type of the downloaded object
/// </summary>
/// <returns>The number of blocks in the file </returns>
public delegate uint FileInfoCallBack(long fileSize, string mimeType);

/// <summary>
/// HttpRequestError: None is 0, so a zeroed value reads as success.
/// </summary>
public enum HttpRequestError
{
    None = 0,
    Timeout = 1,
    ConnectionError = 2,
    ServerError = 3,
    UnrecoverableError = 4
}

/// <summary>
/// A callback function for communicating the recipt of a block.
/// </summary>
/// <param name="i"> Index of the block</param>
/// <param name="buf">Contents of the block</param>
public delegate void BlockReceivedCallBack(uint i, byte[] buf);

/// <summary>
/// A callback to indicate that the request for a blok has been completed.
/// </summary>
/// <param name="i">Index of the block</param>
/// <param name="error">The error that occurred, or None</param>
public delegate void BlockRequestCompletedCallBack(uint i, HttpRequestError error);
