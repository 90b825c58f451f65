/*
 * cdbfapiPlus.c - stand-in for the native DBF library "cdbfapiPlus" that
 * DbfApi.DbfTable (Converters/src/DbfApi/DbfTable.cs) calls through
 * DllImport("cdbfapiPlus.dll"); Mono loads it as libcdbfapiPlus.so from the
 * program folder.  Written for this project from the wrapper's calls and the
 * public DBF file format; it really reads and writes DBF tables and their memo
 * files.  Only the exports that DbfTable's callers reach are here.
 *
 * Build: gcc -shared -fPIC -O2 -o libcdbfapiPlus.so stubs/cdbfapiPlus.c
 *
 * Conventions (as the callers use them):
 *  - every export is cdecl and takes the instance from cdbfapiCreate first;
 *    bool results are 4-byte ints, char arguments/results are one byte;
 *  - record numbers and field numbers are 0-based; a bad number is ignored;
 *  - table types: 0 dBase III (.dbt), 1 FoxPro (.fpt), 2 dBase IV (.dbt),
 *    3 Visual FoxPro (.fpt), 4 SMT (.smt), 7 dBase Level 7 (.dbt);
 *  - byte[] arguments (setField, indexOfField) arrive as a bare pointer to
 *    text that ends with a zero byte;
 *  - createTable writes the empty table (and memo file) and closes it again;
 *    callers open it with openDBFfile.  appendRecord appends the current
 *    record buffer (filled by clearRecord/setField/setMemoData) and then
 *    blanks the buffer;
 *  - date text follows setDateFormat ("dmy", "mdy", "ymd" joined by the
 *    setDateDelimiter character, default '.'; "asis" = yyyymmdd, the default)
 *    and datetime fields add " hh:mm:ss" (asis: yyyymmddhhmmss).
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <math.h>
#include <time.h>
#include <locale.h>

enum { MK_NONE, MK_DBT, MK_FPT, MK_SMT };

typedef struct {
    char name[33];
    char type;
    int len, dec, off;
} Fld;

typedef struct {
    FILE *f, *mf;
    int open, ro, dirty;
    int type;                 /* 0,1,2,3,4,7 */
    unsigned char *hdr;       /* the whole header as in the file */
    int hdrlen, reclen, nrec, cur;
    unsigned char *rec;
    Fld *fld;
    int nfld, cap;
    int mk, bsize;            /* memo kind and block size */
    uint32_t nextblk;
    uint32_t usermask;        /* header bytes 0..31 set by setByte */
    char datefmt[8];
    char delim;
    int encoding;
    char driver[33];
    int newbs;                /* block size for createTable */
    char path[4096], mpath[4096];
    char *buf;
    size_t bufcap;
    locale_t cloc;
} DBF;

/* ---------- small helpers ---------- */

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint32_t be32(const unsigned char *p) { return p[3] | p[2] << 8 | p[1] << 16 | (uint32_t)p[0] << 24; }
static void put_le16(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; }
static void put_le32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static void put_be32(unsigned char *p, uint32_t v) { p[3] = v; p[2] = v >> 8; p[1] = v >> 16; p[0] = v >> 24; }

/* Length of the zero-terminated text of a byte[] argument (see the header comment). */
static size_t arrlen(const void *pv, size_t cap)
{
    return pv ? strnlen((const char *)pv, cap) : 0;
}

static char *need(DBF *d, size_t n)
{
    if (n + 1 > d->bufcap) {
        char *b = realloc(d->buf, n + 1);
        if (!b) return NULL;
        d->buf = b;
        d->bufcap = n + 1;
    }
    return d->buf;
}

static int is_memo_t(const DBF *d, char t) { return t == 'M' || t == 'G' || t == 'P' || t == 'W' || (t == 'B' && d->type != 3); }
static int is_num_t(const DBF *d, char t) { return t == 'N' || t == 'F' || t == 'I' || t == '+' || t == 'Y' || t == 'O' || (t == 'B' && d->type == 3); }
static Fld *field(DBF *d, int i) { return (d && i >= 0 && i < d->nfld) ? &d->fld[i] : NULL; }

static int type_of_version(unsigned char v)
{
    switch (v) {
    case 0xF5: case 0xFB: return 1;
    case 0x43: case 0x63: case 0x8B: case 0xCB: return 2;
    case 0x30: case 0x31: case 0x32: return 3;
    case 0xE5: return 4;
    case 0x04: case 0x8C: return 7;
    default: return (v & 7) == 4 ? 7 : 0;
    }
}

static int default_bs(int type, int bs)
{
    int db = (type == 0 || type == 2 || type == 7);
    if (type == 0) return 512;
    if (bs <= 0) return db ? 512 : type == 4 ? 32 : 64;
    if (type == 4) return bs > 65535 ? 65535 : bs;
    if (bs <= 32) bs *= 512;
    if (db) { bs = (bs + 511) / 512 * 512; if (bs > 32 * 512) bs = 32 * 512; }
    return bs > 32768 ? 32768 : bs;
}

/* ---------- dates ---------- */

