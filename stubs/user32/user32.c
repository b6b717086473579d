/* Stand-in for the Windows user32 calls the programs use to find each other's windows and send them messages
   (EnumWindows, GetWindowText, GetWindowTextLength, FindWindow, SendMessage), over X11 for Mono's WinForms.
   The exes map user32.dll to it with a dllmap in their .config. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

typedef int (*EnumWindowsProc)(intptr_t hwnd, intptr_t lparam);

static Display *display(void)
{
    static Display *d;
    if (!d)
        d = XOpenDisplay(NULL);
    return d;
}

/* The window's title as UTF-8 (_NET_WM_NAME, else WM_NAME); the caller frees it. */
static char *title(Window w)
{
    Display *d = display();
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(d, w, XInternAtom(d, "_NET_WM_NAME", False), 0, 4096, False,
                           XInternAtom(d, "UTF8_STRING", False), &type, &format, &count, &after, &data) == Success && data) {
        char *s = strdup((char *)data);
        XFree(data);
        return s;
    }
    char *name = NULL;
    if (XFetchName(d, w, &name) && name) {
        char *s = strdup(name);
        XFree(name);
        return s;
    }
    return strdup("");
}

/* UTF-8 to UTF-16; returns the number of units, writes at most max of them. */
static int utf16(const char *s, uint16_t *out, int max)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        unsigned int c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            c -= 0x10000;
            if (out && n < max) out[n] = 0xD800 + (c >> 10);
            n++;
            c = 0xDC00 + (c & 0x3FF);
        }
        if (out && n < max) out[n] = c;
        n++;
    }
    return n;
}

int EnumWindows(EnumWindowsProc proc, intptr_t lparam)
{
    Display *d = display();
    Window root, parent, *children = NULL;
    unsigned int count = 0;
    if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
        return 0;
    for (unsigned int i = 0; i < count; i++)
        if (!proc((intptr_t)children[i], lparam))
            break;
    if (children)
        XFree(children);
    return 1;
}

int GetWindowTextLength(intptr_t hwnd)
{
    char *s = title((Window)hwnd);
    int n = utf16(s, NULL, 0);
    free(s);
    return n;
}

int GetWindowText(intptr_t hwnd, uint16_t *text, int max)
{
    if (max <= 0)
        return 0;
    char *s = title((Window)hwnd);
    int n = utf16(s, text, max - 1);
    free(s);
    if (n > max - 1)
        n = max - 1;
    text[n] = 0;
    return n;
}

intptr_t FindWindow(const char *className, const char *windowName)
{
    Display *d = display();
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0;
    if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
        return 0;
    for (unsigned int i = 0; i < count && !found; i++) {
        char *s = title(children[i]);
        if (windowName && strcmp(s, windowName) == 0)
            found = children[i];
        free(s);
    }
    if (children)
        XFree(children);
    return (intptr_t)found;
}

/* Posts the message to the window's client area the way Mono's WinForms posts its own messages
   (a ClientMessage of type _SWF_PostMessageAtom); it does not wait for the answer. */
intptr_t SendMessage(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
    Display *d = display();
    if (!d)
        return 0;
    Window target = (Window)hwnd, root, parent, *children = NULL;
    unsigned int count = 0;
    if (XQueryTree(d, (Window)hwnd, &root, &parent, &children, &count) && count > 0)
        target = children[0];
    if (children)
        XFree(children);
    XEvent e;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.send_event = True;
    e.xclient.window = target;
    e.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = (long)target;
    e.xclient.data.l[1] = (long)msg;
    e.xclient.data.l[2] = (long)wparam;
    e.xclient.data.l[3] = (long)lparam;
    XSendEvent(d, target, False, NoEventMask, &e);
    XFlush(d);
    return 0;
}
