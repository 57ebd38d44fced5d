/* Stand-in for the user32.dll functions that the program imports, for Mono on a system without
 * Win32 windows (mapped by <dllmap> in NewSysFrame.exe.config). Its window manager has no system
 * menu, no work area and no other windows to message: each call returns without faking a result. */
#include <stdint.h>

typedef struct { int32_t x, y, width, height; } RECT_STUB;

int32_t GetWindowLong(void *hwnd, int32_t index) { return 0; }
intptr_t SetWindowLong(void *hwnd, int32_t index, int32_t value) { return 0; }
void *GetSystemMenu(void *hwnd, int32_t revert) { return 0; }
int32_t EnableMenuItem(void *menu, uint32_t item, uint32_t enable) { return -1; }
int32_t MoveWindow(int32_t hwnd, int32_t x, int32_t y, int32_t width, int32_t height, int32_t repaint) { return 0; }
int32_t SystemParametersInfo(int32_t action, int32_t param, RECT_STUB *rc, int32_t winIni) { return 0; }
int32_t ReleaseCapture(void) { return 0; }
intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam) { return 0; }
