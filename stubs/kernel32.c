/*
 * Stand-in for the Windows INI-file calls of kernel32, written for this project. IniIO.IniFile
 * imports them from "kernel32"; under Mono on Linux that loads libkernel32.so from the program's
 * folder. Only the three functions IniFile declares are here:
 *   GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileSection.
 * They follow the Windows behaviour: section and key names compare case-insensitively, blanks
 * around names and values are ignored, a value in matching quotes loses them, a NULL key in
 * WritePrivateProfileString deletes the section and a NULL value deletes the key, and the file,
 * section and key are created when missing. Strings are plain char* (ANSI); the file is rewritten
 * whole on each change and keeps CRLF line ends if it had them.
 *
 * Build: gcc -shared -fPIC -O2 -o libkernel32.so stubs/kernel32.c
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct {
    char **line; /* lines without their line ends */
    int count;
    int crlf;
} Ini;

/* Reads the file into lines; a missing file gives an empty Ini. */
static void ini_load(const char *path, Ini *ini)
{
    struct stat st;
    FILE *f;
    char *text, *p;
    size_t n;
    ini->line = NULL;
    ini->count = 0;
    ini->crlf = 0;
    if (stat(path, &st) != 0 || !S_ISREG(st.st_mode) || !(f = fopen(path, "rb"))) return;
    n = (size_t)st.st_size;
    text = malloc(n + 1);
    n = fread(text, 1, n, f);
    text[n] = 0;
    fclose(f);
    ini->line = malloc(sizeof(char *) * (n + 1));
    for (p = text; *p; ) {
        char *end = strchr(p, '\n');
        size_t len = end ? (size_t)(end - p) : strlen(p);
        if (len > 0 && p[len - 1] == '\r') { len--; ini->crlf = 1; }
        ini->line[ini->count] = malloc(len + 1);
        memcpy(ini->line[ini->count], p, len);
        ini->line[ini->count++][len] = 0;
        if (!end) break;
        p = end + 1;
    }
    free(text);
}

static int ini_save(const char *path, Ini *ini)
{
    FILE *f = fopen(path, "wb");
    int i, ok;
    if (!f) return 0;
    for (i = 0; i < ini->count; i++) {
        fputs(ini->line[i], f);
        fputs(ini->crlf ? "\r\n" : "\n", f);
    }
    ok = !ferror(f);
    return fclose(f) == 0 && ok;
}

static void ini_free(Ini *ini)
{
    int i;
    for (i = 0; i < ini->count; i++) free(ini->line[i]);
    free(ini->line);
}

static void ini_remove(Ini *ini, int from, int to)
{
    int i;
    for (i = from; i < to; i++) free(ini->line[i]);
    memmove(ini->line + from, ini->line + to, sizeof(char *) * (ini->count - to));
    ini->count -= to - from;
}

static void ini_insert(Ini *ini, int at, char *text)
{
    ini->line = realloc(ini->line, sizeof(char *) * (ini->count + 1));
    memmove(ini->line + at + 1, ini->line + at, sizeof(char *) * (ini->count - at));
    ini->line[at] = text;
    ini->count++;
}

static const char *skip_blanks(const char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    return s;
}

/* Length of s[0..len) without trailing blanks. */
static size_t trim_end(const char *s, size_t len)
{
    while (len > 0 && isspace((unsigned char)s[len - 1])) len--;
    return len;
}

static int same_name(const char *name, const char *s, size_t len)
{
    return name && strlen(name) == len && strncasecmp(name, s, len) == 0;
}

/* If line is "[name]", gives the name's start and length. */
static int section_name(const char *line, const char **name, size_t *len)
{
    const char *p = skip_blanks(line), *end;
    if (*p != '[') return 0;
    p = skip_blanks(p + 1);
    end = strchr(p, ']');
    *name = p;
    *len = trim_end(p, end ? (size_t)(end - p) : strlen(p));
    return 1;
}

/* If line is "key=value" (not a section or a ';' comment), gives both parts, trimmed. */
static int key_value(const char *line, const char **key, size_t *klen, const char **value, size_t *vlen)
{
    const char *p = skip_blanks(line), *eq;
    if (*p == 0 || *p == '[' || *p == ';') return 0;
    eq = strchr(p, '=');
    *key = p;
    *klen = trim_end(p, eq ? (size_t)(eq - p) : strlen(p));
    *value = eq ? skip_blanks(eq + 1) : p + strlen(p);
    *vlen = trim_end(*value, strlen(*value));
    return 1;
}

/* Line index of the section header, or -1; *end gets the index of the next header. */
static int find_section(Ini *ini, const char *section, int *end)
{
    const char *name;
    size_t len;
    int i, at = -1;
    for (i = 0; i < ini->count; i++) {
        if (!section_name(ini->line[i], &name, &len)) continue;
        if (at >= 0) break;
        if (same_name(section, name, len)) at = i;
    }
    *end = i;
    return at;
}

