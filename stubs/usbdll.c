/*
 * Stand-in for the native USB driver usbdll.dll and the devices behind it, which cannot be had on
 * these machines. The build compiles it into libusbdll.so, which Mono loads for "usbdll.dll".
 *
 * The folder named by USBDLL_DEVICES holds one file per attached device: the file's name is the
 * device's handle, its first line the product id in hexadecimal, its second line the device's
 * reply to *IDN? (maker model firmware date serial). Once opened, a thread of the stand-in polls
 * that folder and reports the devices of the opened product id as their files appear and go.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_DEVICES 32
#define MAX_VALUES 16

typedef void (*state_changed_cb)(int handle, int state);

struct value
{
  char name[32];                    /* "" for a free entry */
  char text[128];
};

struct device
{
  int used;
  int handle;
  int seen;
  char idn[128];
  char replies[1024];               /* queued replies, each ending in \r\n */
  struct value values[MAX_VALUES];  /* set by "NAME value", read by "NAME?" */
};

struct key
{
  int handle;
  char text[64];                    /* "" for a free entry */
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t poller;
static volatile int running;
static char folder[4096];
static unsigned int product_id;
static state_changed_cb state_changed;
static struct device devices[MAX_DEVICES];
static struct key keys[MAX_DEVICES];

void newp_usb_uninit_system(void);

/* The attached device with this handle, or NULL. */
static struct device *find_device(int handle)
{
  for (int i = 0; i < MAX_DEVICES; i++)
    if (devices[i].used && devices[i].handle == handle)
      return &devices[i];
  return NULL;
}

/* The key entry of this handle, or with text given, the entry holding that text ("" finds a free one). */
static struct key *find_key(int handle, const char *text)
{
  for (int i = 0; i < MAX_DEVICES; i++)
    if (text ? strcmp(keys[i].text, text) == 0 : (keys[i].text[0] && keys[i].handle == handle))
      return &keys[i];
  return NULL;
}

/* The device's value of this name ("" finds a free one), or NULL. */
static struct value *find_value(struct device *d, const char *name)
{
  for (int i = 0; i < MAX_VALUES; i++)
    if (strcmp(d->values[i].name, name) == 0)
      return &d->values[i];
  return NULL;
}

/* 1 when the device file holds the opened product id and an identification, copied to idn. */
static int read_device_file(const char *name, char *idn, size_t size)
{
  char path[4400];
  unsigned int id;
  int ok = 0;
  FILE *f;

  snprintf(path, sizeof path, "%s/%s", folder, name);
  if ((f = fopen(path, "r")) == NULL)
    return 0;
  if (fscanf(f, "%x ", &id) == 1 && id == product_id && fgets(idn, size, f) != NULL)
  {
    idn[strcspn(idn, "\r\n")] = 0;
    ok = idn[0] != 0;
  }
  fclose(f);
  return ok;
}

/* One look at the folder; the callbacks run after the lock is let go, as the caller sends and reads in them. */
static void poll_devices_once(void)
{
  int handles[2 * MAX_DEVICES], states[2 * MAX_DEVICES], count = 0;
  struct dirent *entry;
  struct device *d;
  DIR *dir;

  pthread_mutex_lock(&lock);
  for (int i = 0; i < MAX_DEVICES; i++)
    devices[i].seen = 0;

  if ((dir = opendir(folder)) != NULL)
  {
    while ((entry = readdir(dir)) != NULL)
    {
      char *end, idn[128];
      long handle = strtol(entry->d_name, &end, 10);

      if (end == entry->d_name || *end != 0)
        continue;
      if ((d = find_device((int)handle)) == NULL)
      {
        for (int i = 0; i < MAX_DEVICES && d == NULL; i++)
          if (!devices[i].used)
            d = &devices[i];
        if (d == NULL || !read_device_file(entry->d_name, idn, sizeof idn))
          continue;
        memset(d, 0, sizeof *d);
        d->used = 1;
        d->handle = (int)handle;
        strcpy(d->idn, idn);
        handles[count] = d->handle;
        states[count++] = 1;
      }
      d->seen = 1;
    }
    closedir(dir);
  }

  for (int i = 0; i < MAX_DEVICES; i++)
  {
    if (devices[i].used && !devices[i].seen)
    {
      devices[i].used = 0;
      handles[count] = devices[i].handle;
      states[count++] = 0;
    }
  }
  pthread_mutex_unlock(&lock);

  for (int i = 0; i < count; i++)
    state_changed(handles[i], states[i]);
}

static void *poll_devices(void *unused)
{
  while (running)
  {
    poll_devices_once();
    usleep(250000);
  }
  return NULL;
}

int newp_usb_SetTraceLog(int value)
{
  return 0;
}

int newp_usb_event_init(int productId, state_changed_cb onStateChanged)
{
  const char *path = getenv("USBDLL_DEVICES");
  struct stat st;

  newp_usb_uninit_system();
  if (path == NULL || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
    return 1;

  snprintf(folder, sizeof folder, "%s", path);
  product_id = (unsigned int)productId;
  state_changed = onStateChanged;
  running = 1;
  if (pthread_create(&poller, NULL, poll_devices, NULL) != 0)
  {
    running = 0;
    return 1;
  }
  return 0;
}

void newp_usb_uninit_system(void)
{
  if (running)
  {
    running = 0;
    pthread_join(poller, NULL);
  }

  pthread_mutex_lock(&lock);
  memset(devices, 0, sizeof devices);
  memset(keys, 0, sizeof keys);
  pthread_mutex_unlock(&lock);
}

int newp_usb_event_assign_key(const char *deviceKey, int handle)
{
  struct key *k;

  pthread_mutex_lock(&lock);
  if ((k = find_key(handle, NULL)) == NULL)
    k = find_key(0, "");
  if (k != NULL)
  {
    k->handle = handle;
    snprintf(k->text, sizeof k->text, "%s", deviceKey);
  }
  pthread_mutex_unlock(&lock);
  return k == NULL;
}

int newp_usb_event_get_key_from_handle(int handle, char *deviceKey)
{
  struct key *k;

  pthread_mutex_lock(&lock);
  if ((k = find_key(handle, NULL)) != NULL)
    strcpy(deviceKey, k->text);
  pthread_mutex_unlock(&lock);
  return k == NULL;
}

int newp_usb_event_remove_key(const char *deviceKey)
{
  struct key *k;

  pthread_mutex_lock(&lock);
  if ((k = find_key(0, deviceKey)) != NULL)
    k->text[0] = 0;
  pthread_mutex_unlock(&lock);
  return k == NULL;
}

int newp_usb_send_ascii(int handle, const char *cmd, int length)
{
  char text[256], *space;
  const char *reply = NULL;
  struct device *d;
  struct value *v;
  int status = 1;

  snprintf(text, sizeof text, "%.*s", length, cmd);
  size_t n = strlen(text);

  pthread_mutex_lock(&lock);
  if ((d = find_device(handle)) != NULL)
  {
    status = 0;
    if (strcmp(text, "*IDN?") == 0)
      reply = d->idn;
    else if (n > 1 && text[n - 1] == '?')
    {
      text[n - 1] = 0;
      if ((v = find_value(d, text)) != NULL)
        reply = v->text;
    }
    else if ((space = strchr(text, ' ')) != NULL && space != text)
    {
      *space = 0;
      if ((v = find_value(d, text)) == NULL)
        v = find_value(d, "");
      if (v != NULL)
      {
        snprintf(v->name, sizeof v->name, "%s", text);
        snprintf(v->text, sizeof v->text, "%s", space + 1);
      }
      status = v == NULL;
    }

    size_t used = strlen(d->replies);
    if (reply != NULL && used + strlen(reply) + 2 < sizeof d->replies)
      sprintf(d->replies + used, "%s\r\n", reply);
  }
  pthread_mutex_unlock(&lock);
  return status;
}

int newp_usb_get_ascii(int handle, char *buffer, int size, unsigned int *bytesRead)
{
  struct device *d;
  int status = 1;

  pthread_mutex_lock(&lock);
  if ((d = find_device(handle)) != NULL && d->replies[0] != 0 && size > 0)
  {
    size_t line = strstr(d->replies, "\r\n") + 2 - d->replies;
    size_t n = line < (size_t)size - 1 ? line : (size_t)size - 1;

    memcpy(buffer, d->replies, n);
    buffer[n] = 0;
    *bytesRead = (unsigned int)n;
    memmove(d->replies, d->replies + line, strlen(d->replies + line) + 1);
    status = 0;
  }
  pthread_mutex_unlock(&lock);
  return status;
}
