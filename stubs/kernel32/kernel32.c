/* Stand-in for the Windows kernel32 library, which this machine lacks: the entry points the
 * client's GPU exporters (the client program's NvOptimusEnablementExporter and
 * AmdPowerXpressRequestHighPerformanceExporter) call as the client starts, and the server's
 * power request (SetThreadExecutionState, below). GetModuleHandleEx finds a module only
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

#define ES_CONTINUOUS 0x80000000u

/* The thread's power request, which WindowsPowerState makes as the transport starts and ends
 * playback. There is no idle sleep to hold off here: the flags are kept for the thread and the
 * previous ones returned, as Windows does (ES_CONTINUOUS before any request); flags without
 * ES_CONTINUOUS are a one-time reset that Windows does not keep either. */
static __thread uint32_t execution_state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return previous;
}
