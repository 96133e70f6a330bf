/*
 * Stand-in for the local client's native library (OutlookLib64.dll), with the exports that
 * TDOutlookLib64 declares. Each query goes over HTTP to the local client, which here is the
 * server stand-in; the environment variable OUTLOOKLIB_SERVER ("host:port") says where it runs.
 * Replies are NUL-terminated UTF-8 kept per thread until that thread's next query.
 */
#include <errno.h>
#include <netdb.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define MAX_HANDLES 64

static int sockets[MAX_HANDLES];
static int next_handle = 1;
static char log_path[1024];
static __thread char *reply;

static void log_line(const char *format, ...)
{
    FILE *f;
    va_list args;
    if (!log_path[0] || !(f = fopen(log_path, "a")))
        return;
    va_start(args, format);
    fprintf(f, "[OutlookLib] ");
    vfprintf(f, format, args);
    fprintf(f, "\n");
    va_end(args);
    fclose(f);
}

static int open_socket(int timeout)
{
    char host[256], *port;
    const char *server = getenv("OUTLOOKLIB_SERVER");
    struct addrinfo hints = { 0 }, *addr;
    int fd;

    if (!server || strlen(server) >= sizeof host)
        return -1;
    strcpy(host, server);
    if (!(port = strrchr(host, ':')))
        return -1;
    *port++ = 0;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &addr) != 0)
        return -1;
    fd = socket(addr->ai_family, addr->ai_socktype, addr->ai_protocol);
    if (fd >= 0 && timeout > 0) {
        struct timeval tv = { timeout / 1000, (timeout % 1000) * 1000 };
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    }
    if (fd >= 0 && connect(fd, addr->ai_addr, addr->ai_addrlen) != 0) {
        close(fd);
        fd = -1;
    }
    freeaddrinfo(addr);
    return fd;
}

static int send_all(int fd, const char *data, size_t length)
{
    while (length > 0) {
        ssize_t n = send(fd, data, length, 0);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            return 0;
        data += n;
        length -= (size_t)n;
    }
    return 1;
}

/* TDOutlookLib passes the body without its length: Mono hands a byte[] over as a pointer to its
 * elements, and the array's length is the word just before them. */
static size_t body_size(const unsigned char *body)
{
    return body ? (size_t)((const uintptr_t *)body)[-1] : 0;
}

/* One HTTP/1.0 exchange; the body of the answer, and its status (0 when there was none). */
static char *query(int handle, const char *request, const char *method, const unsigned char *body, int timeout, int *status)
{
    char header[4096], *response = NULL, *text;
    size_t length = 0, body_length = body_size(body);
    int fd = open_socket(timeout);

    *status = 0;
    free(reply);
    reply = calloc(1, 1);
    if (fd < 0) {
        log_line("no connection for %s %s", method, request);
        return reply;
    }
    if (handle > 0 && handle < MAX_HANDLES)
        sockets[handle] = fd;
    snprintf(header, sizeof header, "%s %s HTTP/1.0\r\nHost: %s\r\nContent-Length: %zu\r\nConnection: close\r\n\r\n", method, request, getenv("OUTLOOKLIB_SERVER"), body_length);
    if (send_all(fd, header, strlen(header)) && send_all(fd, (const char *)body, body_length)) {
        char buffer[65536];
        ssize_t n;
        /* Mono's collector stops threads with signals, and a socket with a timeout is not
         * restarted after one: EINTR is no end of the answer. */
        while ((n = recv(fd, buffer, sizeof buffer, 0)) > 0 || (n < 0 && errno == EINTR)) {
            if (n < 0)
                continue;
            response = realloc(response, length + (size_t)n + 1);
            memcpy(response + length, buffer, (size_t)n);
            length += (size_t)n;
            response[length] = 0;
        }
    }
    if (handle > 0 && handle < MAX_HANDLES)
        sockets[handle] = -1;
    close(fd);
    if (response && sscanf(response, "HTTP/%*s %d", status) == 1 && (text = strstr(response, "\r\n\r\n"))) {
        free(reply);
        reply = strdup(text + 4);
    }
    log_line("%s %s -> %d", method, request, *status);
    free(response);
    return reply;
}

/* True when the local client answers; with debug set, the library logs to log. */
char intOutlookDLL(int debug, const char *log)
{
    int fd;
    log_path[0] = 0;
    if (debug && log)
        snprintf(log_path, sizeof log_path, "%s", log);
    fd = open_socket(5000);
    if (fd < 0)
        return 0;
    close(fd);
    return 1;
}

int getApiVersion(void)
{
    return 2;
}

int getHandle(void)
{
    int handle = __sync_fetch_and_add(&next_handle, 1) % MAX_HANDLES;
    return handle == 0 ? getHandle() : handle;
}

void freeHandle(int handle)
{
    (void)handle;
}

void cancelQuery(int handle)
{
    if (handle > 0 && handle < MAX_HANDLES && sockets[handle] > 0)
        shutdown(sockets[handle], SHUT_RDWR);
}

char *sendQuery(const char *request, const char *method, const unsigned char *body, int timeout, int *status)
{
    return query(0, request, method, body, timeout, status);
}

char *sendQueryEx(int handle, const char *request, const char *method, const unsigned char *body, int timeout, int *status)
{
    return query(handle, request, method, body, timeout, status);
}
