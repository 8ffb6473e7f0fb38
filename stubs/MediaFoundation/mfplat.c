/* Stand-in for Media Foundation's platform library (mfplat), which Windows ships and this machine
 * lacks: the entry point the programs' start calls. MFStartup accepts the startup version a
 * Windows 7 or later Media Foundation accepts (SDK version 2, API version up to 0x70); any other
 * version is refused with MF_E_BAD_STARTUP_VERSION.
 * Decoding goes through the project's own media library (stubs/MediaNative), not through here. */
#include <stdint.h>

#define S_OK 0
#define MF_E_BAD_STARTUP_VERSION ((int32_t)0xC00D36E3)
#define MF_SDK_VERSION 0x0002
#define MF_API_VERSION 0x0070

int32_t MFStartup(uint32_t version, uint32_t flags)
{
    (void)flags;
    if ((version >> 16) != MF_SDK_VERSION || (version & 0xFFFF) > MF_API_VERSION)
        return MF_E_BAD_STARTUP_VERSION;
    return S_OK;
}
