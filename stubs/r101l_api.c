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
#include <errno.h>
#include <pthread.h>
#include <stddef.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*callback_t)(int fd, int canId, unsigned char cmd, int err_code, int len, void *data);

typedef struct { int BaudRate, Power, Region, Frequency, WorkMode; } tagReaderBasicParam;
typedef struct { int Interval; } tagReaderAutoParam;
typedef struct { int Interval; } InvParam;
typedef struct { int Pin, Level; } gpioinfo_s;

static const tagReaderBasicParam basic_defaults = { 115200, 30, 1, 0, 0 };

/* A tag's memory as Gen2 lays it out, 16-bit words stored high byte first: bank 0 kill and access
 * passwords, bank 1 CRC, PC and the 12-byte EPC, bank 2 TID, bank 3 user memory. */
typedef struct {
    unsigned char mem[4][64];
    int locked, killed;
} tag_t;

static const int bank_words[4] = { 4, 8, 6, 32 };

/* A round loop of one reader; it ends when the reader's gen moves on or its port is closed. */
typedef struct {
    int fd, index, gen, cmd, offset, len;
    unsigned char epc[12];
} loop_t;

typedef struct reader {
    int fd, index, gen, canId, address, canBaudRate;
    tagReaderBasicParam basic;
    tagReaderAutoParam autoParam;
    InvParam invParam;
    int gpio[4];
    tag_t tags[3];
} reader_t;

typedef struct port {
    int fd, n;
    reader_t *readers;
    struct port *next;
} port_t;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static callback_t callback;
static port_t *ports;
static int last_fd;
static unsigned int last_tid;

static void put32(unsigned char *p, unsigned int v)
{
    p[0] = v >> 24;
    p[1] = v >> 16;
    p[2] = v >> 8;
    p[3] = v;
}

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
        r->canBaudRate = 250000;
        r->basic = basic_defaults;
        r->autoParam.Interval = r->invParam.Interval = 100;
        r->index = i;
        for (int k = 0; k < 3; k++) {
            tag_t *t = &r->tags[k];
            t->mem[1][2] = 0x30; /* PC: a 6-word EPC */
            t->mem[1][4] = 0xE2;
            put32(t->mem[1] + 5, canId[i]);
            t->mem[1][15] = k + 1;
            t->mem[2][0] = 0xE2;
            t->mem[2][1] = 0x80;
            put32(t->mem[2] + 8, ++last_tid);
        }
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
    pthread_cond_broadcast(&wake);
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

/* Answers a command that reports len bytes of the reader at offset. */
static int get_bytes(int fd, int address, int cmd, size_t offset, int len)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    answer(r, cmd, 0, len, (char *)r + offset);
    return leave();
}

/* Answers a command that replaces len bytes of the reader at offset by value. */
static int set_bytes(int fd, int address, int cmd, size_t offset, const void *value, int len)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    memcpy((char *)r + offset, value, len);
    answer(r, cmd, 0, 0, NULL);
    return leave();
}

#define AT(field) offsetof(reader_t, field)

int setCanId(int fd, int canID, int address) { return set_bytes(fd, address, 2, AT(canId), &canID, sizeof canID); }
int setCanBaudRate(int fd, int baudRate, int address) { return set_bytes(fd, address, 3, AT(canBaudRate), &baudRate, sizeof baudRate); }
int getCanId(int fd, int address) { return get_bytes(fd, address, 4, AT(canId), 4); }
int getCanBaudRate(int fd, int address) { return get_bytes(fd, address, 5, AT(canBaudRate), 4); }
int setAddress(int fd, int new_address, int address) { return set_bytes(fd, address, 6, AT(address), &new_address, sizeof new_address); }
int setBaudRate(int fd, int nBaudRate, int address) { return set_bytes(fd, address, 7, AT(basic.BaudRate), &nBaudRate, sizeof nBaudRate); }
int setPower(int fd, int power, int address) { return set_bytes(fd, address, 8, AT(basic.Power), &power, sizeof power); }
int setRegion(int fd, int region, int address) { return set_bytes(fd, address, 9, AT(basic.Region), &region, sizeof region); }
int setWorkMode(int fd, int workmode, int address) { return set_bytes(fd, address, 10, AT(basic.WorkMode), &workmode, sizeof workmode); }
int getBasicParam(int fd, int address) { return get_bytes(fd, address, 11, AT(basic), sizeof(tagReaderBasicParam)); }
int setBasicParam(int fd, tagReaderBasicParam *pParam, int address) { return set_bytes(fd, address, 12, AT(basic), pParam, sizeof *pParam); }
int getAutoParam(int fd, int address) { return get_bytes(fd, address, 13, AT(autoParam), sizeof(tagReaderAutoParam)); }
int setDefault(int fd, int address) { return set_bytes(fd, address, 14, AT(basic), &basic_defaults, sizeof basic_defaults); }
int setAutoParam(int fd, tagReaderAutoParam *pParam, int address) { return set_bytes(fd, address, 15, AT(autoParam), pParam, sizeof *pParam); }
int setFrequency(int fd, int Frequency, int address) { return set_bytes(fd, address, 16, AT(basic.Frequency), &Frequency, sizeof Frequency); }
int getInvParam(int fd, int address) { return get_bytes(fd, address, 18, AT(invParam), sizeof(InvParam)); }
int setInvParam(int fd, InvParam *pParam, int address) { return set_bytes(fd, address, 19, AT(invParam), pParam, sizeof *pParam); }

