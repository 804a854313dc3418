/*
 * Stand-in for the C library (libc.so) as the Linux joystick layer reaches it: open, read,
 * write, ioctl and close on /dev/input/event0 answer as an evdev joystick with 4 axes
 * (ABS_X, ABS_Y, ABS_Z, ABS_RX, -32767..32767), 12 buttons (BTN_TRIGGER..BTN_BASE6), one hat
 * (ABS_HAT0X/Y, -1..1) and FF_RUMBLE. Its state and events come from $JOYSTICK_STUB_FILE and
 * the effects it is sent are appended there (see stub-file.h). Every other call, and every
 * other fd, goes to the real C library (libc.so.6); the node's fds are real /dev/null fds,
 * so fcntl and select need no stand-in.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <linux/input.h>
#include <pthread.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>
#include "stub-file.h"

#define DEVNODE "/dev/input/event0"
#define AXES 4
#define BUTTONS 12
#define MAX_FDS 64
#define QUEUE 256

static const int axis_codes[AXES] = { ABS_X, ABS_Y, ABS_Z, ABS_RX };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int abs_values[ABS_CNT];
static unsigned char key_state[KEY_CNT / 8];
static int fds[MAX_FDS];
static int fd_count;
static struct input_event queue[QUEUE];
static int queue_length;
static int effect_count;

static void *real(const char *name)
{
    static void *libc;
    if (!libc)
        libc = dlopen("libc.so.6", RTLD_LAZY | RTLD_NOLOAD);
    return dlsym(libc, name);
}

static int is_stub_fd(int fd)
{
    for (int i = 0; i < fd_count; i++)
        if (fds[i] == fd)
            return 1;
    return 0;
}

static void push(int type, int code, int value)
{
    if (queue_length < QUEUE) {
        queue[queue_length].type = type;
        queue[queue_length].code = code;
        queue[queue_length++].value = value;
    }
}

static void on_line(const char *word, int a, int b)
{
    if (strcmp(word, "axis") == 0 && a >= 0 && a < AXES) {
        abs_values[axis_codes[a]] = b;
        push(EV_ABS, axis_codes[a], b);
    } else if (strcmp(word, "button") == 0 && a >= 0 && a < BUTTONS) {
        int code = BTN_TRIGGER + a;
        key_state[code / 8] = b ? key_state[code / 8] | 1 << code % 8 : key_state[code / 8] & ~(1 << code % 8);
        push(EV_KEY, code, b != 0);
    } else if (strcmp(word, "hat") == 0) {
        abs_values[ABS_HAT0X] = a;
        abs_values[ABS_HAT0Y] = b;
        push(EV_ABS, ABS_HAT0X, a);
        push(EV_ABS, ABS_HAT0Y, b);
    } else {
        return;
    }
    push(EV_SYN, SYN_REPORT, 0);
}

/* Appends a record of what the program wrote to the device. */
static void stub_file_record(const char *format, ...)
{
    const char *path = getenv("JOYSTICK_STUB_FILE");
    va_list args;
    FILE *f;
    if (!path || !(f = fopen(path, "a")))
        return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fclose(f);
}

static void set_bit(unsigned char *bits, int bit) { bits[bit / 8] |= 1 << bit % 8; }

/* Copies a capability or state bitmap of `size` bytes, as much as the caller's length allows. */
static int copy_bits(void *arg, unsigned int length, const unsigned char *bits, unsigned int size)
{
    if (length > size)
        length = size;
    memcpy(arg, bits, length);
    return (int)length;
}

