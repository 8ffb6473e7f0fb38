/*
 * The one bit that gates the bits editor, off by default and declared with AllowCommandLine set to
 * false.
 */
using Zalsabex;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    [BitGroup("zalsabex.base.bits_editor")]
    public interface IBitsEditorBits : ITypedBitGroup
    {
        [Bit("Lets this machine run the bits editor. In a release build only a cloud rule can grant it, so give it to the dev and QA groups.", AllowCommandLine = false)]
        bool Allowed => false;
    }
}
