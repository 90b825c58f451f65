/*
 * Stand-in for the Windows INI-file calls of kernel32, written for this project. IniIO.IniFile
 * imports them from "kernel32"; under Mono on Linux that loads libkernel32.so from the program's
 * folder. Only the three functions IniFile declares are here:
 *   GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileSection.
 * Section and key names compare case-insensitively and blanks around names and values are
 * ignored. In WritePrivateProfileString a NULL key deletes the section and a NULL value deletes
 * the key; the file, section and key are created when missing. Strings are plain char*; the file
 * is rewritten whole on each change, new lines ending in "\n".
 *
 * Build: gcc -shared -fPIC -O2 -o libkernel32.so stubs/kernel32.c
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { const char *s; int n; } Span;

/* The whole file as one string; a missing file gives "". */
static char *load(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text = NULL;
    size_t n = 0, got;
    do {
        text = realloc(text, n + 4097);
        got = f ? fread(text + n, 1, 4096, f) : 0;
        n += got;
    } while (got > 0);
    text[n] = 0;
    if (f) fclose(f);
    return text;
}

static Span trim(const char *s, int n)
{
    Span t;
    while (n > 0 && isspace((unsigned char)*s)) { s++; n--; }
    while (n > 0 && isspace((unsigned char)s[n - 1])) n--;
    t.s = s;
    t.n = n;
    return t;
}

static int same(const char *name, Span s)
{
    return strlen(name) == (size_t)s.n && strncasecmp(name, s.s, s.n) == 0;
}

/* Parses line[0..n): 1 for "[name]" (name in *a), 2 for "key=value" (key in *a, value in *b),
   0 for anything else, such as blank lines and ';' comments. */
static int parse(const char *line, int n, Span *a, Span *b)
{
    Span t = trim(line, n);
    const char *p;
    if (t.n > 0 && t.s[0] == '[') {
        p = memchr(t.s, ']', t.n);
        *a = trim(t.s + 1, p ? (int)(p - t.s) - 1 : t.n - 1);
        return 1;
    }
    if (t.n == 0 || t.s[0] == ';' || !(p = memchr(t.s, '=', t.n))) return 0;
    *a = trim(t.s, (int)(p - t.s));
    *b = trim(p + 1, (int)(t.s + t.n - p) - 1);
    return 2;
}

/* Copies the key's value, or def when it is missing, cut to size - 1 characters; returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buf, int size, const char *path)
{
    char *text = load(path), *line, *next;
    Span a, b, v;
    int in = 0, n, k;
    v.s = def ? def : "";
    v.n = (int)strlen(v.s);
    for (line = text; *line; line = next) {
        n = (int)strcspn(line, "\n");
        next = line + n + (line[n] == '\n');
        k = parse(line, n, &a, &b);
        if (k == 1) in = same(section, a);
        else if (k == 2 && in && same(key, a)) { v = b; break; }
    }
    n = v.n < size - 1 ? v.n : size - 1;
    memcpy(buf, v.s, n);
    buf[n] = 0;
    free(text);
    return n;
}

/* Returns nonzero on success. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = load(path), *line, *next;
    FILE *f = fopen(path, "wb");
    Span a, b;
    int in = 0, done = !key || !value, n, k, ok;
    if (!f) { free(text); return 0; }
    for (line = text; *line; line = next) {
        n = (int)strcspn(line, "\n");
        next = line + n + (line[n] == '\n');
        k = parse(line, n, &a, &b);
        if (k == 1) {
            /* a new key goes at the end of its section */
            if (in && !done) { fprintf(f, "%s=%s\n", key, value); done = 1; }
            in = same(section, a);
        }
        /* the section being deleted, or the key's old line */
        if (in && (!key || (k == 2 && same(key, a)))) {
            if (!done) { fprintf(f, "%s=%s\n", key, value); done = 1; }
            continue;
        }
        fwrite(line, 1, n, f);
        fputc('\n', f);
    }
    if (!done) {
        if (!in) fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, value);
    }
    ok = !ferror(f);
    free(text);
    return fclose(f) == 0 && ok;
}

/* The section's "key=value" lines, each NUL-terminated, then a final NUL. When they do not fit,
   the list is cut, ends in two NULs and size - 2 is returned, as on Windows. */
int GetPrivateProfileSection(const char *section, char *buf, int size, const char *path)
{
    char *text = load(path), *line, *next;
    Span a, b;
    int in = 0, pos = 0, n, k, len;
    for (line = text; *line; line = next) {
        n = (int)strcspn(line, "\n");
        next = line + n + (line[n] == '\n');
        k = parse(line, n, &a, &b);
        if (k == 1) in = same(section, a);
        if (k != 2 || !in) continue;
        len = (int)(b.s + b.n - a.s);
        if (pos + len + 2 > size) {
            memcpy(buf + pos, a.s, size - 2 - pos);
            buf[size - 2] = buf[size - 1] = 0;
            free(text);
            return size - 2;
        }
        memcpy(buf + pos, a.s, len);
        pos += len;
        buf[pos++] = 0;
    }
    buf[pos] = 0;
    free(text);
    return pos;
}
