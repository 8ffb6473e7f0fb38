/*
 * Defines the single JSON line a canary child prints and the parent reads back. ToJsonLine
 * serializes it under snake_case names. TryParse turns a line back into a result only when it is
 * valid JSON that holds both required fields and a verdict of pass or fail.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sqlite.Canary
{
    // One line of stdout.
    public sealed class CanaryResult
    {
        public const int CurrentVersion = 3;

        /// <summary>
        /// JsonRequired on canary_version and result makes deserialization throw JsonException when
        /// either key is missing, and TryParse turns that into null.
        /// </summary>
        [JsonRequired, JsonPropertyName("canary_version")]
        public int CanaryVersion { get; set; } = CurrentVersion;

        [JsonRequired, JsonPropertyName("result")]
        public string Result { get; set; } = "pass";

        [JsonPropertyName("failed_step")]
        public string FailedStep { get; set; } = "";

        [JsonPropertyName("error_code")]
        public int ErrorCode { get; set; }

        [JsonPropertyName("error_text")]
        public string ErrorText { get; set; } = "";

        [JsonPropertyName("sqlite_version")]
        public string SqliteVersion { get; set; } = "";

        [JsonPropertyName("zipvfs")]
        public bool Zipvfs { get; set; }

        [JsonPropertyName("elapsed_ms")]
        public long ElapsedMs { get; set; }

        public string ToJsonLine() => JsonSerializer.Serialize(this);

        // Null rather than defaults-filled: a child that printed nothing, or a partial
        // line from one that crashed writing it, must not become "pass".
        public static CanaryResult TryParse(string line)
        {
            try
            {
                var parsed = JsonSerializer.Deserialize<CanaryResult>(line);
                // Any other verdict, "timed_out" included, is rejected as null just like malformed
                // input.
                return parsed != null && (parsed.Result == "pass" || parsed.Result == "fail") ? parsed : null;
            }
            catch (JsonException) { return null; }
        }
    }

}
