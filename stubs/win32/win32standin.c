/*
 * Stand-in for the Windows DLLs the C# code P/Invokes (user32, kernel32, ole32, olepro32, oleacc,
 * Netapi32, MMShellHook), mapped here by Mono's dllmap (stubs/win32/dllmap.config).
 * - user32: an in-process window table (classes, windows, window procedures called by SendMessage),
 *   registered message ids, window longs, foreground window; hooks and raw input that are accepted and
 *   deliver nothing; one display adapter with a few modes whose current mode ChangeDisplaySettings sets.
 * - COM (ole32, olepro32, oleacc), Netapi32 and locale info are absent: they answer with failure codes.
 * - MMShellHook: the hook calls succeed, nothing is ever processed, no ffdshow decoder is created.
 * No Windows desktop exists: windows of other processes (and of Mono's WinForms) are not seen.
 * Strings are UTF-8 char* (C# default charset under Mono) unless noted; handles are pointer-sized.
 * RegisterClass with a class name already registered replaces its window procedure (for windows created
 * later) and returns the same atom, so a class can be registered again from another AppDomain.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef intptr_t HWND, WPARAM, LPARAM, LRESULT, HANDLE;
typedef uint32_t UINT, DWORD;
typedef int32_t BOOL;
typedef int32_t HRESULT;
typedef LRESULT (*WNDPROC)(HWND, UINT, WPARAM, LPARAM);

#define E_FAIL ((HRESULT)0x80004005)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

typedef struct {
    UINT style; WNDPROC lpfnWndProc; int cbClsExtra; int cbWndExtra;
    HANDLE hInstance, hIcon, hCursor, hbrBackground;
    const char *lpszMenuName; const char *lpszClassName;
} WNDCLASS;

typedef struct { char *name; WNDPROC proc; uint16_t atom; } Class;
typedef struct { HWND hwnd, parent; uint16_t atom; WNDPROC proc; char *title; int visible; long tid; } Window;
typedef struct { HWND hwnd; int index; int32_t value; } WindowLong;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Class *classes; static int nclasses;
static Window *windows; static int nwindows;
static WindowLong *longs; static int nlongs;
static char **messages; static int nmessages;
static HWND nextHwnd = 0x10000, foreground;
static intptr_t nextHook = 0x1000;

/* Only the low 32 bits of an HWND are significant (as in Win32), so callers may pass them as int. */
#define H(hwnd) ((HWND)(int32_t)(hwnd))

static void *grow(void *array, int count, size_t size) { return realloc(array, (count + 1) * size); }
static char *dupOrNull(const char *s) { return s ? strdup(s) : NULL; }

/* A class name may be a string or an atom (MAKEINTATOM: a value below 0x10000). */
static Class *findClass(const char *name)
{
    for (int i = 0; i < nclasses; i++)
        if ((uintptr_t)name < 0x10000 ? classes[i].atom == (uintptr_t)name : !strcasecmp(classes[i].name, name))
            return &classes[i];
    return NULL;
}

static Window *findWindow(HWND hwnd)
{
    for (int i = 0; i < nwindows; i++)
        if (windows[i].hwnd == H(hwnd)) return &windows[i];
    return NULL;
}

/* ---- user32: classes and windows ---- */

uint16_t RegisterClass(const WNDCLASS *wc)
{
    pthread_mutex_lock(&lock);
    Class *c = findClass(wc->lpszClassName);
    if (!c) {
        classes = grow(classes, nclasses, sizeof(Class));
        c = &classes[nclasses];
        c->name = strdup(wc->lpszClassName);
        c->atom = (uint16_t)(0xC000 + nclasses++);
    }
    c->proc = wc->lpfnWndProc;
    uint16_t atom = c->atom;
    pthread_mutex_unlock(&lock);
    return atom;
}

BOOL UnregisterClass(const char *className, HANDLE instance)
{
    pthread_mutex_lock(&lock);
    Class *c = findClass(className);
    if (c) c->proc = NULL;   /* kept with its atom; CreateWindowEx refuses it until registered again */
    pthread_mutex_unlock(&lock);
    return c != NULL;
}

