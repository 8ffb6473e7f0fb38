/*
 * Carries three settable string properties, with no logic or validation.
 */
namespace Zalsabex {
    public class LinuxPartitionInfo {
        public string Id { get; set; }
        public string Label { get; set; }

        public string Model { get; set; }
    }
}