/* getGpio fills Level of the given Pin and reports the pair; setGpio sets Level of Pin. */
static int gpio(int fd, int address, int cmd, gpioinfo_s *info)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    int ok = info->Pin >= 0 && info->Pin < 4;
    if (ok && cmd == 20)
        info->Level = r->gpio[info->Pin];
    else if (ok)
        r->gpio[info->Pin] = info->Level;
    answer(r, cmd, ok ? 0 : 4, ok && cmd == 20 ? (int)sizeof *info : 0, info);
    return leave();
}

int getGpio(int fd, gpioinfo_s *gpioinfo, int address) { return gpio(fd, address, 20, gpioinfo); }
int setGpio(int fd, gpioinfo_s *gpioinfo, int address) { return gpio(fd, address, 21, gpioinfo); }

static reader_t *loop_reader(const loop_t *l)
{
    port_t *p = find_port(l->fd);
    reader_t *r = p ? &p->readers[l->index] : NULL;
    return r && r->gen == l->gen ? r : NULL;
}

/* Reports once each tag in the field whose EPC equals the loop's epc at bytes offset..offset+len-1. */
static void run_round(const loop_t *l)
{
    reader_t *r;
    for (int i = 0; i < 3 && (r = loop_reader(l)); i++) {
        const unsigned char *epc = r->tags[i].mem[1] + 4;
        if (!r->tags[i].killed && memcmp(epc + l->offset, l->epc + l->offset, l->len) == 0)
            answer(r, l->cmd, 0, 12, epc);
    }
}

static void *round_loop(void *arg)
{
    loop_t *l = arg;
    reader_t *r;
    pthread_mutex_lock(&lock);
    while ((r = loop_reader(l))) {
        int ms = l->cmd == 17 ? r->autoParam.Interval : r->invParam.Interval;
        struct timespec at;
        clock_gettime(CLOCK_REALTIME, &at);
        run_round(l);
        at.tv_sec += ms / 1000;
        at.tv_nsec += (ms % 1000) * 1000000L;
        if (at.tv_nsec >= 1000000000L) {
            at.tv_sec++;
            at.tv_nsec -= 1000000000L;
        }
        while (loop_reader(l) && pthread_cond_timedwait(&wake, &lock, &at) != ETIMEDOUT)
            ;
    }
    pthread_mutex_unlock(&lock);
    free(l);
    return NULL;
}

/* Replaces the reader's round loop by one that runs rounds as cmd. */
static int start(int fd, int address, int cmd, int epcLen, const unsigned char *epc, int offset, int len)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    if (offset < 0 || len < 0 || offset + len > epcLen || offset + len > 12) {
        answer(r, cmd, 4, 0, NULL);
        return leave();
    }
    loop_t *l = calloc(1, sizeof *l);
    *l = (loop_t){ r->fd, r->index, ++r->gen, cmd, offset, len };
    if (epc)
        memcpy(l->epc, epc, offset + len);
    pthread_cond_broadcast(&wake);
    pthread_t thread;
    pthread_create(&thread, NULL, round_loop, l);
    pthread_detach(thread);
    return leave();
}