static long days_from_civil(long y, int m, int d)
{
    y -= m <= 2;
    long era = (y >= 0 ? y : y - 399) / 400;
    long yoe = y - era * 400;
    long doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
    return era * 146097 + doe - 719468;
}

static void civil_from_days(long z, int *y, int *m, int *d)
{
    z += 719468;
    long era = (z >= 0 ? z : z - 146096) / 146097;
    long doe = z - era * 146097;
    long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    long mp = (5 * doy + 2) / 153;
    *d = (int)(doy - (153 * mp + 2) / 5 + 1);
    *m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *y = (int)(yoe + era * 400 + (*m <= 2));
}

static int valid_date(int y, int m, int d)
{
    static const int md[] = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    if (y < 1 || y > 9999 || m < 1 || m > 12 || d < 1 || d > md[m - 1]) return 0;
    return !(m == 2 && d == 29 && !((y % 4 == 0 && y % 100) || y % 400 == 0));
}

static int num_at(const char *s, int n) { int v = 0; while (n-- > 0) v = v * 10 + (*s++ - '0'); return v; }

/* Parses date (and optional time) text by the current date format. */
static int parse_date(const DBF *d, const char *s, size_t n, int *Y, int *M, int *D, int *h, int *mi, int *se)
{
    int gs[8], gl[8], ng = 0;
    char f = d->datefmt[0];
    for (size_t i = 0; i < n && ng < 8; i++) {
        if (!isdigit((unsigned char)s[i])) continue;
        gs[ng] = (int)i;
        while (i < n && isdigit((unsigned char)s[i])) i++;
        gl[ng] = (int)i - gs[ng];
        ng++;
    }
    *h = *mi = *se = 0;
    if (ng == 0) return 0;
    int g[8];
    for (int i = 0; i < ng; i++) g[i] = gl[i] > 9 ? -1 : num_at(s + gs[i], gl[i]);
    int t0;
    if (gl[0] >= 8) {
        const char *p = s + gs[0];
        if (f == 'd') { *D = num_at(p, 2); *M = num_at(p + 2, 2); *Y = num_at(p + 4, 4); }
        else if (f == 'm') { *M = num_at(p, 2); *D = num_at(p + 2, 2); *Y = num_at(p + 4, 4); }
        else { *Y = num_at(p, 4); *M = num_at(p + 4, 2); *D = num_at(p + 6, 2); }
        if (!valid_date(*Y, *M, *D)) { *Y = num_at(p, 4); *M = num_at(p + 4, 2); *D = num_at(p + 6, 2); }
        if (gl[0] >= 12) {
            *h = num_at(p + 8, 2); *mi = num_at(p + 10, 2);
            if (gl[0] >= 14) *se = num_at(p + 12, 2);
            t0 = 99;
        } else t0 = 1;
    } else if (ng >= 3) {
        if (f == 'y' || gl[0] >= 3) { *Y = g[0]; *M = g[1]; *D = g[2]; }
        else if (f == 'm') { *M = g[0]; *D = g[1]; *Y = g[2]; }
        else { *D = g[0]; *M = g[1]; *Y = g[2]; }
        t0 = 3;
    } else return 0;
    if (t0 < ng) { *h = g[t0]; if (t0 + 1 < ng) *mi = g[t0 + 1]; if (t0 + 2 < ng) *se = g[t0 + 2]; }
    if (*Y >= 0 && *Y < 100 && (gl[0] < 8)) *Y += *Y < 50 ? 2000 : 1900;
    if (*h < 0 || *h > 23 || *mi < 0 || *mi > 59 || *se < 0 || *se > 59) *h = *mi = *se = 0;
    return valid_date(*Y, *M, *D);
}

static int fmt_date(const DBF *d, char *o, int y, int m, int dd)
{
    char dl[2] = { d->delim, 0 };
    switch (d->datefmt[0]) {
    case 'd': return sprintf(o, "%02d%s%02d%s%04d", dd, dl, m, dl, y);
    case 'm': return sprintf(o, "%02d%s%02d%s%04d", m, dl, dd, dl, y);
    case 'y': return sprintf(o, "%04d%s%02d%s%02d", y, dl, m, dl, dd);
    default:  return sprintf(o, "%04d%02d%02d", y, m, dd);
    }
}

/* ---------- numbers (always with '.', whatever the process locale) ---------- */

static double to_num(DBF *d, const char *s, size_t n, int *ok)
{
    char t[64], *e;
    size_t k = 0;
    while (n && isspace((unsigned char)*s)) s++, n--;
    while (n && isspace((unsigned char)s[n - 1])) n--;
    for (size_t i = 0; i < n && k < sizeof t - 1; i++) t[k++] = s[i] == ',' ? '.' : s[i];
    t[k] = 0;
    locale_t old = uselocale(d->cloc);
    double v = strtod(t, &e);
    uselocale(old);
    if (ok) *ok = k > 0 && *e == 0;
    return v;
}

