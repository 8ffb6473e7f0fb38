/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * platform entry points the server's start calls. The broker's State hands its clock to the library
 * here; no call here asks the time, so it is not kept. The maker's hidden
 * zalsabex_platform_syscall routines are not written, so their callers fail as the README says. */
#include <stdint.h>
#include <stddef.h>

typedef int64_t (*time_callback)(void *udata);

void zalsabex_platform_install_time_callback(time_callback cb, void *udata)
{
    (void)cb;
    (void)udata;
}
