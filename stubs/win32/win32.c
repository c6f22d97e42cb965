/*
 * Stand-in for the Windows API functions that Win32API (004) declares and the jobs call:
 *   kernel32 GetPrivateProfileString / WritePrivateProfileString - a real INI file reader and writer
 *   user32   GetForegroundWindow / SetForegroundWindow           - no window manager here: plain answers
 * Mono maps "kernel32" and "user32.dll" to this library through Obnovik.PCPlugin.Util.dll.config.
 * Strings arrive as UTF-8. Section and key names are case-insensitive; a missing key gives the default;
 * writing creates the file and the section; a null key deletes the section, a null value the key.
 * Readers take a shared and writers an exclusive flock on the file, so threads and processes that write
 * the same INI are serialised.
 */
#include <ctype.h>
#include <stdio.h>
#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

/* The code builds paths with backslashes (MONO_IOMAP does not reach native calls). */
static char *unix_path(const char *file)
{
    char *p = strdup(file), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *read_all(int fd)
{
    struct stat st;
    char *buf;
    ssize_t n, got = 0;
    if (fstat(fd, &st) != 0)
        return NULL;
    buf = malloc(st.st_size + 1);
    lseek(fd, 0, SEEK_SET);
    while (got < st.st_size && (n = read(fd, buf + got, st.st_size - got)) > 0)
        got += n;
    buf[got] = 0;
    return buf;
}

/* Trims a [start, end) range in place. */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s))
        (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/*
 * Walks the lines of text. Returns the line range of the section header (*sec_*), of the key line
 * (*key_*, NULL if absent) and where the section ends (*sec_end: start of next header or end of text).
 */
static void find(const char *text, const char *section, const char *key,
                 const char **sec_start, const char **sec_end, const char **key_start, const char **key_end)
{
    const char *line = text, *next, *s, *e, *eq;
    int in = 0;
    *sec_start = *sec_end = *key_start = *key_end = NULL;
    for (; *line; line = next) {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        s = line;
        e = next;
        trim(&s, &e);
        if (s < e && *s == '[') {
            if (in) {
                *sec_end = line;
                return;
            }
            eq = memchr(s, ']', e - s);
            if (eq) {
                s++;
                trim(&s, &eq);
                if (same(s, eq, section)) {
                    in = 1;
                    *sec_start = line;
                }
            }
        } else if (in && key && !*key_start && (eq = memchr(s, '=', e - s))) {
            const char *ke = eq;
            trim(&s, &ke);
            if (same(s, ke, key)) {
                *key_start = line;
                *key_end = next;
            }
        }
    }
    if (in)
        *sec_end = line;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    const char *val = def ? def : "", *ve, *ss, *se, *ks, *ke;
    char *path = unix_path(file), *text = NULL;
    int fd = open(path, O_RDONLY), n;
    free(path);
    n = strlen(val);
    if (fd >= 0 && section && key) {
        flock(fd, LOCK_SH);
        text = read_all(fd);
        flock(fd, LOCK_UN);
        find(text, section, key, &ss, &se, &ks, &ke);
        if (ks) {
            val = memchr(ks, '=', ke - ks) + 1;
            ve = ke;
            trim(&val, &ve);
            n = ve - val;
        }
    }
    if (size <= 0) {
        n = 0;
    } else {
        if (n > size - 1)
            n = size - 1;
        while (n > 0 && ((unsigned char)val[n] & 0xC0) == 0x80)
            n--; /* do not cut a UTF-8 character */
        memcpy(ret, val, n);
        ret[n] = 0;
    }
    if (fd >= 0)
        close(fd);
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    const char *ss, *se, *ks, *ke, *from, *to;
    char *path = unix_path(file), *text, *out;
    size_t len, add;
    int ok;
    int fd = section ? open(path, O_RDWR | O_CREAT, 0644) : -1;
    free(path);
    if (fd < 0)
        return 0;
    flock(fd, LOCK_EX);
    text = read_all(fd);
    len = strlen(text);
    find(text, section, key, &ss, &se, &ks, &ke);
    add = strlen(section) + (key ? strlen(key) : 0) + (value ? strlen(value) : 0) + 8;
    out = malloc(len + add);
    if (!key) {                       /* delete the section */
        from = ss ? ss : text + len;
        to = ss ? se : text + len;
        out[0] = 0;
    } else if (ks) {                  /* replace or delete the key line */
        from = ks;
        to = ke;
        if (value)
            sprintf(out, "%s=%s\n", key, value);
        else
            out[0] = 0;
    } else if (!value) {              /* nothing to delete */
        from = to = text + len;
        out[0] = 0;
    } else if (ss) {                  /* new key at the end of the section */
        from = to = se;
        while (from - 1 > ss && from[-1] == '\n' && from[-2] == '\n')
            from--, to--;             /* before the blank lines that end it */
        sprintf(out, "%s%s=%s\n", from[-1] == '\n' ? "" : "\n", key, value);
    } else {                          /* new section at the end of the file */
        from = to = text + len;
        sprintf(out, "%s[%s]\n%s=%s\n", len && text[len - 1] != '\n' ? "\n" : "", section, key, value);
    }
    {
        size_t head = from - text, mid = strlen(out), tail = text + len - to;
        char *all = malloc(head + mid + tail + 1);
        memcpy(all, text, head);
        memcpy(all + head, out, mid);
        memcpy(all + head + mid, to, tail);
        lseek(fd, 0, SEEK_SET);
        len = head + mid + tail;
        ok = ftruncate(fd, 0) == 0 && write(fd, all, len) == (ssize_t)len;
        free(all);
    }
    flock(fd, LOCK_UN);
    close(fd);
    free(text);
    free(out);
    return ok;
}

void *GetForegroundWindow(void)
{
    return NULL; /* no window has the focus: callers then find the browser window by its URL */
}

int SetForegroundWindow(void *hwnd)
{
    return 1;
}