static void fmt_num(DBF *d, unsigned char *dst, int len, int dec, double v)
{
    char t[400];
    memset(dst, ' ', len);
    if (!isfinite(v)) return;
    locale_t old = uselocale(d->cloc);
    for (int k = dec; k >= 0; k--) {
        int n = snprintf(t, sizeof t, "%.*f", k, v);
        if (t[0] == '-' && strspn(t + 1, "0.") == (size_t)(n - 1)) memmove(t, t + 1, n--);
        if (n <= len) { memcpy(dst + len - n, t, n); uselocale(old); return; }
    }
    uselocale(old);
    memset(dst, '*', len);
}

/* ---------- memo files ---------- */

static int memo_write_header(DBF *d, int full)
{
    unsigned char h[512];
    if (!d->mf) return 0;
    memset(h, 0, sizeof h);
    if (d->mk == MK_FPT) {
        put_be32(h, d->nextblk);
        h[6] = d->bsize >> 8; h[7] = d->bsize;
    } else {
        put_le32(h, d->nextblk);
        if (d->mk == MK_SMT) { put_le16(h + 4, d->bsize); memcpy(h + 8, "SIxMemo", 7); }
        else if (d->type == 0) h[16] = 3;
        else {
            const char *b = strrchr(d->path, '/');
            b = b ? b + 1 : d->path;
            for (int i = 0; i < 8 && b[i] && b[i] != '.'; i++) h[8 + i] = toupper((unsigned char)b[i]);
            h[18] = 2; h[19] = 1;
            put_le16(h + 20, d->bsize);
        }
    }
    if (fseek(d->mf, 0, SEEK_SET) || fwrite(h, 1, full ? 512 : 4, d->mf) != (full ? 512u : 4u)) return 0;
    if (full && d->mk == MK_DBT && d->bsize > 512) {
        memset(h, 0, sizeof h);
        for (int left = d->bsize - 512; left > 0; left -= 512) fwrite(h, 1, left > 512 ? 512 : left, d->mf);
    }
    return fflush(d->mf) == 0;
}

static void memo_path(DBF *d)
{
    const char *ext = d->type == 4 ? ".smt" : (d->type == 1 || d->type == 3) ? ".fpt" : ".dbt";
    char *dot = strrchr(d->path, '.'), *sl = strrchr(d->path, '/');
    size_t base = (dot && (!sl || dot > sl)) ? (size_t)(dot - d->path) : strlen(d->path);
    int upper = dot && (!sl || dot > sl) && isupper((unsigned char)dot[1]);
    snprintf(d->mpath, sizeof d->mpath, "%.*s%s", (int)base, d->path, ext);
    if (upper) for (char *p = d->mpath + base; *p; p++) *p = toupper((unsigned char)*p);
}

static int memo_create(DBF *d)
{
    memo_path(d);
    d->mk = d->type == 4 ? MK_SMT : (d->type == 1 || d->type == 3) ? MK_FPT : MK_DBT;
    d->bsize = default_bs(d->type, d->newbs);
    d->nextblk = d->mk == MK_DBT ? 1 : (512 + d->bsize - 1) / d->bsize;
    d->mf = fopen(d->mpath, "w+b");
    return d->mf && memo_write_header(d, 1);
}

static void memo_open(DBF *d)
{
    static const char *exts[] = { ".fpt", ".FPT", ".dbt", ".DBT", ".smt", ".SMT" };
    static const int kinds[] = { MK_FPT, MK_FPT, MK_DBT, MK_DBT, MK_SMT, MK_SMT };
    char *dot = strrchr(d->path, '.'), *sl = strrchr(d->path, '/');
    size_t base = (dot && (!sl || dot > sl)) ? (size_t)(dot - d->path) : strlen(d->path);
    int first = d->type == 4 ? 4 : (d->type == 1 || d->type == 3) ? 0 : 2;
    for (int k = 0; k < 6 && !d->mf; k++) {
        int i = (first + k) % 6;
        snprintf(d->mpath, sizeof d->mpath, "%.*s%s", (int)base, d->path, exts[i]);
        if (!d->ro) d->mf = fopen(d->mpath, "r+b");
        if (!d->mf) d->mf = fopen(d->mpath, "rb");
        if (d->mf) d->mk = kinds[i];
    }
    if (!d->mf) { d->mk = MK_NONE; return; }
    unsigned char h[24] = { 0 };
    size_t got = fread(h, 1, sizeof h, d->mf);
    fseek(d->mf, 0, SEEK_END);
    long sz = ftell(d->mf);
    if (d->mk == MK_FPT) { d->bsize = h[6] << 8 | h[7]; d->nextblk = be32(h); }
    else if (d->mk == MK_SMT) { d->bsize = h[4] | h[5] << 8; d->nextblk = le32(h); }
    else { d->bsize = (d->type == 0 || got < 22) ? 0 : (h[20] | h[21] << 8); d->nextblk = le32(h); }
    if (d->bsize <= 0) d->bsize = d->mk == MK_DBT ? 512 : d->mk == MK_SMT ? 32 : 64;
    uint32_t end = (uint32_t)((sz + d->bsize - 1) / d->bsize);
    if (d->nextblk < end) d->nextblk = end;
    if (d->type == 0 && d->mk != MK_DBT) d->type = d->mk == MK_FPT ? 1 : 4;
}

