/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * callback Zalsabex.Media's ServiceManager installs when its media services are made, through
 * which the maker's library asked for the account's DSP token and the platform token. Nothing here
 * asks it for a token, as the DSP routines those tokens were for are not written, so it is not
 * kept. */
#include <stdint.h>
#include <stddef.h>

typedef uint64_t (*token_callback)(int32_t n);

void *sooc_install_loginfo_callback(token_callback cb)
{
    (void)cb;
    return NULL;
}
