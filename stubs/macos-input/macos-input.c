/*
 * Stand-in for macOS's CoreFoundation, IOKit (HID manager, device, element, value and queue,
 * registry, power assertions), ForceFeedback and OSServices, as far as the macOS joystick layer
 * reaches them: a small CF object runtime and an HID gamepad (X, Y, Z, Rz, a hat and 12
 * buttons) behind the 360-controller driver class, so that its rumble commands are reached.
 *
 * Its state and events come from $JOYSTICK_STUB_FILE, in the Linux stand-in's line format
 * (../linux-input/stub-file.h): axis 0..3 are X, Y, Z, Rz; the hat's x/y give the 8 HID hat
 * positions. Two more pads, unplugged at first, come and go with "plug <n>" and "unplug <n>": 1 of
 * the same model (its sticks stay centred) and 2 a button box without sticks, which takes the
 * button lines too. What the layer sends is appended to the same file:
 *   ff <command> <in-buffer bytes...>    an FFDeviceEscape (0 initialize, 1 set motors, 3 shutdown)
 *   assertion create <id> / assertion release <id>    IOPMAssertionCreateWithDescription/Release
 *   activity                             UpdateSystemActivity
 * Nothing else runs the run loop, so the host calls CFRunLoopRunInMode once a frame, as the
 * engine's player loop does on a Mac: it reads the new lines, then delivers the manager's
 * matching/removal callbacks and the queues' value callbacks.
 */
#include <pthread.h>
#include <stdarg.h>
#include "../linux-input/stub-file.h"

typedef long CFIndex;
typedef struct { CFIndex location, length; } CFRange;
typedef void (*HidCallback)(void *context, int result, void *sender, void *device);
typedef void (*QueueCallback)(void *context, int result, void *sender);

enum { T_STRING = 7, T_DICT = 18, T_ARRAY = 19, T_BOOLEAN = 21, T_NUMBER = 22, T_RUNLOOP = 43,
       T_DEVICE = 100, T_ELEMENT, T_QUEUE, T_VALUE, T_MANAGER };

typedef struct { int type; } object;
typedef struct { object o; char *chars; CFIndex length; } string;
typedef struct { object o; long long value; int size; } number;
typedef struct { object o; void **items; CFIndex count; } array;
typedef struct { object o; void **keys, **values; CFIndex count; } dict;
typedef struct element { object o; unsigned cookie, page, usage, kind, size; long min, max; int null_state, index; struct pad *pad; struct element *parent; array *children; } element;
typedef struct { object o; element *element; CFIndex value; } value;
typedef struct { object o; struct pad *pad; int depth, head, count, started; unsigned char watched[32]; value *values[32]; QueueCallback callback; void *context; } queue;
typedef struct { object o; HidCallback matched, removed; void *matched_context, *removed_context; int open, announced; } manager;

/* ---- CoreFoundation ---- */

static string default_mode = { { T_STRING }, "kCFRunLoopDefaultMode", 21 };
static object run_loop = { T_RUNLOOP };
const void *kCFAllocatorDefault = NULL;
const void *kCFRunLoopDefaultMode = &default_mode;
const char kCFTypeArrayCallBacks[40], kCFTypeDictionaryKeyCallBacks[48], kCFTypeDictionaryValueCallBacks[40];

static void *make(int type, size_t size) { object *o = calloc(1, size); o->type = type; return o; }

/* Objects are never freed: the stand-in lives for one short run. */
void CFRelease(const void *cf) { }
const void *CFRetain(const void *cf) { return cf; }
CFIndex CFGetTypeID(const void *cf) { return cf ? ((const object *)cf)->type : 0; }
CFIndex CFStringGetTypeID(void) { return T_STRING; }
CFIndex CFNumberGetTypeID(void) { return T_NUMBER; }
CFIndex CFArrayGetTypeID(void) { return T_ARRAY; }
CFIndex CFBooleanGetTypeID(void) { return T_BOOLEAN; }
void *CFRunLoopGetCurrent(void) { return &run_loop; }

