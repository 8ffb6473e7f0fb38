/* Stand-in for the maker's standalone process reaper (the program Eldelin.ProcessReaperInfo.Exe
 * names), which is not here. Eldelin.StandaloneProcessReaper starts it as
 * "ProcessReaper <parentpid> <childpid>" with its standard input a pipe from the parent. It kills
 * the child once the parent is gone (the pipe reaches its end or the parent has exited), and
 * ends without touching the child when the child has exited or the parent closed the pipe while
 * still running. */
#include <errno.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* A process counts as gone once it has no /proc entry or has exited and waits to be reaped. */
static int alive(long pid)
{
    char path[64], buf[512];
    snprintf(path, sizeof path, "/proc/%ld/stat", pid);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    size_t n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = 0;
    char *p = strrchr(buf, ')');
    if (!p || p[1] != ' ')
        return 1;
    return p[2] != 'Z' && p[2] != 'X';
}

static long parse_pid(const char *s)
{
    char *end;
    errno = 0;
    long v = strtol(s, &end, 10);
    if (errno || *end || v <= 0)
        return -1;
    return v;
}

int main(int argc, char **argv)
{
    if (argc != 3) {
        fprintf(stderr, "usage: ProcessReaper <parentpid> <childpid>\n");
        return 2;
    }
    long parent = parse_pid(argv[1]), child = parse_pid(argv[2]);
    if (parent < 0 || child < 0) {
        fprintf(stderr, "ProcessReaper: bad process id\n");
        return 2;
    }

    int input_open = 1;
    for (;;) {
        if (!alive(child))
            return 0;
        if (!alive(parent)) {
            kill((pid_t)child, SIGKILL);
            return 0;
        }
        if (!input_open) {
            sleep(1);
            continue;
        }
        struct pollfd pfd = { .fd = 0, .events = POLLIN };
        int r = poll(&pfd, 1, 500);
        if (r < 0 && errno != EINTR)
            input_open = 0;
        if (r > 0) {
            char buf[256];
            ssize_t got = read(0, buf, sizeof buf);
            if (got > 0)
                continue;
            if (got < 0 && errno == EINTR)
                continue;
            /* End of the pipe: the parent let go of the watch, or died. */
            usleep(100 * 1000);
            if (!alive(parent))
                kill((pid_t)child, SIGKILL);
            return 0;
        }
    }
}