/* Reads the memo a field points to into d->buf; returns its length. */
static long memo_read(DBF *d, const Fld *f, const unsigned char *p)
{
    uint32_t blk = 0, len = 0;
    int i, blank = 1;
    for (i = 0; i < f->len; i++) if (p[i] != ' ' && p[i]) blank = 0;
    if (blank || !d->mf) return 0;
    if (f->len == 4) blk = le32(p);
    else if (d->type == 4 && f->len == 10) { len = le32(p + 2); blk = le32(p + 6); }
    else for (i = 0; i < f->len; i++) if (isdigit(p[i])) blk = blk * 10 + (p[i] - '0');
    if (!blk) return 0;
    fseek(d->mf, 0, SEEK_END);
    long sz = ftell(d->mf);
    long pos = (long)blk * d->bsize;
    if (pos >= sz || fseek(d->mf, pos, SEEK_SET)) return 0;
    if (d->mk == MK_FPT || (d->mk == MK_DBT && d->type != 0)) {
        unsigned char h[8];
        if (fread(h, 1, 8, d->mf) != 8) return 0;
        if (d->mk == MK_FPT) len = be32(h + 4);
        else if (h[0] == 0xFF && h[1] == 0xFF && h[2] == 0x08 && h[3] == 0x00) len = le32(h + 4) >= 8 ? le32(h + 4) - 8 : le32(h + 4);
        else fseek(d->mf, pos, SEEK_SET), len = 0xFFFFFFFFu;
    } else if (d->mk == MK_DBT) len = 0xFFFFFFFFu;
    if (len == 0xFFFFFFFFu) {           /* dBase III style: text up to 0x1A */
        size_t n = 0, got;
        for (;;) {
            if (!need(d, n + 512)) return 0;
            got = fread(d->buf + n, 1, 512, d->mf);
            char *e = memchr(d->buf + n, 0x1A, got);
            if (e) { n = e - d->buf; break; }
            n += got;
            if (got < 512) break;
        }
        d->buf[n] = 0;
        return (long)n;
    }
    if ((long)len > sz - pos || !need(d, len)) return 0;
    len = fread(d->buf, 1, len, d->mf);
    d->buf[len] = 0;
    return (long)len;
}

/* Writes a memo at the end of the memo file and stores its pointer in dst. */
static void memo_write(DBF *d, const Fld *f, const unsigned char *data, size_t n, unsigned char *dst)
{
    memset(dst, f->len == 4 ? 0 : ' ', f->len);
    if (!n || d->ro) return;
    if (!d->mf && !memo_create(d)) { if (d->mf) fclose(d->mf); d->mf = NULL; d->mk = MK_NONE; return; }
    unsigned char h[8];
    size_t hl = 0, tl = 0;
    if (d->mk == MK_FPT) { put_be32(h, f->type == 'M' ? 1 : f->type == 'P' ? 0 : 2); put_be32(h + 4, (uint32_t)n); hl = 8; }
    else if (d->mk == MK_DBT && d->type != 0) { h[0] = h[1] = 0xFF; h[2] = 8; h[3] = 0; put_le32(h + 4, (uint32_t)n + 8); hl = 8; }
    const unsigned char *tail = (const unsigned char *)(d->mk != MK_DBT ? "" : d->type == 0 ? "\x1A\x1A" : "\x1F\x1A");
    tl = strlen((const char *)tail);
    uint32_t blk = d->nextblk;
    size_t total = hl + n + tl, used = (total + d->bsize - 1) / d->bsize;
    if (fseek(d->mf, (long)blk * d->bsize, SEEK_SET)) return;
    fwrite(h, 1, hl, d->mf);
    fwrite(data, 1, n, d->mf);
    fwrite(tail, 1, tl, d->mf);
    for (size_t pad = used * d->bsize - total; pad; pad--) fputc(0, d->mf);
    d->nextblk += (uint32_t)used;
    memo_write_header(d, 0);
    if (f->len == 4) put_le32(dst, blk);
    else if (d->type == 4 && f->len == 10) { put_le16(dst, 1); put_le32(dst + 2, (uint32_t)n); put_le32(dst + 6, blk); }
    else { char t[24]; int k = snprintf(t, sizeof t, "%u", blk); if (k <= f->len) memcpy(dst + f->len - k, t, k); }
}

/* ---------- record buffer ---------- */

static int binary_t(const DBF *d, const Fld *f)
{
    char t = f->type;
    return t == 'I' || t == '+' || t == 'Y' || t == 'O' || t == 'T' || t == '@' || t == '0'
        || (t == 'B' && d->type == 3) || (is_memo_t(d, t) && f->len == 4);
}

static void blank_record(DBF *d)
{
    if (!d->rec) return;
    memset(d->rec, ' ', d->reclen);
    for (int i = 0; i < d->nfld; i++)
        if (binary_t(d, &d->fld[i])) memset(d->rec + d->fld[i].off, 0, d->fld[i].len);
}

