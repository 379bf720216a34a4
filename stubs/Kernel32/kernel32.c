/*
 * Stand-in for the kernel32.dll serial-port calls that GsmModem makes, which Mono on Linux does
 * not have (Mono maps kernel32.dll to this library through FendaVan.Web.dll.config). Any port
 * name opens a TCP connection to the address in the environment variable GSM_MODEM
 * ("host:port", e.g. the modem stand-in on 127.0.0.1). Reads follow the Win32 timeouts that were
 * set: the total timeout (multiplier * bytes + constant) and the interval timeout between bytes,
 * whose driver default is short.
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef struct { int interval, multiplier, constant, writeMultiplier, writeConstant; } COMMTIMEOUTS;

#define MAX_HANDLES 1024
#define DEFAULT_INTERVAL 100
static COMMTIMEOUTS timeouts[MAX_HANDLES];

int CreateFile(const char *name, unsigned access, int share, int security, int disposition, int flags, int templ)
{
    const char *address = getenv("GSM_MODEM");
    const char *colon = address ? strrchr(address, ':') : NULL;
    if (!colon || colon - address >= 64)
        return -1;
    char host[64];
    memcpy(host, address, colon - address);
    host[colon - address] = 0;
    struct sockaddr_in to;
    memset(&to, 0, sizeof to);
    to.sin_family = AF_INET;
    to.sin_port = htons(atoi(colon + 1));
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || inet_pton(AF_INET, host, &to.sin_addr) != 1 || connect(fd, (struct sockaddr *)&to, sizeof to) < 0 || fd >= MAX_HANDLES)
    {
        if (fd >= 0)
            close(fd);
        return -1;
    }
    memset(&timeouts[fd], 0, sizeof timeouts[fd]);
    timeouts[fd].interval = DEFAULT_INTERVAL;
    return fd;
}

int GetCommState(int h, void *dcb) { return h >= 0 && h < MAX_HANDLES; }

int SetCommState(int h, void *dcb) { return h >= 0 && h < MAX_HANDLES; }

int GetCommTimeouts(int h, COMMTIMEOUTS *t)
{
    if (h < 0 || h >= MAX_HANDLES)
        return 0;
    *t = timeouts[h];
    return 1;
}

int SetCommTimeouts(int h, COMMTIMEOUTS *t)
{
    if (h < 0 || h >= MAX_HANDLES)
        return 0;
    timeouts[h] = *t;
    return 1;
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

int ReadFile(int h, unsigned char *buffer, int count, int *read, void *overlapped)
{
    if (h < 0 || h >= MAX_HANDLES)
        return 0;
    COMMTIMEOUTS t = timeouts[h];
    long long total = (long long)t.multiplier * count + t.constant;
    long long deadline = total > 0 ? now_ms() + total : -1;
    int got = 0;
    while (got < count)
    {
        long long wait = got > 0 && t.interval > 0 ? t.interval : -1;
        if (deadline >= 0)
        {
            long long left = deadline - now_ms();
            if (left <= 0)
                break;
            if (wait < 0 || left < wait)
                wait = left;
        }
        struct pollfd p = { h, POLLIN, 0 };
        if (poll(&p, 1, (int)wait) <= 0)
            break;
        int n = recv(h, buffer + got, count - got, 0);
        if (n <= 0)
            break;
        got += n;
    }
    *read = got;
    return 1;
}

int WriteFile(int h, const unsigned char *buffer, int count, int *written, void *overlapped)
{
    int done = 0;
    while (done < count)
    {
        int n = send(h, buffer + done, count - done, MSG_NOSIGNAL);
        if (n <= 0)
            break;
        done += n;
    }
    *written = done;
    return done == count;
}

int CloseHandle(int h) { return close(h) == 0; }
