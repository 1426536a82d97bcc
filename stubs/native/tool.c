/* Stand-in for one of CodeVisionAVR's tools (lcdvision.exe, cvterminal.exe): says that it started. */
#include <stdio.h>

int main(void)
{
    fprintf(stderr, "%s started\n", TOOL);
    return 0;
}
