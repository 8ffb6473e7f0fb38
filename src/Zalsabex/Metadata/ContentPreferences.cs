/*
 * Holds a user's choices for streaming service, MQA content and edited content, and converts them
 * to and from a comma-separated token string. ToCompactString writes one token for each choice
 * that is not Default. FromCompactString reads those tokens back onto a new instance whose
 * properties start at Default, so a round trip restores the same values.
 */
using System.Collections.Generic;

namespace Zalsabex.Metadata
{
    public sealed class ContentPreferences
    {
        public StreamingServicePreference PreferredStreamingService { get; set; } = StreamingServicePreference.Default;
        public MqaContentPreference MqaContentPreference { get; set; } = MqaContentPreference.Default;
        public EditedContentPreference EditedContentPreference { get; set; } = EditedContentPreference.Default;

        /// <summary>
        /// Tokens are always added in the same order: service, then MQA, then edited. For example,
        /// Qobuz, Avoid and Prefer give "preferQobuz,avoidMqa,preferEdited". If every value is
        /// Default, no token is added and the result is an empty string.
        /// </summary>
        public string ToCompactString()
        {
            var parts = new List<string>();
            switch (PreferredStreamingService)
            {
                case StreamingServicePreference.Tidal:
                    parts.Add("preferTidal");
                    break;

                case StreamingServicePreference.Qobuz:
                    parts.Add("preferQobuz");
                    break;

                case StreamingServicePreference.KKBox:
                    parts.Add("preferKKBox");
                    break;
                    
                default:
                    break;
            }
            // There is no default branch here, so any MQA value other than the three listed adds
            // nothing, the same way Default is left out.
            switch (MqaContentPreference)
            {
                case MqaContentPreference.Prefer:
                    parts.Add("preferMqa");
                    break;

                case MqaContentPreference.Avoid:
                    parts.Add("avoidMqa");
                    break;

                case MqaContentPreference.ReallyAvoid:
                    parts.Add("reallyAvoidMqa");
                    break;
            }
            // Only Prefer is written. Any other edited-content value adds no token and reads back
            // as Default.
            if (EditedContentPreference == EditedContentPreference.Prefer)
            {
                parts.Add("preferEdited");
            }
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Null or empty input gives all-default preferences. Tokens must match exactly, including
        /// case. When two tokens set the same property, the later one wins:
        /// "preferTidal,preferQobuz" ends as Qobuz.
        /// </summary>
        public static ContentPreferences FromCompactString(string s)
        {
            var cp = new ContentPreferences();
            if (string.IsNullOrEmpty(s))
            {
                return cp;
            }
            foreach (var part in s.Split(','))
            {
                switch (part)
                {
                    case "preferTidal":
                        cp.PreferredStreamingService = StreamingServicePreference.Tidal;
                        break;
                    case "preferQobuz":
                        cp.PreferredStreamingService = StreamingServicePreference.Qobuz;
                        break;
                    case "preferKKBox":
                        cp.PreferredStreamingService = StreamingServicePreference.KKBox;
                        break;
                    case "preferMqa":
                        cp.MqaContentPreference = MqaContentPreference.Prefer;
                        break;
                    case "avoidMqa":
                        cp.MqaContentPreference = MqaContentPreference.Avoid;
                        break;
                    case "reallyAvoidMqa":
                        cp.MqaContentPreference = MqaContentPreference.ReallyAvoid;
                        break;
                    case "preferEdited":
                        cp.EditedContentPreference = EditedContentPreference.Prefer;
                        break;
                    // Unknown tokens are logged and skipped instead of failing the whole parse.
                    // This includes the empty piece that a doubled or trailing comma produces.
                    default:
                        Base.Log.WriteWarning("Got unknown content preference item: " + part);
                        break;
                }
            }
            return cp;
        }
    }
}
