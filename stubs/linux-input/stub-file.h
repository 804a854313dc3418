/*
 * Stand-in for the physical joystick: the text file named by $JOYSTICK_STUB_FILE.
 * Shared by the libudev and libc stand-ins in this folder (each keeps its own read offset).
 *
 * Lines written to the file (by the host's stick command or by tests), one command a line:
 *   axis <n> <value>    n 0..3, raw value -32767..32767 (0 is centre)
 *   button <n> <0|1>    n 0..11
 *   hat <x> <y>         x, y each -1, 0 or 1 (y -1 is up)
 *   unplug              the joystick goes away (udev monitor reports "remove")
 *   plug                it comes back ("add")
 * Lines the stand-ins append to the same file (what the program wrote to the device):
 *   rumble <effect id> <strong magnitude> <weak magnitude>   an uploaded FF_RUMBLE effect
 *   play <effect id> <value>                                 an EV_FF play event
 * Unknown lines are skipped. Without the variable the joystick is plugged and centred.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static long stub_file_offset;

/* Hands each complete line added since the last call to on_line. */
static void stub_file_poll(void (*on_line)(const char *word, int a, int b))
{
    const char *path = getenv("JOYSTICK_STUB_FILE");
    char line[128], word[16];
    FILE *f;
    if (!path || !(f = fopen(path, "r")))
        return;
    if (fseek(f, stub_file_offset, SEEK_SET) == 0) {
        while (fgets(line, sizeof line, f) && strchr(line, '\n')) {
            int a = 0, b = 0;
            stub_file_offset += (long)strlen(line);
            if (sscanf(line, "%15s %d %d", word, &a, &b) >= 1)
                on_line(word, a, b);
        }
    }
    fclose(f);
}
