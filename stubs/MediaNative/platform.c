/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * platform entry points the server's start calls. 051's State hands its clock to the library
 * here; the library keeps it for the calls that ask the time. The maker's hidden
 * zalsabex_platform_syscall routines are not written, so their callers fail as the README says. */
#include <stdint.h>
#include <stddef.h>

typedef int64_t (*time_callback)(void *udata);

static time_callback g_time_cb;
static void *g_time_udata;

void zalsabex_platform_install_time_callback(time_callback cb, void *udata)
{
    g_time_cb = cb;
    g_time_udata = udata;
}