static void put_field(DBF *d, Fld *f, const unsigned char *s, size_t n, double v)
{
    unsigned char *p = d->rec + f->off;
    int Y, M, D, h, mi, se, ok;
    char t[32];
    switch (f->type) {
    case 'N': case 'F':
        if (n && v == 0) { double w = to_num(d, (const char *)s, n, &ok); if (ok) v = w; }
        if (!n && v == 0) memset(p, ' ', f->len);
        else fmt_num(d, p, f->len, f->dec, v);
        return;
    case 'I': case '+':
        put_le32(p, (uint32_t)(int32_t)llround(v)); return;
    case 'Y': { int64_t c = llround(v * 10000.0); memcpy(p, &c, 8); return; }
    case 'O': memcpy(p, &v, 8); return;
    case 'L':
        if (n && s[0] && strchr("TtYyFfNn", s[0])) p[0] = toupper(s[0]);
        else if (n && (s[0] == '1' || s[0] == '0')) p[0] = s[0] == '1' ? 'T' : 'F';
        else p[0] = n ? (v != 0 ? 'T' : 'F') : ' ';
        return;
    case 'D':
        memset(p, ' ', f->len);
        if (parse_date(d, (const char *)s, n, &Y, &M, &D, &h, &mi, &se) && f->len >= 8) { sprintf(t, "%04d%02d%02d", Y, M, D); memcpy(p, t, 8); }
        return;
    case 'T': case '@':
        if (f->len == 8) {
            memset(p, 0, 8);
            if (parse_date(d, (const char *)s, n, &Y, &M, &D, &h, &mi, &se)) {
                put_le32(p, (uint32_t)(days_from_civil(Y, M, D) + 2440588));
                put_le32(p + 4, (uint32_t)((h * 3600 + mi * 60 + se) * 1000));
            }
            return;
        }
        break;
    default:
        if (f->type == 'B' && d->type == 3) { memcpy(p, &v, 8); return; }
        if (is_memo_t(d, f->type)) { memo_write(d, f, s, n, p); return; }
    }
    if (n > (size_t)f->len) n = f->len;
    memset(p, ' ', f->len);
    memcpy(p, s, n);
}

/* ---------- header ---------- */

static void free_table(DBF *d)
{
    if (d->f) fclose(d->f);
    if (d->mf) fclose(d->mf);
    free(d->hdr); free(d->rec);
    d->f = d->mf = NULL; d->hdr = d->rec = NULL;
    d->open = d->dirty = d->nrec = 0; d->cur = -1;
    d->mk = MK_NONE; d->usermask = 0;
}

static void stamp(DBF *d)
{
    time_t now = time(NULL);
    struct tm tm;
    localtime_r(&now, &tm);
    if (!(d->usermask & 2)) d->hdr[1] = tm.tm_year;
    if (!(d->usermask & 4)) d->hdr[2] = tm.tm_mon + 1;
    if (!(d->usermask & 8)) d->hdr[3] = tm.tm_mday;
}

static int write_header(DBF *d)
{
    put_le32(d->hdr + 4, (uint32_t)d->nrec);
    return !fseek(d->f, 0, SEEK_SET) && fwrite(d->hdr, 1, d->hdrlen, d->f) == (size_t)d->hdrlen && !fflush(d->f);
}

/* ---------- exports ---------- */

void *cdbfapiCreate(void)
{
    DBF *d = calloc(1, sizeof *d);
    if (!d) return NULL;
    d->cur = -1;
    strcpy(d->datefmt, "asis");
    d->delim = '.';
    d->cloc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    return d;
}

void closeDBFfile(DBF *d)
{
    if (!d || !d->open) return;
    if (d->dirty && !d->ro) { stamp(d); write_header(d); }
    free_table(d);
}

void cdbfapiRelease(DBF *d)
{
    if (!d) return;
    closeDBFfile(d);
    free(d->fld); free(d->buf);
    if (d->cloc) freelocale(d->cloc);
    free(d);
}

void initLibrary(DBF *d, int mode, const char *path) { (void)d; (void)mode; (void)path; }