static string *cfstr(const char *text)
{
    string *s = make(T_STRING, sizeof *s);
    s->chars = strdup(text);
    s->length = (CFIndex)strlen(text);
    return s;
}

void *CFStringCreateWithCharacters(const void *alloc, const unsigned short *chars, CFIndex length)
{
    string *s = make(T_STRING, sizeof *s);
    s->chars = calloc(length + 1, 1);
    for (CFIndex i = 0; i < length; i++)
        s->chars[i] = (char)chars[i];
    s->length = length;
    return s;
}

CFIndex CFStringGetLength(const string *s) { return s->length; }

void CFStringGetCharacters(const string *s, CFRange range, unsigned short *buffer)
{
    for (CFIndex i = 0; i < range.length; i++)
        buffer[i] = (unsigned char)s->chars[range.location + i];
}

/* Number types: 3 SInt32, 9 int (4 bytes), 4 SInt64 (8 bytes). */
void *CFNumberCreate(const void *alloc, int type, const void *ptr)
{
    number *n = make(T_NUMBER, sizeof *n);
    n->size = type == 4 ? 8 : 4;
    n->value = n->size == 8 ? *(const long long *)ptr : *(const int *)ptr;
    return n;
}

static number *cfnum(long long v) { return CFNumberCreate(NULL, 4, &v); }

CFIndex CFNumberGetByteSize(const number *n) { return n->size; }

int CFNumberGetValue(const number *n, int type, void *ptr)
{
    if (type == 4)
        *(long long *)ptr = n->value;
    else
        *(int *)ptr = (int)n->value;
    return 1;
}

void *CFArrayCreateMutable(const void *alloc, CFIndex capacity, const void *callbacks) { return make(T_ARRAY, sizeof(array)); }

void CFArrayAppendValue(array *a, const void *v)
{
    a->items = realloc(a->items, (a->count + 1) * sizeof(void *));
    a->items[a->count++] = (void *)v;
}

CFIndex CFArrayGetCount(const array *a) { return a->count; }
const void *CFArrayGetValueAtIndex(const array *a, CFIndex i) { return a->items[i]; }

void *CFDictionaryCreateMutable(const void *alloc, CFIndex capacity, const void *keys, const void *values) { return make(T_DICT, sizeof(dict)); }

static int same_key(const void *a, const void *b)
{
    if (a == b)
        return 1;
    return CFGetTypeID(a) == T_STRING && CFGetTypeID(b) == T_STRING && strcmp(((const string *)a)->chars, ((const string *)b)->chars) == 0;
}

static CFIndex find_key(const dict *d, const void *key)
{
    for (CFIndex i = 0; i < d->count; i++)
        if (same_key(d->keys[i], key))
            return i;
    return -1;
}

const void *CFDictionaryGetValue(const dict *d, const void *key) { CFIndex i = find_key(d, key); return i < 0 ? NULL : d->values[i]; }
int CFDictionaryContainsKey(const dict *d, const void *key) { return find_key(d, key) >= 0; }

void CFDictionarySetValue(dict *d, const void *key, const void *v)
{
    CFIndex i = find_key(d, key);
    if (i < 0) {
        d->keys = realloc(d->keys, (d->count + 1) * sizeof(void *));
        d->values = realloc(d->values, (d->count + 1) * sizeof(void *));
        i = d->count++;
    }
    d->keys[i] = (void *)key;
    d->values[i] = (void *)v;
}

/* ---- the gamepads ---- */

#define SERVICE 0x1001u
#define ITERATOR 0x2001u
#define PADS 3
#define ELEMENTS 19
enum { K_BUTTON = 2, K_AXIS = 3, K_MISC = 1, K_COLLECTION = 513 };

/* The pad is the IOHIDDevice; its service is SERVICE + its index. */
typedef struct pad { object o; int plugged; element elements[ELEMENTS]; int state[ELEMENTS]; dict *properties; } pad;

