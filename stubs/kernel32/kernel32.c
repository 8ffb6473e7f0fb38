/* Stand-in for the Windows kernel32 library, which this machine lacks: the entry point the
 * client's GPU exporters (066's NvOptimusEnablementExporter and
 * AmdPowerXpressRequestHighPerformanceExporter) call as the client starts. A module is found only
 * when the dynamic loader already holds it under that name (dlopen with RTLD_NOLOAD); the client's
 * own managed module is not a loaded shared object here, so none is found, as Windows answers for
 * a name that is not loaded (ERROR_MOD_NOT_FOUND), and the exporters' later calls
 * (GetProcAddress, VirtualProtect) are never made. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <stdint.h>

#define ERROR_MOD_NOT_FOUND 126
#define GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT 2

/* Under the name the code imports: .NET here adds no A or W suffix; the name comes as UTF-8. */
int32_t GetModuleHandleEx(uint32_t flags, const char *name, void **module)
{
    *module = dlopen(name, RTLD_LAZY | RTLD_NOLOAD);
    if (*module == NULL) {
        errno = ERROR_MOD_NOT_FOUND;
        return 0;
    }
    /* RTLD_NOLOAD counted one more reference; an unchanged count gives it back. */
    if (flags & GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT)
        dlclose(*module);
    return 1;
}
