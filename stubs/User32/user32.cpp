// Stands in for the two User32.dll calls of 006 WindowHandling (FindWindow, ShowWindow) on X11:
// a top-level window is found by its title (_NET_WM_NAME or WM_NAME) and unmapped (hide) or
// mapped (show). Mono maps User32.dll here by the dllmap in WorkBook.dll.config.
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <cstring>
#include <string>

static Display *display() {
    static Display *d = XOpenDisplay(nullptr);
    return d;
}

static std::string title(Display *d, Window w) {
    Atom utf8 = XInternAtom(d, "UTF8_STRING", False), netName = XInternAtom(d, "_NET_WM_NAME", False);
    Atom type; int format; unsigned long n, after; unsigned char *data = nullptr;
    if (XGetWindowProperty(d, w, netName, 0, 1024, False, utf8, &type, &format, &n, &after, &data) == Success && data) {
        std::string s(reinterpret_cast<char *>(data), n);
        XFree(data);
        return s;
    }
    char *name = nullptr;
    if (XFetchName(d, w, &name) && name) {
        std::string s(name);
        XFree(name);
        return s;
    }
    return std::string();
}

// Depth-first over the tree below root, so windows under a window manager's frames are found too.
static Window find(Display *d, Window w, const char *name) {
    if (title(d, w) == name) return w;
    Window root, parent, *children = nullptr; unsigned int count = 0;
    if (!XQueryTree(d, w, &root, &parent, &children, &count)) return 0;
    Window found = 0;
    for (unsigned int i = 0; i < count && !found; i++) found = find(d, children[i], name);
    if (children) XFree(children);
    return found;
}

extern "C" void *FindWindow(const char *className, const char *windowName) {
    Display *d = display();
    if (!d || !windowName) return nullptr;
    return reinterpret_cast<void *>(find(d, DefaultRootWindow(d), windowName));
}

// Returns whether the window was visible before, as ShowWindow does.
extern "C" int ShowWindow(void *handle, int command) {
    Display *d = display();
    Window w = reinterpret_cast<Window>(handle);
    XWindowAttributes attributes;
    if (!d || !w || !XGetWindowAttributes(d, w, &attributes)) return 0;
    if (command == 0) XUnmapWindow(d, w); else XMapRaised(d, w);
    XSync(d, False);
    return attributes.map_state == IsViewable;
}