static int device_ioctl(unsigned long request, void *arg)
{
    unsigned int nr = _IOC_NR(request), length = _IOC_SIZE(request);
    unsigned char bits[KEY_CNT / 8] = { 0 };
    if (_IOC_TYPE(request) != 'E')
        return errno = ENOTTY, -1;
    if (request == EVIOCGEFFECTS) {
        *(int *)arg = 16;
        return 0;
    }
    if (request == EVIOCSFF) {
        struct ff_effect *effect = arg;
        if (effect->type != FF_RUMBLE)
            return errno = EINVAL, -1;
        if (effect->id < 0)
            effect->id = effect_count++;
        stub_file_record("rumble %d %u %u\n", effect->id, effect->u.rumble.strong_magnitude, effect->u.rumble.weak_magnitude);
        return 0;
    }
    if (nr == _IOC_NR(EVIOCGKEY(0)))
        return copy_bits(arg, length, key_state, sizeof key_state);
    if (nr >= _IOC_NR(EVIOCGABS(0)) && nr < _IOC_NR(EVIOCGABS(0)) + ABS_CNT) {
        int code = nr - _IOC_NR(EVIOCGABS(0)), hat = code == ABS_HAT0X || code == ABS_HAT0Y;
        struct input_absinfo info = { abs_values[code], hat ? -1 : -32767, hat ? 1 : 32767, 0, 0, 0 };
        if (!hat && (code >= AXES || axis_codes[code] != code))
            return errno = EINVAL, -1;
        memcpy(arg, &info, sizeof info);
        return 0;
    }
    switch (nr - _IOC_NR(EVIOCGBIT(0, 0))) {
    case EV_KEY:
        for (int i = 0; i < BUTTONS; i++)
            set_bit(bits, BTN_TRIGGER + i);
        return copy_bits(arg, length, bits, KEY_CNT / 8);
    case EV_ABS:
        for (int i = 0; i < AXES; i++)
            set_bit(bits, axis_codes[i]);
        set_bit(bits, ABS_HAT0X);
        set_bit(bits, ABS_HAT0Y);
        return copy_bits(arg, length, bits, ABS_CNT / 8);
    case EV_REL:
        return copy_bits(arg, length, bits, REL_CNT / 8);
    case EV_FF:
        set_bit(bits, FF_RUMBLE);
        return copy_bits(arg, length, bits, FF_CNT / 8);
    }
    return errno = EINVAL, -1;
}

int open(const char *path, int flags, ...)
{
    va_list args;
    int mode, fd;
    va_start(args, flags);
    mode = va_arg(args, int);
    va_end(args);
    static int (*next)(const char *, int, ...);
    if (!next)
        next = real("open");
    if (strcmp(path, DEVNODE) != 0)
        return next(path, flags, mode);
    fd = next("/dev/null", O_RDWR);
    pthread_mutex_lock(&lock);
    stub_file_poll(on_line);
    queue_length = 0;
    if (fd >= 0 && fd_count < MAX_FDS)
        fds[fd_count++] = fd;
    pthread_mutex_unlock(&lock);
    return fd;
}

int close(int fd)
{
    static int (*next)(int);
    if (!next)
        next = real("close");
    pthread_mutex_lock(&lock);
    for (int i = 0; i < fd_count; i++)
        if (fds[i] == fd)
            fds[i] = fds[--fd_count];
    pthread_mutex_unlock(&lock);
    return next(fd);
}

ssize_t read(int fd, void *buffer, size_t count)
{
    static ssize_t (*next)(int, void *, size_t);
    int n;
    if (!next)
        next = real("read");
    if (!is_stub_fd(fd))
        return next(fd, buffer, count);
    pthread_mutex_lock(&lock);
    stub_file_poll(on_line);
    n = (int)(count / sizeof(struct input_event));
    if (n > queue_length)
        n = queue_length;
    memcpy(buffer, queue, n * sizeof(struct input_event));
    memmove(queue, queue + n, (queue_length - n) * sizeof(struct input_event));
    queue_length -= n;
    pthread_mutex_unlock(&lock);
    if (n == 0)
        return errno = EAGAIN, -1;
    return n * (ssize_t)sizeof(struct input_event);
}

ssize_t write(int fd, const void *buffer, size_t count)
{
    static ssize_t (*next)(int, const void *, size_t);
    const struct input_event *events = buffer;
    if (!next)
        next = real("write");
    if (!is_stub_fd(fd))
        return next(fd, buffer, count);
    for (size_t i = 0; i < count / sizeof(struct input_event); i++)
        if (events[i].type == EV_FF)
            stub_file_record("play %d %d\n", events[i].code, events[i].value);
    return (ssize_t)count;
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list args;
    void *arg;
    static int (*next)(int, unsigned long, ...);
    int result;
    if (!next)
        next = real("ioctl");
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!is_stub_fd(fd))
        return next(fd, request, arg);
    pthread_mutex_lock(&lock);
    stub_file_poll(on_line);
    result = device_ioctl(request, arg);
    pthread_mutex_unlock(&lock);
    return result;
}