static pad pads[PADS];
static int iterator_next = PADS;
static queue *queues[64];
static int queue_count;
static manager *managers[64];
static int manager_count;
static pthread_mutex_t record_lock = PTHREAD_MUTEX_INITIALIZER;

static void set_element(pad *p, int i, unsigned page, unsigned usage, unsigned kind, unsigned size, long min, long max)
{
    element *e = &p->elements[i];
    e->o.type = T_ELEMENT;
    e->cookie = (unsigned)i + 1;
    e->index = i, e->pad = p;
    e->page = page, e->usage = usage, e->kind = kind, e->size = size, e->min = min, e->max = max;
    if (i > 1) {
        e->parent = &p->elements[1];
        CFArrayAppendValue(p->elements[1].children, e);
    }
}

static void set_property(pad *p, const char *key, void *v) { CFDictionarySetValue(p->properties, cfstr(key), v); }

/* Plugged in and centred: pad 0 only. */
static void reset(void)
{
    for (int k = 0; k < PADS; k++) {
        memset(pads[k].state, 0, sizeof pads[k].state);
        pads[k].state[6] = 8;
        pads[k].plugged = k == 0;
    }
}

/*
 * Element 0 is a vendor-defined collection that comes first, as on many pads; 1 is the Game Pad
 * collection holding 2..5 X, Y, Z, Rz, 6 the hat (0..7, 8 = centred) and 7..18 buttons 1..12.
 * Pad 1 is the same model with another serial number, on a port that sorts before pad 0's.
 * Pad 2 is a button box: a Joystick collection with the 12 buttons and no sticks or hat.
 */
static void init(void)
{
    static const unsigned axes[] = { 0x30, 0x31, 0x32, 0x35 };
    if (pads[0].o.type)
        return;
    for (int k = 0; k < PADS; k++) {
        pad *p = &pads[k];
        int box = k == 2;
        p->o.type = T_DEVICE;
        p->elements[0].children = CFArrayCreateMutable(NULL, 0, NULL);
        p->elements[1].children = CFArrayCreateMutable(NULL, 0, NULL);
        set_element(p, 0, 0xff00, 1, K_COLLECTION, 0, 0, 0);
        set_element(p, 1, 1, box ? 4 : 5, K_COLLECTION, 0, 0, 0);
        for (int i = 0; i < 4 && !box; i++)
            set_element(p, 2 + i, 1, axes[i], K_MISC, 16, -32767, 32767);
        if (!box)
            set_element(p, 6, 1, 0x39, K_MISC, 4, 0, 7);
        p->elements[6].null_state = 1;
        for (int i = 0; i < 12; i++)
            set_element(p, 7 + i, 9, (unsigned)i + 1, K_BUTTON, 1, 0, 1);
        p->properties = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
        set_property(p, "Product", cfstr(box ? "Stand-in Button Box" : "Stand-in Gamepad"));
        set_property(p, "Manufacturer", cfstr("Stand-in"));
        set_property(p, "SerialNumber", cfstr(k == 0 ? "0001" : k == 1 ? "0002" : "0003"));
        set_property(p, "Transport", cfstr("USB"));
        set_property(p, "VendorID", cfnum(0x045e));
        set_property(p, "ProductID", cfnum(0x028e));
        set_property(p, "VersionNumber", cfnum(0x0114));
        set_property(p, "LocationID", cfnum(k == 0 ? 0x14100000 : k == 1 ? 0x14000000 : 0x14200000));
        set_property(p, "PrimaryUsagePage", cfnum(1));
        set_property(p, "PrimaryUsage", cfnum(box ? 4 : 5));
        set_property(p, "MaxInputReportSize", cfnum(20));
        set_property(p, "MaxOutputReportSize", cfnum(8));
    }
    reset();
}

