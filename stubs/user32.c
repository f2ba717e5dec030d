/* Stand-in for user32.dll and dwmapi.dll under Mono on X11, built as libuser32.so and laid beside
   the launcher's exe also as libdwmapi.so: the calls the launcher makes (Shift for Program.Main,
   the window calls of the screenshot tool), answered from the X server on a connection of its own.
   A window handle under Mono is its client X window; the window a user sees is its ancestor
   that is a child of the root. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/Xcomposite.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct { int32_t l, t, r, b; } RECT;

/* libgdiplus, the GDI+ under Mono's System.Drawing. */
int GdipReleaseDC(void *graphics, void *hdc);
int GdipGetDC(void *graphics, void **hdc);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int w, int h);
int GdipDisposeImage(void *image);

static Display *dpy;
static int (*mono_handler)(Display *, XErrorEvent *);

/* Errors on this library's own connection (a window gone meanwhile) only fail the call. */
static int on_error(Display *d, XErrorEvent *e)
{
    return d == dpy || !mono_handler ? 0 : mono_handler(d, e);
}

/* Off-screen windows keep their pixels only when redirected: XGetImage then reads them anywhere. */
__attribute__((constructor)) static void init(void)
{
    if (!(dpy = XOpenDisplay(NULL))) return;
    mono_handler = XSetErrorHandler(on_error);
    XCompositeRedirectSubwindows(dpy, DefaultRootWindow(dpy), CompositeRedirectAutomatic);
    XSync(dpy, False);
}

/* Only Shift (VK_SHIFT, 0x10) is asked for: bit 0x8000 while either Shift key is down. */
short GetAsyncKeyState(int vk)
{
    static const KeySym shifts[] = { XK_Shift_L, XK_Shift_R };
    char keys[32];
    if (!dpy || vk != 0x10) return 0;
    XQueryKeymap(dpy, keys);
    for (int i = 0; i < 2; i++) {
        KeyCode k = XKeysymToKeycode(dpy, shifts[i]);
        if (k && (keys[k / 8] & (1 << (k % 8)))) return (short)0x8000;
    }
    return 0;
}

static Window top_of(void *hwnd, XWindowAttributes *a)
{
    Window w = (Window)(uintptr_t)hwnd, root, parent, *kids;
    unsigned n;
    if (!dpy) return 0;
    while (XQueryTree(dpy, w, &root, &parent, &kids, &n)) {
        if (kids) XFree(kids);
        if (parent == root) return XGetWindowAttributes(dpy, w, a) ? w : 0;
        w = parent;
    }
    return 0;
}

int GetWindowRect(void *hwnd, RECT *r)
{
    XWindowAttributes a;
    if (!top_of(hwnd, &a)) return 0;
    r->l = a.x; r->t = a.y; r->r = a.x + a.width; r->b = a.y + a.height;
    return 1;
}

/* DWMWA_EXTENDED_FRAME_BOUNDS (9): with no window manager the frame is the window itself. */
int DwmGetWindowAttribute(void *hwnd, int attr, RECT *r, int size)
{
    if (attr != 9 || size < (int)sizeof(RECT)) return (int)0x80070057; /* E_INVALIDARG */
    return GetWindowRect(hwnd, r) ? 0 : (int)0x80004005; /* E_FAIL */
}

/* hdc is libgdiplus's graphics, which GetHdc marked busy: release it to draw, then take it again. */
int PrintWindow(void *hwnd, void *hdc, unsigned flags)
{
    XWindowAttributes a;
    Window w = top_of(hwnd, &a);
    XImage *img;
    void *bmp = NULL, *dc;
    int ok = 0;
    (void)flags;
    if (!w || !(img = XGetImage(dpy, w, 0, 0, a.width, a.height, AllPlanes, ZPixmap))) return 0;
    uint32_t *px = malloc((size_t)a.width * a.height * 4);
    for (int y = 0; y < a.height; y++)
        for (int x = 0; x < a.width; x++)
            px[(size_t)y * a.width + x] = (uint32_t)XGetPixel(img, x, y) | 0xFF000000u; /* X leaves alpha 0 */
    XDestroyImage(img);
    GdipReleaseDC(hdc, hdc);
    if (GdipCreateBitmapFromScan0(a.width, a.height, a.width * 4, 0x26200A /* 32bpp ARGB */, px, &bmp) == 0) {
        ok = GdipDrawImageRectI(hdc, bmp, 0, 0, a.width, a.height) == 0;
        GdipDisposeImage(bmp);
    }
    GdipGetDC(hdc, &dc);
    free(px);
    return ok;
}

/* Mono paints a window only when its Control is visible, so the form's Visible is set through
   Mono's embedding API; cmd 0 (SW_HIDE) hides, anything else shows. */
int ShowWindow(void *hwnd, int cmd)
{
    void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void *img, *cls, *from, *set, *ctl, *exc = NULL, *args[1] = { &hwnd };
    unsigned char visible = cmd != 0;
    if (!image_loaded || !class_from_name || !method || !invoke
        || !(img = image_loaded("System.Windows.Forms"))
        || !(cls = class_from_name(img, "System.Windows.Forms", "Control"))
        || !(from = method(cls, "FromHandle", 1)) || !(set = method(cls, "set_Visible", 1))
        || !(ctl = invoke(from, NULL, args, &exc)) || exc)
        return 0;
    args[0] = &visible;
    invoke(set, ctl, args, &exc);
    return exc == NULL;
}

/* Mono has already repainted the window (Invalidate, Update, Refresh): wait until X has drawn it. */
int RedrawWindow(void *hwnd, void *rc, void *rgn, unsigned flags)
{
    (void)hwnd; (void)rc; (void)rgn; (void)flags;
    if (dpy) XSync(dpy, False);
    return dpy != NULL;
}