HWND CreateWindowEx(DWORD exStyle, const char *className, const char *windowName, DWORD style, int x, int y,
                    int width, int height, HWND parent, HANDLE menu, HANDLE instance, void *param)
{
    HWND hwnd = 0;
    pthread_mutex_lock(&lock);
    Class *c = findClass(className);
    if (c && c->proc) {
        windows = grow(windows, nwindows, sizeof(Window));
        hwnd = nextHwnd += 4;
        windows[nwindows++] = (Window){ hwnd, H(parent), c->atom, c->proc, dupOrNull(windowName),
                                        (style & 0x10000000) != 0, syscall(SYS_gettid) };
    }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

BOOL DestroyWindow(HWND hwnd)
{
    pthread_mutex_lock(&lock);
    Window *w = findWindow(hwnd);
    if (w) {
        free(w->title);
        memmove(w, w + 1, (windows + --nwindows - w) * sizeof(Window));
    }
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

BOOL IsWindow(HWND hwnd)
{
    pthread_mutex_lock(&lock);
    BOOL found = findWindow(hwnd) != NULL;
    pthread_mutex_unlock(&lock);
    return found;
}

LRESULT DefWindowProc(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam) { return 0; }

/* Calls the window procedure on the calling thread, without holding the lock. */
static int callWindow(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam, LRESULT *result)
{
    pthread_mutex_lock(&lock);
    Window *w = findWindow(hwnd);
    WNDPROC proc = w ? w->proc : NULL;
    if (w) hwnd = w->hwnd;
    pthread_mutex_unlock(&lock);
    if (!proc) return 0;
    *result = proc(hwnd, msg, wParam, lParam);
    return 1;
}

LRESULT SendMessage(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam)
{
    LRESULT result = 0;
    callWindow(hwnd, msg, wParam, lParam, &result);
    return result;
}

/* result is a PDWORD_PTR: the C# side must pass an 8-byte out value (out IntPtr / out UIntPtr). */
LRESULT SendMessageTimeout(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam, UINT flags, UINT timeout,
                           uintptr_t *result)
{
    LRESULT r = 0;
    int ok = callWindow(hwnd, msg, wParam, lParam, &r);
    if (result) *result = (uintptr_t)r;
    return ok;
}

/* No message queue here: the message is delivered at once. */
BOOL PostMessage(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam)
{
    LRESULT result;
    return callWindow(hwnd, msg, wParam, lParam, &result);
}

/* parent NULL = top-level windows; NULL class or title = any; the walk starts after childAfter. */
HWND FindWindowEx(HWND parent, HWND childAfter, const char *className, const char *title)
{
    HWND found = 0;
    pthread_mutex_lock(&lock);
    int i = 0;
    if (childAfter) {
        Window *after = findWindow(childAfter);
        i = after ? (int)(after - windows) + 1 : nwindows;
    }
    Class *c = className ? findClass(className) : NULL;
    for (; i < nwindows && !found && (c || !className); i++) {
        Window *w = &windows[i];
        if (w->parent == H(parent)
            && (!c || w->atom == c->atom)
            && (!title || (w->title && !strcasecmp(w->title, title))))
            found = w->hwnd;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

HWND FindWindow(const char *className, const char *title) { return FindWindowEx(0, 0, className, title); }

UINT RegisterWindowMessage(const char *name)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < nmessages && strcasecmp(messages[i], name)) i++;
    if (i == nmessages) {
        messages = grow(messages, nmessages, sizeof(char *));
        messages[nmessages++] = strdup(name);
    }
    pthread_mutex_unlock(&lock);
    return 0xC000 + i;
}

/* Values kept per (hwnd, index), also for windows this table does not know. */
int32_t GetWindowLong(HWND hwnd, int index)
{
    int32_t value = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nlongs; i++)
        if (longs[i].hwnd == H(hwnd) && longs[i].index == index) value = longs[i].value;
    pthread_mutex_unlock(&lock);
    return value;
}

int32_t SetWindowLong(HWND hwnd, int index, int32_t value)
{
    int32_t old = 0;
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < nlongs && !(longs[i].hwnd == H(hwnd) && longs[i].index == index)) i++;
    if (i == nlongs) {
        longs = grow(longs, nlongs++, sizeof(WindowLong));
        longs[i] = (WindowLong){ H(hwnd), index, 0 };
    }
    old = longs[i].value;
    longs[i].value = value;
    pthread_mutex_unlock(&lock);
    return old;
}