static pad *service_pad(unsigned service) { return service >= SERVICE && service < SERVICE + PADS ? &pads[service - SERVICE] : NULL; }

static void record(const char *format, ...)
{
    const char *path = getenv("JOYSTICK_STUB_FILE");
    va_list args;
    FILE *f;
    pthread_mutex_lock(&record_lock);
    if (path && (f = fopen(path, "a"))) {
        va_start(args, format);
        vfprintf(f, format, args);
        va_end(args);
        fclose(f);
    }
    pthread_mutex_unlock(&record_lock);
}

static value *make_value(element *e, int v)
{
    value *val = make(T_VALUE, sizeof *val);
    val->element = e;
    val->value = v;
    return val;
}

/* Sets an element and queues the value on every started queue watching it (a full queue drops it). */
static void change(pad *p, int i, int v)
{
    if (!p->elements[i].o.type)
        return;
    p->state[i] = v;
    for (int q = 0; q < queue_count; q++) {
        queue *qu = queues[q];
        if (qu->pad != p || !qu->started || !qu->watched[i] || qu->count >= qu->depth)
            continue;
        qu->values[(qu->head + qu->count++) % 32] = make_value(&p->elements[i], v);
    }
}

static void on_line(const char *word, int a, int b)
{
    static const int hat[3][3] = { { 7, 0, 1 }, { 6, 8, 2 }, { 5, 4, 3 } }; /* [y + 1][x + 1] */
    pad *p = &pads[0];
    if ((strcmp(word, "unplug") == 0 || strcmp(word, "plug") == 0) && a >= 0 && a < PADS) {
        p = &pads[a];
        p->plugged = word[0] == 'p';
        for (int m = 0; m < manager_count; m++) {
            if (!p->plugged && managers[m]->announced & 1 << a && managers[m]->removed)
                managers[m]->removed(managers[m]->removed_context, 0, managers[m], p);
            managers[m]->announced &= ~(!p->plugged << a);
        }
        return;
    }
    for (int k = 0; k < PADS; k += 2) { /* pad 1's sticks stay centred */
        p = &pads[k];
        if (!p->plugged)
            continue;
        if (strcmp(word, "axis") == 0 && a >= 0 && a < 4)
            change(p, 2 + a, b);
        else if (strcmp(word, "button") == 0 && a >= 0 && a < 12)
            change(p, 7 + a, b != 0);
        else if (strcmp(word, "hat") == 0 && a >= -1 && a <= 1 && b >= -1 && b <= 1)
            change(p, 6, hat[b + 1][a + 1]);
    }
}

/* One pass of the run loop: new lines of the stub file, then the callbacks they caused. */
int CFRunLoopRunInMode(const void *mode, double seconds, int return_after_source)
{
    init();
    stub_file_poll(on_line);
    for (int m = 0; m < manager_count; m++) {
        manager *mg = managers[m];
        for (int k = 0; k < PADS; k++) {
            if (mg->open && pads[k].plugged && !(mg->announced & 1 << k) && mg->matched) {
                mg->announced |= 1 << k;
                mg->matched(mg->matched_context, 0, mg, &pads[k]);
            }
        }
    }
    for (int q = 0; q < queue_count; q++)
        if (queues[q]->started && queues[q]->count > 0 && queues[q]->callback)
            queues[q]->callback(queues[q]->context, 0, queues[q]);
    return 3; /* kCFRunLoopRunTimedOut */
}

/* ---- IOKit registry ---- */

void *IOServiceMatching(const char *name) { init(); return CFDictionaryCreateMutable(NULL, 0, NULL, NULL); }

int IOServiceGetMatchingServices(unsigned port, const void *matching, unsigned *iterator)
{
    *iterator = ITERATOR;
    iterator_next = 0;
    return 0;
}

unsigned IOIteratorNext(unsigned iterator)
{
    while (iterator == ITERATOR && iterator_next < PADS)
        if (pads[iterator_next++].plugged)
            return SERVICE + (unsigned)iterator_next - 1;
    return 0;
}

