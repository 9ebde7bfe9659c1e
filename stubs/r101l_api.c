/*
 * Stand-in for the maker's native R101L SDK (r101l_api_64.dll) and the readers behind it.
 * The real SDK and reader can't be had here. This plain stand-in opens no socket: it keeps
 * simulated readers and their tags in memory and answers every command from their state,
 * through the callback given to sdk_init, as (fd, canId, cmd, err_code, len, data).
 *
 * cmd: getReaderVersion 1, setCanId 2, setCanBaudRate 3, getCanId 4, getCanBaudRate 5,
 *      setAddress 6, setBaudRate 7, setPower 8, setRegion 9, setWorkMode 10, getBasicParam 11,
 *      setBasicParam 12, getAutoParam 13, setDefault 14, setAutoParam 15, setFrequency 16,
 *      turnOnAutoMode 17, getInvParam 18, setInvParam 19, getGpio 20, setGpio 21,
 *      inventoryOnce 22, inventoryStart 23, inventoryStop 24, readTagData 25, writeTagData 26,
 *      inventorySelectStart 27, lockTag 28, killTag 29, blockEraseTagData 30, blockWriteTagData 31.
 * err_code: 0 done, 1 no such tag in the field, 2 wrong password, 3 bank locked,
 *           4 bad argument (bank, word range, pin).
 * A call on an unknown fd or reader address returns -1 and calls nothing back.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef void (*callback_t)(int fd, int canId, unsigned char cmd, int err_code, int len, void *data);

typedef struct reader {
    int fd, canId, address;
} reader_t;

typedef struct port {
    int fd, n;
    reader_t *readers;
    struct port *next;
} port_t;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static callback_t callback;
static port_t *ports;
static int last_fd;

static port_t *find_port(int fd)
{
    port_t *p = ports;
    while (p && p->fd != fd)
        p = p->next;
    return p;
}

/* Locks the readers' state and finds the reader of fd at address; NULL (unlocked) when none. */
static reader_t *enter(int fd, int address)
{
    pthread_mutex_lock(&lock);
    port_t *p = find_port(fd);
    for (int i = 0; p && i < p->n; i++)
        if (p->readers[i].address == address)
            return &p->readers[i];
    pthread_mutex_unlock(&lock);
    return NULL;
}

static int leave(void)
{
    pthread_mutex_unlock(&lock);
    return 0;
}

static void answer(reader_t *r, int cmd, int err, int len, const void *data)
{
    if (callback)
        callback(r->fd, r->canId, (unsigned char)cmd, err, len, (void *)data);
}

void sdk_init(int mode, callback_t cb)
{
    (void)mode;
    pthread_mutex_lock(&lock);
    callback = cb;
    pthread_mutex_unlock(&lock);
}

int openNetPort(const char *ip, int port, int *canId, int canNum)
{
    struct in_addr a;
    if (!ip || inet_pton(AF_INET, ip, &a) != 1 || port < 1 || port > 65535 || !canId || canNum < 1)
        return -1;
    port_t *p = calloc(1, sizeof *p);
    p->readers = calloc(canNum, sizeof *p->readers);
    p->n = canNum;
    pthread_mutex_lock(&lock);
    int fd = p->fd = ++last_fd;
    for (int i = 0; i < canNum; i++) {
        reader_t *r = &p->readers[i];
        r->fd = p->fd;
        r->canId = r->address = canId[i];
    }
    p->next = ports;
    ports = p;
    pthread_mutex_unlock(&lock);
    return fd;
}

void closeNetPort(int fd)
{
    pthread_mutex_lock(&lock);
    port_t **pp = &ports;
    while (*pp && (*pp)->fd != fd)
        pp = &(*pp)->next;
    port_t *p = *pp;
    if (p)
        *pp = p->next;
    pthread_mutex_unlock(&lock);
    if (p) {
        free(p->readers);
        free(p);
    }
}

int getReaderVersion(int fd, int address)
{
    static const char version[] = "R101L stand-in 1.0";
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    answer(r, 1, 0, (int)strlen(version), version);
    return leave();
}