static int find_key(Ini *ini, int from, int to, const char *key)
{
    const char *k, *v;
    size_t klen, vlen;
    int i;
    for (i = from; i < to; i++) {
        if (key_value(ini->line[i], &k, &klen, &v, &vlen) && same_name(key, k, klen)) return i;
    }
    return -1;
}

/* Fills buf with NUL-terminated strings and a final NUL; on overflow the list is cut and
   size - 2 returned, as Windows does. */
typedef struct { char *buf; int size; int pos; int full; } List;

static void list_add(List *l, const char *s, size_t len)
{
    if (l->full) return;
    if (l->pos + (int)len + 2 > l->size) {
        int room = l->size - 2 - l->pos;
        if (room > 0) memcpy(l->buf + l->pos, s, room);
        if (l->size >= 2) { l->buf[l->size - 2] = 0; l->buf[l->size - 1] = 0; }
        else l->buf[0] = 0;
        l->full = 1;
        return;
    }
    memcpy(l->buf + l->pos, s, len);
    l->pos += (int)len;
    l->buf[l->pos++] = 0;
}

static int list_end(List *l)
{
    if (l->full) return l->size >= 2 ? l->size - 2 : 0;
    l->buf[l->pos] = 0;
    if (l->pos == 0 && l->size >= 2) l->buf[1] = 0;
    return l->pos;
}

/* With section NULL lists the section names, with key NULL the section's keys; otherwise copies
   the value (or def when missing) and returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buf, int size, const char *path)
{
    Ini ini;
    const char *s, *v;
    size_t len, vlen;
    int i, at, end, n;
    if (!buf || size <= 0) return 0;
    ini_load(path, &ini);
    if (!section || !key) {
        List l = { buf, size, 0, 0 };
        if (!section) {
            for (i = 0; i < ini.count; i++)
                if (section_name(ini.line[i], &s, &len)) list_add(&l, s, len);
        } else if ((at = find_section(&ini, section, &end)) >= 0) {
            for (i = at + 1; i < end; i++)
                if (key_value(ini.line[i], &s, &len, &v, &vlen)) list_add(&l, s, len);
        }
        n = list_end(&l);
        ini_free(&ini);
        return n;
    }
    at = find_section(&ini, section, &end);
    i = at >= 0 ? find_key(&ini, at + 1, end, key) : -1;
    if (i >= 0) {
        key_value(ini.line[i], &s, &len, &v, &vlen);
        if (vlen >= 2 && (v[0] == '"' || v[0] == '\'') && v[vlen - 1] == v[0]) { v++; vlen -= 2; }
    } else {
        v = def ? def : "";
        vlen = trim_end(v, strlen(v));
    }
    n = (int)vlen < size - 1 ? (int)vlen : size - 1;
    memcpy(buf, v, n);
    buf[n] = 0;
    ini_free(&ini);
    return n;
}

/* Returns nonzero on success. NULL key deletes the section, NULL value deletes the key. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Ini ini;
    int at, end, i, ok = 1;
    char *line;
    if (!section || !path) return 0;
    ini_load(path, &ini);
    at = find_section(&ini, section, &end);
    if (!key) {
        if (at >= 0) { ini_remove(&ini, at, end); ok = ini_save(path, &ini); }
    } else if (!value) {
        i = at >= 0 ? find_key(&ini, at + 1, end, key) : -1;
        if (i >= 0) { ini_remove(&ini, i, i + 1); ok = ini_save(path, &ini); }
    } else {
        line = malloc(strlen(key) + strlen(value) + 2);
        sprintf(line, "%s=%s", key, value);
        if (at < 0) {
            char *head = malloc(strlen(section) + 3);
            sprintf(head, "[%s]", section);
            ini_insert(&ini, ini.count, head);
            ini_insert(&ini, ini.count, line);
        } else if ((i = find_key(&ini, at + 1, end, key)) >= 0) {
            /* the key keeps its spelling in the file; only the value changes */
            const char *k, *v;
            size_t klen, vlen;
            key_value(ini.line[i], &k, &klen, &v, &vlen);
            memcpy(line, k, klen);
            free(ini.line[i]);
            ini.line[i] = line;
        } else {
            /* after the section's last non-blank line */
            for (i = end; i > at + 1 && *skip_blanks(ini.line[i - 1]) == 0; i--) ;
            ini_insert(&ini, i, line);
        }
        ok = ini_save(path, &ini);
    }
    ini_free(&ini);
    return ok;
}

/* The section's lines as "key=value" strings, each NUL-terminated, with a final NUL. */
int GetPrivateProfileSection(const char *section, char *buf, int size, const char *path)
{
    Ini ini;
    List l = { buf, size, 0, 0 };
    const char *k, *v;
    size_t klen, vlen;
    int at, end, i, n;
    if (!buf || size <= 0) return 0;
    ini_load(path, &ini);
    at = find_section(&ini, section, &end);
    for (i = at + 1; at >= 0 && i < end; i++) {
        if (key_value(ini.line[i], &k, &klen, &v, &vlen)) {
            list_add(&l, k, (size_t)(v + vlen - k));
        }
    }
    n = list_end(&l);
    ini_free(&ini);
    return n;
}