/* Returns whether the window was visible before (SW_HIDE = 0 hides, any other command shows). */
BOOL ShowWindow(HWND hwnd, int cmdShow)
{
    pthread_mutex_lock(&lock);
    Window *w = findWindow(hwnd);
    BOOL was = w ? w->visible : 0;
    if (w) w->visible = cmdShow != 0;
    pthread_mutex_unlock(&lock);
    return was;
}

BOOL SetForegroundWindow(HWND hwnd)
{
    pthread_mutex_lock(&lock);
    if (H(hwnd)) foreground = H(hwnd);
    pthread_mutex_unlock(&lock);
    return H(hwnd) != 0;
}

HWND GetForegroundWindow(void)
{
    pthread_mutex_lock(&lock);
    HWND hwnd = foreground;
    pthread_mutex_unlock(&lock);
    return hwnd;
}

/* Known windows: this process and the creating thread; unknown ones: 0. */
DWORD GetWindowThreadProcessId(HWND hwnd, DWORD *pid)
{
    pthread_mutex_lock(&lock);
    Window *w = findWindow(hwnd);
    DWORD tid = w ? (DWORD)w->tid : 0;
    pthread_mutex_unlock(&lock);
    if (w && pid) *pid = (DWORD)getpid();
    return tid;
}

/* ---- user32: hooks, raw input, keyboard (nothing is ever delivered) ---- */

HANDLE SetWindowsHookEx(int idHook, void *proc, HANDLE module, DWORD threadId)
{
    pthread_mutex_lock(&lock);
    HANDLE hook = nextHook += 4;
    pthread_mutex_unlock(&lock);
    return hook;
}

BOOL UnhookWindowsHookEx(HANDLE hook) { return 1; }
LRESULT CallNextHookEx(HANDLE hook, int code, WPARAM wParam, LPARAM lParam) { return 0; }
BOOL RegisterRawInputDevices(const void *devices, UINT count, UINT size) { return 1; }

/* No input exists: the size query reports 0 bytes; a read fails with (UINT)-1 as for an invalid handle. */
UINT GetRawInputData(HANDLE rawInput, UINT command, void *data, UINT *size, UINT headerSize)
{
    *size = 0;
    return data ? (UINT)-1 : 0;
}

UINT GetRawInputDeviceList(void *list, UINT *count, UINT size) { *count = 0; return 0; }

void keybd_event(uint8_t vk, uint8_t scan, DWORD flags, uintptr_t extra) { }

/* ---- user32: display (layouts as DisplaySettings.cs marshals them, Ansi) ---- */

typedef struct {
    int32_t cb; char DeviceName[32]; char DeviceString[128]; int32_t StateFlags; char DeviceID[128]; char DeviceKey[128];
} DISPLAY_DEVICE;

typedef struct {
    char dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields;
    int16_t dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth, dmScale, dmCopies, dmDefaultSource,
            dmPrintQuality, dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels, dmBitsPerPel;
    int32_t dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
} DEVMODE;

static const char adapterName[] = "\\\\.\\DISPLAY1";
static const int modes[][4] = { { 1920, 1080, 32, 60 }, { 1920, 1080, 32, 50 }, { 1280, 720, 32, 60 }, { 1280, 720, 32, 50 },
                                { 1920, 1080, 32, 24 } };
#define NMODES ((int)(sizeof(modes) / sizeof(modes[0])))
static int currentMode;

/* One adapter, attached to the desktop (1) and primary (4). */
BOOL EnumDisplayDevices(const char *device, DWORD devNum, DISPLAY_DEVICE *dd, DWORD flags)
{
    if (device || devNum != 0) return 0;
    memset((char *)dd + sizeof(dd->cb), 0, sizeof(DISPLAY_DEVICE) - sizeof(dd->cb));
    strcpy(dd->DeviceName, adapterName);
    strcpy(dd->DeviceString, "Stand-in Display Adapter");
    strcpy(dd->DeviceID, "PCI\\VEN_0000&DEV_0000");
    strcpy(dd->DeviceKey, "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video\\0000");
    dd->StateFlags = 1 | 4;
    return 1;
}

