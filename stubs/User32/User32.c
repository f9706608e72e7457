/* Stand-in for the Windows keyboard call GetAsyncKeyState (User32.dll): reads the X keyboard with
   XQueryKeymap when a display can be opened and answers for the Ctrl key (0x11) with the 0x8000 bit
   while either Ctrl key is held; any other key, or no display, reads as not held.
   libX11 is loaded at run time, so no X headers are needed to build it. */
#include <dlfcn.h>
#include <stdlib.h>

typedef void *(*open_fn)(const char *);
typedef int (*keymap_fn)(void *, char *);
typedef unsigned char (*keycode_fn)(void *, unsigned long);
typedef int (*close_fn)(void *);

short GetAsyncKeyState(int vKey)
{
	static const unsigned long ctrl[] = { 0xffe3, 0xffe4 }; /* XK_Control_L, XK_Control_R */
	void *x11, *dpy;
	char keys[32];
	short state = 0;
	int i;

	if (vKey != 0x11 || getenv("DISPLAY") == NULL || (x11 = dlopen("libX11.so.6", RTLD_LAZY)) == NULL)
		return 0;
	dpy = ((open_fn)dlsym(x11, "XOpenDisplay"))(NULL);
	if (dpy != NULL) {
		((keymap_fn)dlsym(x11, "XQueryKeymap"))(dpy, keys);
		for (i = 0; i < 2; i++) {
			unsigned char code = ((keycode_fn)dlsym(x11, "XKeysymToKeycode"))(dpy, ctrl[i]);
			if (code != 0 && (keys[code / 8] & (1 << (code % 8))))
				state = (short)0x8000;
		}
		((close_fn)dlsym(x11, "XCloseDisplay"))(dpy);
	}
	dlclose(x11);
	return state;
}