static int stop(int fd, int address, int cmd)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    r->gen++;
    pthread_cond_broadcast(&wake);
    answer(r, cmd, 0, 0, NULL);
    return leave();
}

int turnOnAutoMode(int fd, int onOroff, int address)
{
    return onOroff ? start(fd, address, 17, 0, NULL, 0, 0) : stop(fd, address, 17);
}

int inventoryOnce(int fd, int address)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    loop_t l = { r->fd, r->index, r->gen, 22 };
    run_round(&l);
    return leave();
}

int inventoryStart(int fd, int address) { return start(fd, address, 23, 0, NULL, 0, 0); }
int inventoryStop(int fd, int address) { return stop(fd, address, 24); }

int inventorySelectStart(int fd, int epcLen, const unsigned char *epc, int offset, int len, int address)
{
    return start(fd, address, 27, epcLen, epc, offset, len);
}

static const unsigned char zero_password[4];

static tag_t *find_tag(reader_t *r, int epcLen, const unsigned char *epc)
{
    for (int i = 0; i < 3 && epc && epcLen == 12; i++)
        if (!r->tags[i].killed && memcmp(r->tags[i].mem[1] + 4, epc, 12) == 0)
            return &r->tags[i];
    return NULL;
}

static int password_is(const unsigned char *password, const unsigned char *stored)
{
    return memcmp(password ? password : zero_password, stored, 4) == 0;
}

/* Reads (25), writes (26, 31) or erases (30) len words of bank from word offset. */
static int tag_memory(int fd, int address, int cmd, int epcLen, const unsigned char *epc,
                      const unsigned char *password, int bank, int offset, int len, const unsigned char *data)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    tag_t *t = find_tag(r, epcLen, epc);
    int err = !t ? 1
            : bank < 0 || bank > 3 || offset < 0 || len < 0 || offset + len > bank_words[bank] ? 4
            : cmd != 25 && (t->locked >> bank & 1) && !password_is(password, t->mem[0] + 4) ? 3 : 0;
    unsigned char *words = err ? NULL : t->mem[bank] + offset * 2;
    if (words && cmd == 30)
        memset(words, 0, len * 2);
    else if (words && cmd != 25)
        memcpy(words, data, len * 2);
    answer(r, cmd, err, words && cmd == 25 ? len * 2 : 0, words);
    return leave();
}

int readTagData(int fd, int epcLen, const unsigned char *epc, const unsigned char *password,
                int bank, int offset, int len, int address)
{
    return tag_memory(fd, address, 25, epcLen, epc, password, bank, offset, len, NULL);
}

int writeTagData(int fd, int epcLen, const unsigned char *epc, const unsigned char *password,
                 int bank, int offset, int len, const unsigned char *data, int address)
{
    return tag_memory(fd, address, 26, epcLen, epc, password, bank, offset, len, data);
}

int blockEraseTagData(int fd, int epcLen, const unsigned char *epc, const unsigned char *password,
                      int bank, int offset, int len, int address)
{
    return tag_memory(fd, address, 30, epcLen, epc, password, bank, offset, len, NULL);
}

int blockWriteTagData(int fd, int epcLen, const unsigned char *epc, const unsigned char *password,
                      int bank, int offset, int len, const unsigned char *data, int address)
{
    return tag_memory(fd, address, 31, epcLen, epc, password, bank, offset, len, data);
}

/* Locks banks 0..3 by flag bits 0..3, given the access password. */
int lockTag(int fd, int epcLen, const unsigned char *epc, const unsigned char *password, int flag, int address)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    tag_t *t = find_tag(r, epcLen, epc);
    int err = !t ? 1 : !password_is(password, t->mem[0] + 4) ? 2 : 0;
    if (!err)
        t->locked = flag & 15;
    answer(r, 28, err, 0, NULL);
    return leave();
}

/* Takes the tag out of the field, given its kill password, which must not be zero. */
int killTag(int fd, int epcLen, const unsigned char *epc, const unsigned char *password, int address)
{
    reader_t *r = enter(fd, address);
    if (!r)
        return -1;
    tag_t *t = find_tag(r, epcLen, epc);
    int err = !t ? 1 : !password_is(password, t->mem[0]) || password_is(zero_password, t->mem[0]) ? 2 : 0;
    if (!err)
        t->killed = 1;
    answer(r, 29, err, 0, NULL);
    return leave();
}