int openDBFfile(DBF *d, const char *path)
{
    unsigned char h[32];
    if (!d || !path || !*path) return 0;
    closeDBFfile(d);
    snprintf(d->path, sizeof d->path, "%s", path);
    d->ro = 0;
    d->f = fopen(d->path, "r+b");
    if (!d->f) { d->ro = 1; d->f = fopen(d->path, "rb"); }
    if (!d->f) return 0;
    if (fread(h, 1, 32, d->f) != 32) goto bad;
    d->type = type_of_version(h[0]);
    d->hdrlen = h[8] | h[9] << 8;
    d->reclen = h[10] | h[11] << 8;
    if (d->hdrlen < 33 || d->reclen < 1) goto bad;
    d->hdr = malloc(d->hdrlen);
    d->rec = malloc(d->reclen);
    if (!d->hdr || !d->rec || fseek(d->f, 0, SEEK_SET) || fread(d->hdr, 1, d->hdrlen, d->f) != (size_t)d->hdrlen) goto bad;
    int l7 = d->type == 7, ds = l7 ? 48 : 32, off = 1;
    d->nfld = 0;
    memset(d->driver, 0, sizeof d->driver);
    if (l7 && d->hdrlen >= 64) memcpy(d->driver, d->hdr + 32, 32);
    for (int p = l7 ? 68 : 32; p + ds <= d->hdrlen && d->hdr[p] != 0x0D; p += ds) {
        const unsigned char *q = d->hdr + p;
        Fld f;
        memset(&f, 0, sizeof f);
        memcpy(f.name, q, l7 ? 32 : 11);
        f.type = toupper(q[l7 ? 32 : 11]);
        f.len = q[l7 ? 33 : 16];
        f.dec = q[l7 ? 34 : 17];
        if (f.type == 'C' && !l7) f.len |= f.dec << 8, f.dec = 0;
        f.off = off;
        off += f.len;
        if (d->type == 3 && (q[18] & 1)) continue;      /* VFP system field (_NullFlags) */
        if (d->nfld == d->cap) {
            Fld *n = realloc(d->fld, (d->cap = d->cap ? d->cap * 2 : 32) * sizeof *n);
            if (!n) goto bad;
            d->fld = n;
        }
        d->fld[d->nfld++] = f;
    }
    if (off > d->reclen) goto bad;
    d->nrec = (int)le32(d->hdr + 4);
    fseek(d->f, 0, SEEK_END);
    long avail = (ftell(d->f) - d->hdrlen) / d->reclen;
    if (d->nrec < 0 || d->nrec > avail) d->nrec = (int)(avail < 0 ? 0 : avail);
    for (int i = 0; i < d->nfld; i++) if (is_memo_t(d, d->fld[i].type)) { memo_open(d); break; }
    d->open = 1;
    blank_record(d);
    return 1;
bad:
    free_table(d);
    d->nfld = 0;
    return 0;
}

int recCount(DBF *d) { return d && d->open ? d->nrec : 0; }
int fieldCount(DBF *d) { return d ? d->nfld : 0; }
int fileType(DBF *d) { return d ? d->type : 0; }

int readRecord(DBF *d, int recno)
{
    if (!d || !d->open || recno < 0 || recno >= d->nrec) return 0;
    if (fseek(d->f, d->hdrlen + (long)recno * d->reclen, SEEK_SET) || fread(d->rec, 1, d->reclen, d->f) != (size_t)d->reclen) {
        blank_record(d);
        d->cur = -1;
        return 0;
    }
    d->cur = recno;
    return 1;
}

int indexOfField(DBF *d, const unsigned char *name)
{
    size_t n = arrlen(name, 64);
    while (n && name[n - 1] == ' ') n--;
    for (int i = 0; d && i < d->nfld; i++)
        if (strlen(d->fld[i].name) == n && !strncasecmp(d->fld[i].name, (const char *)name, n)) return i;
    return -1;
}

int getData(DBF *d, int fno, char **out)
{
    static char empty[1];
    Fld *f = field(d, fno);
    *out = empty;
    if (!f || !d->rec || !need(d, f->len + 64)) return 0;
    const unsigned char *p = d->rec + f->off;
    char *o = d->buf;
    int n = 0, i, Y, M, D;
    switch (f->type) {
    case 'N': case 'F':
        for (i = 0; i < f->len && p[i] == ' '; i++);
        n = f->len - i;
        memcpy(o, p + i, n);
        while (n && (o[n - 1] == ' ' || !o[n - 1])) n--;
        break;
    case 'I': case '+': n = sprintf(o, "%d", (int32_t)le32(p)); break;
    case 'Y': case 'O': {
        locale_t old = uselocale(d->cloc);
        if (f->type == 'Y') { int64_t c; memcpy(&c, p, 8); n = sprintf(o, "%.4f", c / 10000.0); }
        else { double v; memcpy(&v, p, 8); n = sprintf(o, "%.15g", v); }
        uselocale(old);
        break;
    }
    case 'L': if (strchr("TtYyFfNn", p[0]) && p[0]) o[n++] = toupper(p[0]); break;
    case 'D':
        for (i = 0; i < 8 && i < f->len && isdigit(p[i]); i++);
        if (i == 8) {
            Y = num_at((const char *)p, 4); M = num_at((const char *)p + 4, 2); D = num_at((const char *)p + 6, 2);
            if (valid_date(Y, M, D)) n = fmt_date(d, o, Y, M, D);
        }
        break;
    case 'T': case '@':
        if (f->len == 8) {
            uint32_t jd = le32(p), ms = le32(p + 4);
            if (jd && !(jd == 0x20202020u)) {
                civil_from_days((long)jd - 2440588, &Y, &M, &D);
                unsigned s = ms / 1000;
                n = fmt_date(d, o, Y, M, D);
                n += sprintf(o + n, d->datefmt[0] == 'a' ? "%02u%02u%02u" : " %02u:%02u:%02u", s / 3600 % 24, s / 60 % 60, s % 60);
            }
            break;
        }
        goto text;
    case '0': break;
    default:
        if (f->type == 'B' && d->type == 3) {
            double v; memcpy(&v, p, 8);
            locale_t old = uselocale(d->cloc);
            n = sprintf(o, "%.15g", v);
            uselocale(old);
            break;
        }
        if (is_memo_t(d, f->type)) { n = (int)memo_read(d, f, p); o = d->buf; break; }
    text:
        n = f->len;
        memcpy(o, p, n);
        while (n && (o[n - 1] == ' ' || !o[n - 1])) n--;
        if (f->type == 'V') { o[n] = 0; *out = o; return n + 1; }   /* the wrapper drops one byte for 'V' */
    }
    o[n] = 0;
    *out = o;
    return n;
}

