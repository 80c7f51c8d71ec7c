/* STAND-IN: the two user32.dll calls that Clunky's Game.cs makes (GetForegroundWindow,
 * SetForegroundWindow), for Linux, where there is no user32. MonoGame's window handle is the SDL
 * window, so the foreground window is SDL's keyboard-focus window, and bringing a window to the
 * front is SDL_RaiseWindow. Built by TheGame.csproj as libuser32.dll.so beside the program. */
#include <dlfcn.h>
#include <stddef.h>

static void *sdl_symbol(const char *name)
{
    void *sdl = dlopen("libSDL2-2.0.so.0", RTLD_NOW | RTLD_NOLOAD);
    if (sdl == NULL)
        sdl = dlopen("libSDL2-2.0.so.0", RTLD_NOW);
    return (sdl == NULL) ? NULL : dlsym(sdl, name);
}

void *GetForegroundWindow(void)
{
    void *(*getKeyboardFocus)(void) = (void *(*)(void))sdl_symbol("SDL_GetKeyboardFocus");
    return (getKeyboardFocus == NULL) ? NULL : getKeyboardFocus();
}

int SetForegroundWindow(void *window)
{
    void (*raiseWindow)(void *) = (void (*)(void *))sdl_symbol("SDL_RaiseWindow");
    if (raiseWindow == NULL || window == NULL)
        return 0;
    raiseWindow(window);
    return 1;
}
