/* Stands in for kernel32's GetPrivateProfileString and WritePrivateProfileString, which part 003's
 * Other.IniFile calls through [DllImport("kernel32")]; Mono loads this as libkernel32.so from the
 * program's folder. Reads and writes "[section]" / "key=value" files; sections and keys match
 * without case, values are trimmed, and a backslash in the path stands for '/'.
 * Build: gcc -shared -fPIC -o libkernel32.so kernel32.c (the project's build does this). */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/* The whole file, or an empty string when it is missing. */
static char *read_all(const char *path)
{
    char *p = unix_path(path), *text;
    FILE *f = fopen(p, "rb");
    long n = 0;
    free(p);
    if (f && fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) > 0)
        rewind(f);
    else
        n = 0;
    text = calloc(n + 1, 1);
    if (f) {
        if (n > 0 && fread(text, 1, n, f) != (size_t)n)
            text[0] = 0;
        fclose(f);
    }
    return text;
}

/* Text between s and e with the blanks at both ends cut off. */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/* Finds key in section: sets the value's bounds and returns the start of its line, or NULL.
 * *insert is where a new key line would go (after the section's last line), or NULL. */
static const char *find(const char *text, const char *section, const char *key,
                        const char **vs, const char **ve, const char **insert)
{
    const char *line = text, *next, *s, *e, *eq;
    int inside = 0;
    *insert = NULL;
    for (; *line; line = next) {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        s = line;
        e = next;
        trim(&s, &e);
        if (s < e && *s == '[') {
            const char *close = memchr(s, ']', e - s);
            const char *ns = s + 1, *ne = close ? close : e;
            trim(&ns, &ne);
            inside = same(ns, ne, section);
            if (inside)
                *insert = next;
            continue;
        }
        if (!inside)
            continue;
        if (s < e)
            *insert = next;
        eq = memchr(s, '=', e - s);
        if (!eq)
            continue;
        {
            const char *ks = s, *ke = eq;
            trim(&ks, &ke);
            if (same(ks, ke, key)) {
                *vs = eq + 1;
                *ve = e;
                trim(vs, ve);
                return line;
            }
        }
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char *text = read_all(path);
    const char *vs, *ve, *insert;
    int n;
    if (!find(text, section, key, &vs, &ve, &insert)) {
        vs = def ? def : "";
        ve = vs + strlen(vs);
        trim(&vs, &ve);
    }
    n = (int)(ve - vs);
    if (size <= 0) {
        free(text);
        return 0;
    }
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, vs, n);
    ret[n] = 0;
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *path)
{
    char *text = read_all(path), *p = unix_path(path);
    const char *vs, *ve, *insert, *line = find(text, section, key, &vs, &ve, &insert);
    const char *nl = strstr(text, "\r\n") ? "\r\n" : "\n";
    size_t len = strlen(text);
    FILE *f = fopen(p, "wb");
    free(p);
    if (!f) {
        free(text);
        return 0;
    }
    if (line) {
        const char *end = strchr(line, '\n');
        end = end ? end + 1 : text + len;
        fwrite(text, 1, line - text, f);
        fprintf(f, "%s=%s%s", key, val, nl);
        fwrite(end, 1, text + len - end, f);
    } else if (insert) {
        fwrite(text, 1, insert - text, f);
        if (insert > text && insert[-1] != '\n')
            fputs(nl, f);
        fprintf(f, "%s=%s%s", key, val, nl);
        fwrite(insert, 1, text + len - insert, f);
    } else {
        fwrite(text, 1, len, f);
        if (len > 0 && text[len - 1] != '\n')
            fputs(nl, f);
        fprintf(f, "[%s]%s%s=%s%s", section, nl, key, val, nl);
    }
    fclose(f);
    free(text);
    return 1;
}
