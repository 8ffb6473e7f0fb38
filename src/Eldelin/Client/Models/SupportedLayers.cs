/*
 * Bit flags that can be combined; All sets the low sixteen bits, which covers Local, Metadata and
 * Edit.
 */
namespace Eldelin.Client.Models
{
    [System.Flags()]
    public enum SupportedLayers                     // reflects FLAGS from ZalsabexOS, get_supported_layers()
    {
        None = 0x00,
        Local = 0x01,
        Metadata = 0x02,
        Edit = 0x04,
        All = 0xFFFF,
    }
}
