/* Stand-in for Windows' winmm library, which this machine lacks: the timer-resolution calls the
 * transport makes as playback starts and ends (Module.ev_threadexit: timeBeginPeriod(2) and
 * timeEndPeriod(2)). Linux's timers need no resolution request, so each call succeeds as
 * Windows answers an accepted period (TIMERR_NOERROR). */
#include <stdint.h>

#define TIMERR_NOERROR 0

uint32_t timeBeginPeriod(uint32_t period)
{
    (void)period;
    return TIMERR_NOERROR;
}

uint32_t timeEndPeriod(uint32_t period)
{
    (void)period;
    return TIMERR_NOERROR;
}