/* modeNum -1 (ENUM_CURRENT_SETTINGS) gives the current mode; NULL device = the adapter. */
BOOL EnumDisplaySettings(const char *device, DWORD modeNum, DEVMODE *dm)
{
    if (device && strcasecmp(device, adapterName)) return 0;
    pthread_mutex_lock(&lock);
    int m = modeNum == (DWORD)-1 ? currentMode : (int)modeNum;
    pthread_mutex_unlock(&lock);
    if (m < 0 || m >= NMODES) return 0;
    memset(dm, 0, sizeof(DEVMODE));
    strcpy(dm->dmDeviceName, "Stand-in Display Adapter");
    dm->dmSize = sizeof(DEVMODE);
    dm->dmFields = 0x40000 | 0x80000 | 0x100000 | 0x400000;   /* BITSPERPEL, PELSWIDTH, PELSHEIGHT, DISPLAYFREQUENCY */
    dm->dmPelsWidth = modes[m][0];
    dm->dmPelsHeight = modes[m][1];
    dm->dmBitsPerPel = modes[m][2];
    dm->dmDisplayFrequency = modes[m][3];
    return 1;
}

/* Makes the listed mode with the same width, height, depth and frequency current: 0, or -2 (BADMODE);
   the 24 Hz mode needs a restart first: 1 (RESTART), the mode stays. */
int32_t ChangeDisplaySettings(const DEVMODE *dm, DWORD flags)
{
    for (int m = 0; m < NMODES; m++)
        if (dm->dmPelsWidth == modes[m][0] && dm->dmPelsHeight == modes[m][1]
            && dm->dmBitsPerPel == modes[m][2] && dm->dmDisplayFrequency == modes[m][3]) {
            if (modes[m][3] == 24) return 1;
            pthread_mutex_lock(&lock);
            currentMode = m;
            pthread_mutex_unlock(&lock);
            return 0;
        }
    return -2;
}

/* ---- COM, accessibility, messenger service, kernel32: not available here ---- */

HRESULT GetRunningObjectTable(DWORD reserved, void **rot) { *rot = NULL; return E_FAIL; }
HRESULT CreateBindCtx(DWORD reserved, void **ctx) { *ctx = NULL; return E_FAIL; }
HRESULT CoCreateInstance(const void *clsid, void *outer, DWORD context, const void *iid, void **object)
{ *object = NULL; return REGDB_E_CLASSNOTREG; }
HRESULT OleCreatePropertyFrame(HWND owner, int x, int y, const uint16_t *caption, int objects, void **unknowns,
                               int pages, void *pageClsIds, int lcid, int reserved, void *reserved2) { return E_FAIL; }
HRESULT AccessibleObjectFromWindow(HWND hwnd, DWORD objectId, const void *iid, void **object) { *object = NULL; return E_FAIL; }
HRESULT AccessibleChildren(void *container, int32_t start, int32_t count, void *children, int32_t *obtained)
{ *obtained = 0; return E_FAIL; }
/* UTF-16 strings; ERROR_NOT_SUPPORTED (50). */
DWORD NetMessageBufferSend(const uint16_t *server, const uint16_t *to, const uint16_t *from, const void *buf, DWORD len) { return 50; }
HANDLE GetModuleHandle(const char *name) { return 0x400000; }
/* UTF-16 buffer; 0 = no locale data. */
int GetLocaleInfo(DWORD lcid, DWORD type, uint16_t *data, int cch) { return 0; }

/* ---- MMShellHook ---- */

typedef struct { HWND hwnd; int32_t msg; WPARAM wParam; LPARAM lParam; LRESULT result; } MESSAGE; /* WinForms Message */

BOOL SetMMShellHook(HWND hookWindow, HWND hookedWindow) { return 1; }
BOOL UnSetMMShellHook(HWND hookWindow) { return 1; }
BOOL ProcessInputCommand2(MESSAGE message, int64_t *result) { *result = 0; return 0; }
void *CreateFFDShowDecoder(void *graph) { return NULL; }
