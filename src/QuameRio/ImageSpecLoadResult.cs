/*
 * One load's outcome: image, error message, and quick-and-dirty flag.
 */
namespace QuameRio
{
    public sealed class ImageSpecLoadResult
    {
        public bool IsQuickAndDirty { get; set; }
        public DynamicImage Image { get; set; }
        public string ErrorMessage { get; set; }
    }
}