int IOObjectRetain(unsigned o) { return 0; }
int IOObjectRelease(unsigned o) { return 0; }
int IOObjectConformsTo(unsigned o, const char *class_name) { return service_pad(o) && strcmp(class_name, "Xbox360ControllerClass") == 0; }

/* ---- IOKit HID: device, element, value ---- */

CFIndex IOHIDDeviceGetTypeID(void) { return T_DEVICE; }
void *IOHIDDeviceCreate(const void *alloc, unsigned service) { pad *p; init(); p = service_pad(service); return p && p->plugged ? p : NULL; }
int IOHIDDeviceOpen(pad *p, unsigned options) { return p->plugged ? 0 : (int)0xe00002c0; }
int IOHIDDeviceClose(pad *p, unsigned options) { return 0; }
const void *IOHIDDeviceGetProperty(pad *p, const void *key) { return CFDictionaryGetValue(p->properties, key); }
int IOHIDDeviceSetProperty(pad *p, const void *key, const void *v) { CFDictionarySetValue(p->properties, key, v); return 1; }

void *IOHIDDeviceCopyMatchingElements(pad *p, const void *matching, unsigned options)
{
    array *a = CFArrayCreateMutable(NULL, 0, NULL);
    for (int i = 0; i < ELEMENTS; i++)
        if (p->elements[i].o.type)
            CFArrayAppendValue(a, &p->elements[i]);
    return a;
}

int IOHIDDeviceGetValue(pad *p, element *e, value **v)
{
    *v = make_value(e, e->pad->state[e->index]);
    return 0;
}

CFIndex IOHIDElementGetTypeID(void) { return T_ELEMENT; }
void *IOHIDElementGetParent(element *e) { return e->parent; }
void *IOHIDElementGetChildren(element *e) { return e->children; }
unsigned IOHIDElementGetCookie(element *e) { return e->cookie; }
int IOHIDElementGetType(element *e) { return (int)e->kind; }
int IOHIDElementGetCollectionType(element *e) { return 1; }
unsigned IOHIDElementGetUsagePage(element *e) { return e->page; }
unsigned IOHIDElementGetUsage(element *e) { return e->usage; }
int IOHIDElementIsRelative(element *e) { return 0; }
int IOHIDElementIsWrapping(element *e) { return 0; }
int IOHIDElementIsArray(element *e) { return 0; }
int IOHIDElementHasNullState(element *e) { return e->null_state; }
int IOHIDElementHasPreferredState(element *e) { return 1; }
void *IOHIDElementGetName(element *e) { return NULL; }
unsigned IOHIDElementGetReportSize(element *e) { return e->size; }
CFIndex IOHIDElementGetLogicalMin(element *e) { return e->min; }
CFIndex IOHIDElementGetLogicalMax(element *e) { return e->max; }

CFIndex IOHIDValueGetIntegerValue(value *v) { return v->value; }
void *IOHIDValueGetElement(value *v) { return v->element; }

/* ---- IOKit HID: queue ---- */

void *IOHIDQueueCreate(const void *alloc, pad *p, CFIndex depth, unsigned options)
{
    queue *q;
    if (queue_count == 64)
        return NULL;
    q = make(T_QUEUE, sizeof *q);
    q->pad = p;
    q->depth = depth < 32 ? (int)depth : 32;
    return queues[queue_count++] = q;
}

void IOHIDQueueAddElement(queue *q, element *e) { q->watched[e->index] = 1; }
void IOHIDQueueRegisterValueAvailableCallback(queue *q, QueueCallback callback, void *context) { q->callback = callback; q->context = context; }
void IOHIDQueueScheduleWithRunLoop(queue *q, void *run_loop, const void *mode) { }
void IOHIDQueueUnscheduleFromRunLoop(queue *q, void *run_loop, const void *mode) { }
/* The first input report after opening carries every element that is off its zero value. */
void IOHIDQueueStart(queue *q)
{
    q->started = 1;
    for (int i = 0; i < ELEMENTS; i++)
        if (q->pad->state[i] != 0 && q->pad->plugged)
            change(q->pad, i, q->pad->state[i]);
}
void IOHIDQueueStop(queue *q) { q->started = 0; q->count = 0; }

