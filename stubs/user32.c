/*
 * Stand-in for Windows' user32.dll, built on Linux into libuser32.so so that Mono finds it for
 * DllImport("user32.dll"). Windows' input system and its keyboard are not here: SendInput only
 * reads the keyboard INPUTs it is given and prints one line a key event to standard error.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>

#define INPUT_KEYBOARD 1u
#define KEYEVENTF_KEYUP 0x0002u

typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { uint32_t uMsg; uint16_t wParamL, wParamH; } HARDWAREINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; HARDWAREINPUT hi; } u; } INPUT;

/* Returns how many events it took; a wrong cbSize takes none, as on Windows. */
uint32_t SendInput(uint32_t cInputs, const INPUT *pInputs, int32_t cbSize)
{
    uint32_t i;
    if (cbSize != (int32_t)sizeof(INPUT)) {
        errno = EINVAL;
        return 0;
    }
    for (i = 0; i < cInputs; i++) {
        if (pInputs[i].type != INPUT_KEYBOARD) {
            break;
        }
        fprintf(stderr, "user32 stand-in: key 0x%02X %s\n", pInputs[i].u.ki.wVk,
                (pInputs[i].u.ki.dwFlags & KEYEVENTF_KEYUP) ? "up" : "down");
    }
    fflush(stderr);
    return i;
}
