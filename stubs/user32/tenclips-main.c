/*  Stand-in for the main TenClips program, started by hand before Lock file is used: it opens
    the window captioned "TenClips Main" that the user32 stand-in (user32.c) reaches, a
    Unix-domain socket in TMPDIR (else /tmp). For each WM_COPYDATA it prints the path it got
    (UTF-16, up to cbData bytes) and answers 73 when that file exists, else 0. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>

#define WM_COPYDATA 0x004A
#define MAX_DATA (1 << 20)

/*  The UTF-16 text up to its first null, in UTF-8. */
static char *to_utf8(const char *data, size_t size)
{
    size_t length = 0, out_left = size * 2 + 1;
    char *text = calloc(1, out_left), *out = text, *in = (char *)data;
    iconv_t convert = iconv_open("UTF-8", "UTF-16LE");

    while (length + 1 < size && (data[length] || data[length + 1])) length += 2;
    iconv(convert, &in, &length, &out, &out_left);
    iconv_close(convert);
    return text;
}

int main(void)
{
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    const char *dir = getenv("TMPDIR");
    int server = socket(AF_UNIX, SOCK_STREAM, 0);

    snprintf(address.sun_path, sizeof address.sun_path, "%s/%s", dir && *dir ? dir : "/tmp", "TenClips Main");
    unlink(address.sun_path);
    if (server < 0 || bind(server, (struct sockaddr *)&address, sizeof address) < 0 || listen(server, 8) < 0)
    {
        perror(address.sun_path);
        return 1;
    }
    printf("TenClips Main: %s\n", address.sun_path);
    fflush(stdout);

    for (;;)
    {
        int64_t head[3], answer = 0;
        char *data;
        int fd = accept(server, NULL, NULL);
        if (fd < 0) continue;

        /*  FindWindow only connects: no message follows. */
        if (recv(fd, head, sizeof head, MSG_WAITALL) == sizeof head && head[2] >= 0 && head[2] <= MAX_DATA)
        {
            data = malloc(head[2] + 1);
            if (recv(fd, data, head[2], MSG_WAITALL) == head[2])
            {
                if (head[0] == WM_COPYDATA)
                {
                    char *path = to_utf8(data, head[2]);
                    printf("%s\n", path);
                    fflush(stdout);
                    answer = access(path, F_OK) == 0 ? 73 : 0;
                    free(path);
                }
                send(fd, &answer, sizeof answer, MSG_NOSIGNAL);
            }
            free(data);
        }
        close(fd);
    }
}