void *IOHIDQueueCopyNextValueWithTimeout(queue *q, double timeout)
{
    value *v;
    if (q->count == 0)
        return NULL;
    v = q->values[q->head];
    q->head = (q->head + 1) % 32;
    q->count--;
    return v;
}

/* ---- IOKit HID: manager ---- */

/*
 * A new manager starts a new session: pad 0 is plugged in and centred, and only lines written from
 * now on count (the file may hold an earlier session's lines).
 */
void *IOHIDManagerCreate(const void *alloc, unsigned options)
{
    const char *path = getenv("JOYSTICK_STUB_FILE");
    FILE *f;
    manager *m;
    init();
    if (manager_count == 64)
        return NULL;
    reset();
    stub_file_offset = 0;
    if (path && (f = fopen(path, "r"))) {
        if (fseek(f, 0, SEEK_END) == 0)
            stub_file_offset = ftell(f);
        fclose(f);
    }
    m = make(T_MANAGER, sizeof *m);
    return managers[manager_count++] = m;
}

void IOHIDManagerSetDeviceMatchingMultiple(manager *m, const void *multiple) { }
void IOHIDManagerRegisterDeviceMatchingCallback(manager *m, HidCallback callback, void *context) { m->matched = callback; m->matched_context = context; }
void IOHIDManagerRegisterDeviceRemovalCallback(manager *m, HidCallback callback, void *context) { m->removed = callback; m->removed_context = context; }
void IOHIDManagerScheduleWithRunLoop(manager *m, void *run_loop, const void *mode) { }
void IOHIDManagerUnscheduleFromRunLoop(manager *m, void *run_loop, const void *mode) { }
int IOHIDManagerOpen(manager *m, unsigned options) { m->open = 1; return 0; }
int IOHIDManagerClose(manager *m, unsigned options) { m->open = 0; return 0; }

/* ---- ForceFeedback: the 360-controller driver's two motors ---- */

typedef struct { unsigned size, command; unsigned char *in; unsigned in_size; void *out; unsigned out_size; } FFEFFESCAPE;
static object ff_device = { T_DEVICE };

int FFIsForceFeedback(unsigned service) { return service_pad(service) ? 0 : (int)0x80040200; }
int FFCreateDevice(unsigned service, void **device) { *device = &ff_device; return 0; }
int FFReleaseDevice(void *device) { return 0; }

int FFDeviceGetForceFeedbackCapabilities(void *device, unsigned char *capabilities)
{
    memset(capabilities, 0, 72);
    *(unsigned *)(capabilities + 16) = 2; /* numFfAxes */
    return 0;
}

int FFDeviceEscape(void *device, const FFEFFESCAPE *escape)
{
    char line[64];
    int n = snprintf(line, sizeof line, "ff %u", escape->command);
    for (unsigned i = 0; i < escape->in_size && i < 8; i++)
        n += snprintf(line + n, sizeof line - n, " %u", escape->in[i]);
    record("%s\n", line);
    return 0;
}

/* ---- power assertions and the pre-10.7 activity ping ---- */

long IOPMAssertionCreateWithDescription(const void *type, const void *name, const void *details, const void *reason,
                                        const void *bundle, double timeout, const void *action, unsigned *id)
{
    static unsigned next_id;
    *id = ++next_id;
    record("assertion create %u %s\n", *id, type ? ((const string *)type)->chars : "");
    return 0;
}

long IOPMAssertionRelease(unsigned id)
{
    record("assertion release %u\n", id);
    return 0;
}

short UpdateSystemActivity(unsigned char activity)
{
    record("activity\n");
    return 0;
}
