/* Stand-in for the Windows user32 library: only GetSystemMetrics, whose digitizer flags
   come from the environment variable SM_DIGITIZER, as no digitizer can be had here. */
#include <stdlib.h>

#define SM_DIGITIZER 94

int GetSystemMetrics(int index)
{
    const char *flags = getenv("SM_DIGITIZER");
    return index == SM_DIGITIZER && flags ? atoi(flags) : 0;
}
