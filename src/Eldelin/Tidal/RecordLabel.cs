/*
 * Builds a RecordLabel from the recordLabel object nested in an album. All six keys, including the
 * sub-label and provider fields, are read with GetString rather than a GetOpt variant. Unlike
 * Album and Artist, it keeps no OriginalJson copy of its source.
 */
namespace Eldelin.Tidal {
    using Zalsabex.JSONExtensions;

    public class RecordLabel {
        public string? RecordLabelId { get; set; }
        public string? Name { get; set; }
        public string? SubLabelId { get; set; }
        public string? SubLabelName { get; set; }
        public string? ProviderId { get; set; }
        public string? ProviderName { get; set; }

        public static RecordLabel Parse(object o) {
            return new RecordLabel {
                RecordLabelId   = o.GetString("id"),
                Name            = o.GetString("name"),
                SubLabelId      = o.GetString("subLabelId"),
                SubLabelName    = o.GetString("subLabelName"),
                ProviderId      = o.GetString("providerId"),
                ProviderName    = o.GetString("providerName"),
            };
        }
    }
}
