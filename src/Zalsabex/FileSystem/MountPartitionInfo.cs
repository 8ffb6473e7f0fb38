
/*
 * Mutable record holding a partition's id, label and model strings.
 */
namespace Zalsabex.FileSystem
{
    public sealed class MountPartitionInfo {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Model { get; set; }
    }
}
