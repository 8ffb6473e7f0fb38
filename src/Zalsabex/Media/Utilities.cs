using System;

// ReSharper disable once CheckNamespace
namespace Zalsabex.Media;

/// <summary>
/// Negative codes are failures and 0 is success, the opposite layout of the public Status enum.
/// </summary>
internal enum TagStatus
{
    /// <summary>
    /// No error.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// Internal failure. See log for details.
    /// </summary>
    InternalFailure = -1,

    /// <summary>
    /// General I/O failure.
    /// </summary>
    IoFailure = -2,

    /// <summary>
    /// Invalid or unsupported file format.
    /// </summary>
    Unsupported = -3,

    /// <summary>
    /// Seek required. This error has been discontinued.
    /// </summary>
    SeekRequired = -4,

    /// <summary>
    /// Memory allocation failed.
    /// </summary>
    AllocFailed = -5,

    /// <summary>
    /// Invalid file format.
    /// </summary>
    InvalidFile = -6,
}

/// <summary>
/// Kept only to map old codes; every member is obsolete in favour of Status.
/// </summary>
internal enum DecoderStatus
{
	/// <summary>
	/// No error.
	/// </summary>
	[Obsolete("Use Status codes instead")]
    Success = 0,

    /// <summary>
    /// Internal failure or unknown problem. See log for details.
    /// </summary>
	[Obsolete("Use Status codes instead")]
	ErrorInternal = -1,

    /// <summary>
    /// General codec failure or corrupt file.
    /// </summary>
	[Obsolete("Use Status codes instead")]
	ErrorCorrupt = -2,

    /// <summary>
    /// I/O failure.
    /// </summary>
	[Obsolete("Use Status codes instead")]
	ErrorIo = -3,

    /// <summary>
    /// File format not supported.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorUnsupported = -4,

    /// <summary>
    /// A seek cannot be performed.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorSeekRequired = -5,

    /// <summary>
    /// Memory allocation failed.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorAllocFailed = -6,

    /// <summary>
    /// Could not start an external codec.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorExternalProcFailed = -7,

    /// <summary>
    /// An external codec is missing.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorExternalProcMissing = -8,

    /// <summary>
    /// The operation was canceled.
    /// </summary>
	[Obsolete("Use Status codes instead")]
	Canceled = -100,
}

/// <summary>
/// Obsolete like DecoderStatus; new code returns Status.
/// </summary>
internal enum EncoderStatus
{
    /// <summary>
    /// No error.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    Success = 0,

    /// <summary>
    /// Encoder I/O error.
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorIo = -1,

    /// <summary>
    /// Unsupported encoder format.
    /// </summary>
	[Obsolete("Use Status codes instead")]
	ErrorUnsupported = -2,

    /// <summary>
    /// Could not start an external codec (the decoder's code).
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorExternalProcFailed = -7,

    /// <summary>
    /// An external codec is missing (the decoder's code).
    /// </summary>
	[Obsolete("Use Status codes instead")]
    ErrorExternalProcMissing = -8,
}

/// <summary>
/// Public result code: 0 is success and every failure is positive, unlike the negative internal
/// enums. Append new codes at the end so existing numbers keep their meaning.
/// </summary>
public enum Status
{
	/// <summary>
	/// The operation completed successfully.
	/// </summary>
	Success = 0,

	/// <summary>
	/// A generic I/O failure occurred.
	/// </summary>
	IoFailure = 1,

	/// <summary>
	/// The file to be analyzed or encoded is not supported.
	/// </summary>
	UnsupportedFormat = 2,

	/// <summary>
	/// The media file is corrupt.
	/// </summary>
	CorruptFile = 3,

	/// <summary>
	/// The media file to be analyzed or decoded cannot be found.
	/// </summary>
	FileNotFound = 4,

	/// <summary>
	/// A run-time failure unrelated to any known condition occurred.
	/// </summary>
	UnknownFailure = 5,

	/// <summary>
	/// The requested operation is not supported.
	/// </summary>
	NotSupported = 6,

	/// <summary>
	/// The operation is aborted as a result of a cancellation request.
	/// </summary>
	Canceled = 7,

	/// <summary>
	/// An error code returned by an externally invoked codec.
	/// </summary>
	ExternalProcFailed = 8,

	/// <summary>
	/// An external codec is missing.
	/// </summary>
	ExternalProcMissing = 9,

	/// <summary>
	/// A streaming decoder ran out of input before it had a whole frame.
	/// </summary>
	NeedMoreInput = 10,
}

/// <summary>
/// Status codes produced by the native IO layer.
/// </summary>
// NOTE: roondef
internal enum IoStatus
{
	/// <summary>
	/// Invalid status
	/// </summary>
	Invalid = 0,

	/// <summary>
	/// I/O error reading from a network file.
	/// </summary>
	NetworkReadFailure,

	/// <summary>
	/// I/O error writing to a network file.
	/// </summary>
	NetworkWriteFailure,

	/// <summary>
	/// Failed to connect to the network server.
	/// </summary>
	NetworkConnectFailure,

	/// <summary>
	/// Network protocol error.
	/// </summary>
	NetworkProtocolError,

	/// <summary>
	/// Network provider internal error.
	/// </summary>
	NetworkInternalError,

	/// <summary>
	/// Unsupported network protocol.
	/// </summary>
	NetworkProtocolNotSupported,

	/// <summary>
	/// GetAddrInfo failure.
	/// </summary>
	NetworkGetAddrInfoFailure,

	/// <summary>
	/// An invalid URL was supplied.
	/// </summary>
	InvalidUrl,

	/// <summary>
	/// I/O error reading from a local file.
	/// </summary>
	FileReadFailure,

	/// <summary>
	/// The local file is invalid and cannot be opened as a media file.
	/// </summary>
	InvalidMediaFile,

	/// <summary>
	/// Local file is not found.
	/// </summary>
	FileNotFound,

	/// <summary>
	/// Invalid seek while reading file.
	/// </summary>
	InvalidSeek,

	/// <summary>
	/// Unknown failure.
	/// </summary>
	UnknownFailure,

	/// <summary>
	/// Success.
	/// </summary>
	Ok,

	/// <summary>
	/// End of file.
	/// </summary>
	Eof,
}

/// <summary>
/// Public version of track tags.
/// </summary>
internal struct RaltadexTag
{
    /// <summary>
    /// Name and Value are raw pointers to buffers of the given lengths; this struct does not own
    /// them.
    /// </summary>
    public nint Name;
    public nuint NameLength;
    public nint Value;
    public nuint ValueLength;
    /// <summary>
    /// HasValue false means the pointer fields are not to be read.
    /// </summary>
    public bool HasValue;
}

/// <summary>
/// Public version of a track tag collection.
/// </summary>
internal struct RaltadexTagList
{
    /// <summary>
    /// Tags points to TagCount consecutive RaltadexTag entries.
    /// </summary>
    public nuint TagCount;
    public nint Tags;
    public bool HasValue;
}

/// <summary>
/// Public version of a cover image.
/// </summary>
internal struct RaltadexCover
{
    /// <summary>
    /// Data points to Length bytes of cover image, valid only when HasValue is true.
    /// </summary>
    public nint Data;
    public nuint Length;
    public bool HasValue;
}
