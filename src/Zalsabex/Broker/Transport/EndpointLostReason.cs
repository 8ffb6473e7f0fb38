using System;
using System.Collections.Generic;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport;

/// AudioEndpoint v13 `Lost(reason)` is a device going away; only
/// `endpoint_error` is a real fault. Other reasons are expected
/// room-switch lifecycle and must not be reported as a playback error.
internal static class EndpointLostReason
{
    static readonly HashSet<string> ReleaseReasons = new(StringComparer.OrdinalIgnoreCase)
    {
        "standby", "audio_focus_lost",
    };

    /// <summary>
    /// Null is never treated as a release reason.
    /// </summary>
    internal static bool IsRelease(string reason) => reason != null && ReleaseReasons.Contains(reason);

    /// Play's stop-feedback logic branches on StoppedLostEndpoint feedback
    /// to decide the stream-end reason. A silent room-switch release
    /// reclassifies StoppedLostEndpoint to StoppedEndpointReleased, which that logic maps to
    /// EndReason::Standby — wrong for a room switch, which must stay
    /// Completed so Up-Next advances. Only a confirmed release
    /// (`Lost`/`EndLoss` with a release reason) is reclassified; a genuine
    /// `EndFailure("endpoint_error", ...)` keeps its StoppedLostEndpoint feedback.
    internal static PlayFeedbackType Reclassify(PlayFeedbackType type, string reason)
    {
        if (type == PlayFeedbackType.StoppedLostEndpoint && IsRelease(reason))
            return PlayFeedbackType.StoppedEndpointReleased;

        return type;
    }

    /// TXT key for the user-visible alert. `unknown` is never shown.
    internal static string AlertTextKey(string reason)
    {
        // Matching is case-insensitive; null and any unlisted reason, including "unknown", fall
        // through to the generic lost key. Both "interrupted" and "audio_focus_lost" share one
        // text.
        return (reason?.ToLowerInvariant()) switch
        {
            "endpoint_error" => "playback_error_endpoint_error",
            "firmware_update" => "playback_error_endpoint_firmware_update",
            "standby" => "playback_error_endpoint_standby",
            "interrupted" => "playback_error_endpoint_interrupted",
            "audio_focus_lost" => "playback_error_endpoint_interrupted",
            "unplugged" => "playback_error_endpoint_unplugged",
            "source_deselected" => "playback_error_endpoint_source_deselected",
            _ => "playback_error_endpoint_lost",
        };
    }
}