double getValue(DBF *d, int fno)
{
    char *s;
    Fld *f = field(d, fno);
    if (!f || !d->rec) return 0;
    const unsigned char *p = d->rec + f->off;
    double v;
    switch (f->type) {
    case 'I': case '+': return (int32_t)le32(p);
    case 'Y': { int64_t c; memcpy(&c, p, 8); return c / 10000.0; }
    case 'O': memcpy(&v, p, 8); return v;
    case 'L': return p[0] && strchr("TtYy", p[0]) ? 1 : 0;
    case 'B': if (d->type == 3) { memcpy(&v, p, 8); return v; }
    }
    if (f->type == 'D') { s = (char *)p; return to_num(d, s, 8, NULL); }
    int n = getData(d, fno, &s);
    return to_num(d, s, n, NULL);
}

int getMemoBuf(DBF *d, int fno, char **out) { return getData(d, fno, out); }

int isMemoField(DBF *d, int fno) { Fld *f = field(d, fno); return f && is_memo_t(d, f->type); }
int isNumericField(DBF *d, int fno) { Fld *f = field(d, fno); return f && is_num_t(d, f->type); }
int isCurrentDeleted(DBF *d) { return d && d->rec && d->rec[0] == '*'; }

int isDeleted(DBF *d, int recno)
{
    int c;
    if (!d || !d->open || recno < 0 || recno >= d->nrec) return 0;
    if (fseek(d->f, d->hdrlen + (long)recno * d->reclen, SEEK_SET) || (c = fgetc(d->f)) == EOF) return 0;
    return c == '*';
}

int markAsDeleted(DBF *d, int recno)
{
    if (!d || !d->open || d->ro || recno < 0 || recno >= d->nrec) return 0;
    if (fseek(d->f, d->hdrlen + (long)recno * d->reclen, SEEK_SET) || fputc('*', d->f) == EOF) return 0;
    fflush(d->f);
    if (recno == d->cur) d->rec[0] = '*';
    d->dirty = 1;
    return 1;
}

int clearRecord(DBF *d)
{
    if (!d || !d->rec) return 0;
    blank_record(d);
    return 1;
}

void setField(DBF *d, int fno, const unsigned char *data, double value)
{
    Fld *f = field(d, fno);
    if (!f || !d->rec) return;
    size_t cap = is_memo_t(d, f->type) ? ((size_t)1 << 30) : (size_t)f->len + 64;
    put_field(d, f, data, data ? arrlen(data, cap) : 0, value);
}

void setMemoData(DBF *d, int fno, const unsigned char *data, int len)
{
    Fld *f = field(d, fno);
    if (!f || !d->rec) return;
    if (len < 0 || !data) len = 0;
    if (is_memo_t(d, f->type)) memo_write(d, f, data, (size_t)len, d->rec + f->off);
    else put_field(d, f, data, (size_t)len, 0);
}

int appendRecord(DBF *d, int overwriteEndMarker)
{
    (void)overwriteEndMarker;
    if (!d || !d->open || d->ro) return 0;
    long pos = d->hdrlen + (long)d->nrec * d->reclen;
    if (fseek(d->f, pos, SEEK_SET) || fwrite(d->rec, 1, d->reclen, d->f) != (size_t)d->reclen || fputc(0x1A, d->f) == EOF)
        return 0;
    fflush(d->f);
    d->cur = d->nrec++;
    d->dirty = 1;
    blank_record(d);
    return 1;
}

char *driverName(DBF *d) { static char e[1]; return d ? d->driver : e; }
char *fieldName(DBF *d, int fno) { static char e[1]; Fld *f = field(d, fno); return f ? f->name : e; }
char fieldType(DBF *d, int fno) { Fld *f = field(d, fno); return f ? f->type : 0; }
int fieldLength(DBF *d, int fno) { Fld *f = field(d, fno); return f ? f->len : 0; }
int fieldDecimal(DBF *d, int fno) { Fld *f = field(d, fno); return f ? f->dec : 0; }

int prepareNewTableX(DBF *d, int type, int blockSize, const char *driver)
{
    if (!d) return 0;
    closeDBFfile(d);
    int ok = (type >= 0 && type <= 4) || type == 7;
    d->type = ok ? type : 0;
    d->nfld = 0;
    d->newbs = blockSize;
    snprintf(d->driver, sizeof d->driver, "%s", driver ? driver : "");
    return ok;
}

int prepareNewTable(DBF *d, int type) { return prepareNewTableX(d, type, 0, ""); }

