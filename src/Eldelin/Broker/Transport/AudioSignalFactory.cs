/*
 * Opens an audio signal for a URL on the thread pool and reports the outcome back on the calling
 * thread. Create picks a signal type from the URL's prefix or content and fills in a format name.
 * For the formats that assq accepts, it wraps the signal in a FormatDetectAudioSignal. Success and
 * failure both go back through cx.Post: either the filled result, or a status chosen by the type
 * of exception caught.
 */
using System;
using System.Net.Sockets;
using Base;
using Zalsabex.Audio;
using Eldelin.Media;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// This static class creates audio signals suitable for various use-cases.  It centralizes
    /// the process of creating the IAudioSignal instance, which is shared across zone and device implementations.
    /// </summary>
    public static class AudioSignalFactory
    {
        /// <summary>
        /// Create returns at once, and cb_result runs later through cx.Post on the CallingThread
        /// that called Create. Only the final decoder branch uses cachehints, so channel, silence,
        /// test and .m3u8 URLs ignore it.
        /// </summary>
        public static void Create(string url, ResultCallback<AudioSignalCreateResult> cb_result, CacheHints cachehints = null)
        {
            // The URL is trimmed on the caller's thread before the lambda captures it. The channel
            // branch reassigns this captured variable, so failure logs for channel URLs show the
            // stripped, decoded form.
            url = url.Trim();

            CallingThread.Current.DoThreadPoolWork(
                (CallingThread cx) =>
                {
                    // ret is created outside both try blocks so the outer catch can still reach
                    // ret.Signal and dispose it.
                    var ret = new AudioSignalCreateResult();
                    try
                    {
                        // This inner try turns known failure types into specific statuses and
                        // returns. The outer try only sees exceptions thrown from those handlers
                        // or from posting the result.
                        try
                        {
                            if (url.StartsWith("channel://", StringComparison.Ordinal))
                            {
                                // First: channels are stripped of their decoration and we try to guess whether they're FLAC or PCM and
                                // we take a chance!

                                url = Utils.UrlDecode(url.Substring("channel://".Length));

                                // When this is set to true, the buffered channel signal is wrapped
                                // in format detection below.
                                bool shouldbeguessing = false;
                                IAudioSignal signal;

                                if(url.StartsWith("icy://", StringComparison.Ordinal))
                                {
                                    var constructed = new IcyAudioSignal(url, true);
                                    ret.Format = constructed.StreamFormat.ToString();

                                    shouldbeguessing = AudioSignalFactory.assq(constructed.StreamFormat);

                                    // The format name is compared case-insensitively: "AdtsAac"
                                    // becomes "Aac" and "OggFlac" becomes "Flac". Any other name
                                    // is kept exactly as StreamFormat.ToString() returns it.
                                    if(ret.Format.ToLowerInvariant() == "adtsaac")
                                    {
                                        ret.Format = "Aac";
                                    }
                                    else if(ret.Format.ToLowerInvariant() == "oggflac")
                                    {
                                        ret.Format = "Flac";
                                    }

                                    signal = new BufferedAudioSignal(constructed, 4000, 30000);

                                    // The subtitle is read once, at open time, and only the ICY
                                    // branch sets it.
                                    ret.Subtitle = constructed.LastIcyMetadata;
                                }
                                else if(url.StartsWith("hls://", StringComparison.Ordinal))
                                {
                                    var constructed = new HLSAudioSignal(Utils.UrlDecode(url.Substring("hls://".Length)));
                                    ret.Format = constructed.StreamFormat.ToString();

                                    shouldbeguessing = AudioSignalFactory.assq(constructed.StreamFormat);

                                    if (ret.Format.ToLowerInvariant() == "adtsaac")
                                    {
                                        ret.Format = "Aac";
                                    }
                                    else if (ret.Format.ToLowerInvariant() == "oggflac")
                                    {
                                        ret.Format = "Flac";
                                    }

                                    signal = new BufferedAudioSignal(constructed, 4000, 30000);
                                }
                                else
                                {
                                    throw new Exception("unrecognized channel url: " + url);
                                }

                                // The decision comes from assq on the stream format. For example,
                                // an Mp3 stream is wrapped, while any format outside assq's four
                                // is used as it is.
                                if(shouldbeguessing)
                                {
                                    try
                                    {
                                        ret.Signal = new FormatDetectAudioSignal(signal, 2.0);
                                    }
                                    catch
                                    {
                                        // If the wrapper's constructor throws, the buffered signal
                                        // is disposed so it isn't left open, and the rethrow
                                        // reaches the status-mapping catches below.
                                        signal.Dispose();
                                        throw;
                                    }
                                }
                                else
                                {
                                    ret.Signal = signal;
                                }
                            }
                            else if (url.StartsWith("silence://", StringComparison.Ordinal))
                            {
                                // Silence and test signals receive the full URL, and their format
                                // is always reported as "Pcm".
                                ret.Signal = new SilenceAudioSignal(url);
                                ret.Format = "Pcm";
                            }
                            else if (url.StartsWith("test://", StringComparison.Ordinal))
                            {
                                ret.Signal = new TestAudioSignal(url);
                                ret.Format = "Pcm";
                            }
                            else if (url.Contains(".m3u8"))
                            {
                                // The check is Contains, not StartsWith, so ".m3u8" anywhere in
                                // the URL, including its query, selects this branch. This signal
                                // is never wrapped in format detection.
                                var signal = new AESHLSAudioSignal(url);

                                ret.Format = signal.StreamFormat.ToString();

                                if (signal.StreamFormat.ToString().ToLowerInvariant() == "adtsaac")
                                {
                                    ret.Format = "Aac";
                                }
                                else if (signal.StreamFormat.ToString().ToLowerInvariant() == "oggflac")
                                {
                                    ret.Format = "Flac";
                                }

                                ret.Signal = signal;
                            }
                            else
                            {
                                // This branch reads FileFormat and does not rename it. So an
                                // AdtsAac file reports Format "AdtsAac", not "Aac".
                                var signal = new MediaDecoderAudioSignal(url, cachehints);

                                // Use the guessing thing, if it's a shoutcast!

                                ret.Format = signal.FileFormat.ToString();

                                if(AudioSignalFactory.assq(signal.FileFormat))
                                {
                                    try
                                    {
                                        ret.Signal = new FormatDetectAudioSignal(signal, 2.0);
                                    }
                                    catch
                                    {
                                        // This has the same cleanup as the channel branch: the
                                        // decoder signal is disposed if wrapping fails, then the
                                        // exception is rethrown.
                                        signal.Dispose();
                                        throw;
                                    }
                                }
                                else
                                {
                                    // Nothing to guess.
                                    ret.Signal = signal;
                                }
                            }
                        }
                        catch (RemoteLoadTimeoutException e)
                        {
                            // The specific exception types come before the general Exception
                            // catch. Socket failures and channel HTTP failures report IOError,
                            // just as IOException does.
                            Debug.WriteWarning("[zoneplayer] Remote Load Failure While Opening Sound: " + url + ": " + e.Message);
                            cx.Post(() => cb_result(AudioSignalStatus.MediaTooSlow));
                            return;
                        }
                        catch (CorruptMediaException)
                        {
                            Debug.WriteWarning("[zoneplayer] Corrupt Media Detected");
                            cx.Post(() => cb_result(AudioSignalStatus.CorruptMedia));
                            return;
                        }
                        catch (System.IO.IOException e)
                        {
                            Debug.WriteWarning("[zoneplayer] I/O Failure While Opening Sound: " + url + ": " + e.Message);
                            cx.Post(() => cb_result(AudioSignalStatus.IOError));
                            return;
                        }
                        catch (SocketException e)
                        {
                            Debug.WriteWarning("[zoneplayer] Socket Failure While Opening Sound: " + url + ": " + e.Message);
                            cx.Post(() => cb_result(AudioSignalStatus.IOError));
                            return;
                        }
                        catch (ChannelHttpRequestException e)
                        {
                            Debug.WriteWarning("[zoneplayer] Shoutcast HTTP Failure While Opening Sound: " + url + ": " + e.Message);
                            cx.Post(() => cb_result(AudioSignalStatus.IOError));
                            return;
                        }
                        catch (LoggedOutException)
                        {
                            Debug.WriteWarning("[zoneplayer] Logged out While Opening Sound: " + url);
                            cx.Post(() => cb_result(AudioSignalStatus.NotLoggedIn));
                            return;
                        }
                        catch (Exception x)
                        {
                            // Unexpected failures log the whole exception, including its stack
                            // trace, and are logged as an error rather than a warning.
                            Debug.WriteError("[zoneplayer] Unexpected Failure While Opening Sound: " + url + ": " + x);
                            cx.Post(() => cb_result(Status.UnexpectedError));
                            return;
                        }

                        // This is reached only if the inner try finished without throwing, and it
                        // posts the filled result.
                        cx.Post(() => cb_result(ret));
                    }
                    catch (Exception q)
                    {
                        // This is reached only if a status handler or a Post call throws.
                        Debug.WriteWarning("[zoneplayer] Error Opening Sound: " + url + ": " + q.Message + "\n" + q);
                        try
                        {
                            // Failures while disposing are swallowed so that the UnexpectedError
                            // callback is still posted.
                            if (ret.Signal != null)
                                ret.Signal.Dispose();
                        }
                        catch
                        {
                        }
                        cx.Post(() => cb_result(Status.UnexpectedError));
                    }
                }
            );
        }

        /// <summary>
        /// Returns true for Aac, AdtsAac, Mp3 and OggFlac, and false for every other format. Create
        /// wraps exactly these formats in FormatDetectAudioSignal.
        /// </summary>
        internal static bool assq(FileFormat format)
        {
            switch(format)
            {
                case FileFormat.Aac:
                case FileFormat.AdtsAac:
                case FileFormat.Mp3:
                case FileFormat.OggFlac:
                    return true;

                default:
                    return false;
            }
        }
    }
}
