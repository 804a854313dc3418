/*
 * Stand-in for libudev (libudev.so.1): only the functions the Linux joystick layer calls.
 * It lists one joystick, /dev/input/event0 under input0, and reports hot-plug through its
 * monitor: the monitor fd is /dev/null, which is always readable, and
 * udev_monitor_receive_device returns a device with action "add"/"remove" for each
 * plug/unplug line of $JOYSTICK_STUB_FILE (see stub-file.h), NULL when there is none.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <unistd.h>
#include "stub-file.h"

#define SYSPATH "/sys/devices/virtual/input/input0/event0"
#define DEVNODE "/dev/input/event0"

struct udev { int unused; };
struct udev_monitor { int fd; };
struct udev_enumerate { int found; };
struct udev_list_entry { const char *name; };
struct udev_device {
    const char *syspath, *sysname, *devnode, *action;
    struct udev_device *parent;
    int allocated;
};

static struct udev_device parent_device = { "/sys/devices/virtual/input/input0", "input0", NULL, NULL, NULL, 0 };
static struct udev_device event_device = { SYSPATH, "event0", DEVNODE, NULL, &parent_device, 0 };
static struct udev_list_entry list_entry = { SYSPATH };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int plugged = 1;
static const char *actions[16];
static int action_count;

static void on_line(const char *word, int a, int b)
{
    int plug = strcmp(word, "plug") == 0;
    if ((plug || strcmp(word, "unplug") == 0) && plug != plugged) {
        plugged = plug;
        if (action_count < 16)
            actions[action_count++] = plug ? "add" : "remove";
    }
}

static int poll_plugged(void)
{
    pthread_mutex_lock(&lock);
    stub_file_poll(on_line);
    pthread_mutex_unlock(&lock);
    return plugged;
}

struct udev *udev_new(void) { return calloc(1, sizeof(struct udev)); }
struct udev *udev_unref(struct udev *udev) { free(udev); return NULL; }

struct udev_monitor *udev_monitor_new_from_netlink(struct udev *udev, const char *name)
{
    struct udev_monitor *monitor = calloc(1, sizeof *monitor);
    monitor->fd = open("/dev/null", O_RDONLY);
    return monitor;
}
struct udev_monitor *udev_monitor_unref(struct udev_monitor *monitor)
{
    if (monitor) {
        close(monitor->fd);
        free(monitor);
    }
    return NULL;
}
int udev_monitor_filter_add_match_subsystem_devtype(struct udev_monitor *m, const char *s, const char *t) { return 0; }
int udev_monitor_enable_receiving(struct udev_monitor *monitor) { return 0; }
int udev_monitor_get_fd(struct udev_monitor *monitor) { return monitor->fd; }

struct udev_device *udev_monitor_receive_device(struct udev_monitor *monitor)
{
    struct udev_device *device = NULL;
    pthread_mutex_lock(&lock);
    stub_file_poll(on_line);
    if (action_count > 0) {
        device = calloc(1, sizeof *device);
        *device = event_device;
        device->action = actions[0];
        device->allocated = 1;
        memmove(actions, actions + 1, --action_count * sizeof actions[0]);
    }
    pthread_mutex_unlock(&lock);
    return device;
}

struct udev_enumerate *udev_enumerate_new(struct udev *udev) { return calloc(1, sizeof(struct udev_enumerate)); }
int udev_enumerate_add_match_subsystem(struct udev_enumerate *e, const char *subsystem) { return 0; }
int udev_enumerate_add_match_sysname(struct udev_enumerate *e, const char *sysname) { return 0; }
int udev_enumerate_scan_devices(struct udev_enumerate *e) { e->found = poll_plugged(); return 0; }
struct udev_list_entry *udev_enumerate_get_list_entry(struct udev_enumerate *e) { return e->found ? &list_entry : NULL; }
struct udev_enumerate *udev_enumerate_unref(struct udev_enumerate *e) { free(e); return NULL; }
const char *udev_list_entry_get_name(struct udev_list_entry *entry) { return entry->name; }
struct udev_list_entry *udev_list_entry_get_next(struct udev_list_entry *entry) { return NULL; }

struct udev_device *udev_device_new_from_syspath(struct udev *udev, const char *syspath)
{
    return strcmp(syspath, SYSPATH) == 0 && poll_plugged() ? &event_device : NULL;
}
struct udev_device *udev_device_unref(struct udev_device *device)
{
    if (device && device->allocated)
        free(device);
    return NULL;
}
struct udev_device *udev_device_get_parent(struct udev_device *device) { return device->parent; }
const char *udev_device_get_syspath(struct udev_device *device) { return device->syspath; }
const char *udev_device_get_devpath(struct udev_device *device) { return device->syspath + 4; }
const char *udev_device_get_sysname(struct udev_device *device) { return device->sysname; }
const char *udev_device_get_devnode(struct udev_device *device) { return device->devnode; }
const char *udev_device_get_subsystem(struct udev_device *device) { return "input"; }
const char *udev_device_get_devtype(struct udev_device *device) { return NULL; }
const char *udev_device_get_action(struct udev_device *device) { return device->action; }
int udev_device_get_is_initialized(struct udev_device *device) { return 1; }

const char *udev_device_get_property_value(struct udev_device *device, const char *key)
{
    return device == &parent_device && strcmp(key, "ID_INPUT_JOYSTICK") == 0 ? "1" : NULL;
}

const char *udev_device_get_sysattr_value(struct udev_device *device, const char *name)
{
    static const char *attrs[][2] = {
        { "name", "Stand-in USB Joystick" }, { "id/vendor", "1234" }, { "id/product", "5678" },
        { "id/bustype", "0003" }, { "id/version", "0110" },
    };
    for (size_t i = 0; device == &parent_device && i < sizeof attrs / sizeof attrs[0]; i++)
        if (strcmp(name, attrs[i][0]) == 0)
            return attrs[i][1];
    return NULL;
}