void addFieldX(DBF *d, const char *name, char type, int len, int dec)
{
    if (!d || d->open || !name || !*name) return;
    Fld f;
    memset(&f, 0, sizeof f);
    snprintf(f.name, d->type == 7 ? 32 : 11, "%s", name);
    f.type = toupper((unsigned char)type);
    f.len = len;
    f.dec = dec < 0 ? 0 : dec;
    switch (f.type) {
    case 'D': f.len = 8; f.dec = 0; break;
    case 'L': f.len = 1; f.dec = 0; break;
    case 'I': case '+': f.len = 4; f.dec = 0; break;
    case 'Y': case 'O': case 'T': case '@': f.len = 8; f.dec = f.type == 'Y' ? 4 : 0; break;
    case 'N': case 'F':
        if (f.len < 1) f.len = 10;
        if (f.len > 32) f.len = 32;
        if (f.dec && f.dec > f.len - 2) f.dec = f.len > 2 ? f.len - 2 : 0;
        break;
    default:
        if (f.type == 'B' && d->type == 3) { f.len = 8; break; }
        if (is_memo_t(d, f.type)) { f.len = d->type == 3 ? 4 : 10; f.dec = 0; break; }
        f.dec = 0;
        if (f.len < 1) f.len = 1;
        if (f.len > (d->type == 7 ? 255 : 65535)) f.len = d->type == 7 ? 255 : 65535;
    }
    if (d->nfld == d->cap) {
        Fld *n = realloc(d->fld, (d->cap = d->cap ? d->cap * 2 : 32) * sizeof *n);
        if (!n) return;
        d->fld = n;
    }
    d->fld[d->nfld++] = f;
}

void addField(DBF *d, const char *name, char type, int len) { addFieldX(d, name, type, len, 0); }

int createTable(DBF *d, const char *path)
{
    if (!d || !path || !*path || d->nfld == 0) return 0;
    closeDBFfile(d);
    int l7 = d->type == 7, vfp = d->type == 3, ds = l7 ? 48 : 32, memo = 0, off = 1;
    for (int i = 0; i < d->nfld; i++) {
        d->fld[i].off = off;
        off += d->fld[i].len;
        memo |= is_memo_t(d, d->fld[i].type);
    }
    if (off > 65535) return 0;
    snprintf(d->path, sizeof d->path, "%s", path);
    d->reclen = off;
    d->hdrlen = (l7 ? 68 : 32) + ds * d->nfld + 1 + (vfp ? 263 : 0);
    d->hdr = calloc(1, d->hdrlen);
    d->f = fopen(path, "w+b");
    if (!d->hdr || !d->f) { free_table(d); return 0; }
    static const unsigned char ver[8][2] = { { 0x03, 0x83 }, { 0x03, 0xF5 }, { 0x03, 0x8B }, { 0x30, 0x30 }, { 0x03, 0xE5 }, { 0 }, { 0 }, { 0x04, 0x8C } };
    unsigned char *h = d->hdr;
    h[0] = ver[d->type][memo];
    put_le16(h + 8, d->hdrlen);
    put_le16(h + 10, d->reclen);
    if (vfp && memo) h[28] = 0x02;
    if (l7) memcpy(h + 32, d->driver, strlen(d->driver));
    for (int i = 0; i < d->nfld; i++) {
        unsigned char *q = h + (l7 ? 68 : 32) + ds * i;
        Fld *f = &d->fld[i];
        memcpy(q, f->name, strlen(f->name));
        if (l7) {
            q[32] = f->type; q[33] = f->len; q[34] = f->dec;
            if (f->type == '+') put_le32(q + 40, 1);
        } else {
            q[11] = f->type;
            if (d->type == 1 || vfp) put_le32(q + 12, f->off);
            q[16] = f->len;
            q[17] = f->type == 'C' ? f->len >> 8 : f->dec;
            if (vfp && (f->type == 'G' || f->type == 'W' || f->type == 'Q')) q[18] = 0x04;
            if (f->type == '+') { put_le32(q + 19, 1); q[23] = 1; }
        }
    }
    h[d->hdrlen - 1 - (vfp ? 263 : 0)] = 0x0D;
    stamp(d);
    d->nrec = 0;
    int ok = write_header(d) && fputc(0x1A, d->f) != EOF && fflush(d->f) == 0;
    if (ok && memo) ok = memo_create(d);
    free_table(d);
    return ok;
}

void setEncoding(DBF *d, int encoding) { if (d) d->encoding = encoding; }

void setDateFormat(DBF *d, const char *fmt)
{
    if (!d || !fmt) return;
    if (!strncasecmp(fmt, "dmy", 3)) strcpy(d->datefmt, "dmy");
    else if (!strncasecmp(fmt, "mdy", 3)) strcpy(d->datefmt, "mdy");
    else if (!strncasecmp(fmt, "ymd", 3)) strcpy(d->datefmt, "ymd");
    else strcpy(d->datefmt, "asis");
}

void setDateDelimiter(DBF *d, char delim) { if (d) d->delim = delim; }

unsigned char getByte(DBF *d, int pos)
{
    return d && d->hdr && pos >= 0 && pos < d->hdrlen ? d->hdr[pos] : 0;
}

void setByte(DBF *d, int pos, unsigned char value)
{
    if (!d || !d->hdr || d->ro || pos < 0 || pos >= d->hdrlen) return;
    d->hdr[pos] = value;
    if (pos < 32) d->usermask |= 1u << pos;
    d->dirty = 1;
}
