/*  Stand-in for Windows' user32.dll, built as libuser32.so: FindWindow and SendMessageTimeout,
    the two calls that Lock file makes. A window is a Unix-domain socket named after its caption
    in TMPDIR (else /tmp); a message goes to it as msg, dwData and cbData (three 64-bit values)
    and the cbData bytes at lpData, and the window answers with one 64-bit result. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <sys/un.h>

typedef struct
{
    intptr_t dwData;
    int32_t cbData;
    const void *lpData;
} COPYDATASTRUCT;

#define MAX_WINDOWS 64

/*  A handle is an index into this table, plus one. */
static struct sockaddr_un windows[MAX_WINDOWS];
static int window_count;

static int connect_window(const struct sockaddr_un *address, unsigned timeout_ms)
{
    struct timeval limit = { timeout_ms / 1000, (timeout_ms % 1000) * 1000 };
    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0) return -1;
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &limit, sizeof limit);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &limit, sizeof limit);
    if (connect(fd, (const struct sockaddr *)address, sizeof *address) == 0) return fd;
    close(fd);
    return -1;
}

static int send_all(int fd, const void *data, size_t size)
{
    const char *next = data;
    while (size > 0)
    {
        ssize_t sent = send(fd, next, size, MSG_NOSIGNAL);
        if (sent <= 0) return 0;
        next += sent;
        size -= (size_t)sent;
    }
    return 1;
}

/*  Returns the handle of a live window with that caption, else 0. */
intptr_t FindWindow(const char *class_name, const char *caption)
{
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    const char *dir = getenv("TMPDIR");
    int length, fd, i;

    if (class_name || !caption) return 0;
    length = snprintf(address.sun_path, sizeof address.sun_path, "%s/%s", dir && *dir ? dir : "/tmp", caption);
    if (length < 0 || (size_t)length >= sizeof address.sun_path) return 0;

    fd = connect_window(&address, 1000);
    if (fd < 0) return 0;
    close(fd);

    for (i = 0; i < window_count; i++)
    {
        if (strcmp(windows[i].sun_path, address.sun_path) == 0) return i + 1;
    }
    if (window_count == MAX_WINDOWS) return 0;
    windows[window_count] = address;
    return ++window_count;
}

/*  Delivers the message and waits at most timeout ms for the answer, which goes to *result.
    Returns nonzero on success, 0 on a failure or time-out. */
intptr_t SendMessageTimeout(intptr_t window, uint32_t msg, intptr_t wParam, const COPYDATASTRUCT *data,
    uint32_t flags, uint32_t timeout, intptr_t *result)
{
    int64_t head[3], answer;
    int fd, done;

    *result = 0;
    if (window < 1 || window > window_count || data->cbData < 0) return 0;
    fd = connect_window(&windows[window - 1], timeout);
    if (fd < 0) return 0;

    head[0] = msg;
    head[1] = data->dwData;
    head[2] = data->cbData;
    done = send_all(fd, head, sizeof head) && send_all(fd, data->lpData, (size_t)data->cbData)
        && recv(fd, &answer, sizeof answer, MSG_WAITALL) == sizeof answer;
    close(fd);
    if (done) *result = (intptr_t)answer;
    return done;
}
