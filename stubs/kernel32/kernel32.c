/*
 * Stand-in for the Windows profile API of kernel32 (GetPrivateProfileString and
 * WritePrivateProfileString), so that code declaring them runs under Mono on Linux.
 * It is not part of the Windows build. Built with: gcc -shared -fPIC -o libkernel32.so kernel32.c
 *
 * ANSI entry points (plain names and ...A) take UTF-8 strings, Unicode ones (...W) take UTF-16.
 * Files are read and written as UTF-8 text. As on Windows: section and key names match without
 * regard to case, keys and values are trimmed and a value loses one pair of enclosing quotes,
 * a null section lists the section names and a null key the section's keys (each ending in a
 * NUL, a second NUL at the end), a missing key gives the default (without trailing blanks),
 * the return value is the number of characters copied; writing creates the file, a null value
 * deletes the key and a null key deletes the section.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct { char *text; size_t len; char **line; size_t n; const char *eol; } ini;

static void ini_load(ini *f, const char *path)
{
    FILE *fp = fopen(path, "rb");
    size_t len = 0, cap = 0;
    f->text = NULL;
    if (fp) {
        fseek(fp, 0, SEEK_END);
        cap = (size_t)ftell(fp);
        fseek(fp, 0, SEEK_SET);
        f->text = malloc(cap + 1);
        len = fread(f->text, 1, cap, fp);
        fclose(fp);
    } else {
        f->text = malloc(1);
    }
    f->text[len] = 0;
    f->len = len;
    f->eol = (len == 0 || strstr(f->text, "\r\n")) ? "\r\n" : "\n";
    f->line = malloc((len + 1) * sizeof(char *));
    f->n = 0;
    char *p = f->text;
    if (!strncmp(p, "\xEF\xBB\xBF", 3)) p += 3;
    while (*p) {
        char *e = strchr(p, '\n');
        f->line[f->n++] = p;
        if (!e) break;
        *e = 0;
        if (e > p && e[-1] == '\r') e[-1] = 0;
        p = e + 1;
    }
}

static void ini_free(ini *f) { free(f->text); free(f->line); }

static void trim(const char **s, size_t *n)
{
    while (*n && isspace((unsigned char)**s)) { (*s)++; (*n)--; }
    while (*n && isspace((unsigned char)(*s)[*n - 1])) (*n)--;
}

/* "[name]": the trimmed name. */
static int is_section(const char *l, const char **name, size_t *n)
{
    while (isspace((unsigned char)*l)) l++;
    if (*l != '[' || !strchr(l, ']')) return 0;
    *name = l + 1;
    *n = (size_t)(strchr(l, ']') - *name);
    trim(name, n);
    return 1;
}

/* "key=value": the trimmed key and value, the value without one pair of enclosing quotes. */
static int is_key(const char *l, const char **k, size_t *kn, const char **v, size_t *vn)
{
    const char *eq = strchr(l, '=');
    while (isspace((unsigned char)*l)) l++;
    if (!eq || *l == ';') return 0;
    *k = l; *kn = (size_t)(eq - l); trim(k, kn);
    *v = eq + 1; *vn = strlen(*v); trim(v, vn);
    if (*vn >= 2 && ((*v)[0] == '"' || (*v)[0] == '\'') && (*v)[*vn - 1] == (*v)[0]) { (*v)++; *vn -= 2; }
    return 1;
}

static int same(const char *a, size_t n, const char *b) { return strlen(b) == n && !strncasecmp(a, b, n); }

/* Lines [*s, *e) of section sec (*s is its header); 0 when absent. */
static int find_section(ini *f, const char *sec, size_t *s, size_t *e)
{
    const char *nm; size_t nn, i;
    for (i = 0; i < f->n; i++)
        if (is_section(f->line[i], &nm, &nn) && same(nm, nn, sec)) break;
    if (i == f->n) return 0;
    *s = i;
    for (i++; i < f->n && !is_section(f->line[i], &nm, &nn); i++) ;
    *e = i;
    return 1;
}

/* What Windows returns, as UTF-8 in *res (malloc'd): a list of NUL-ended names or a value. */
static size_t lookup(const char *sec, const char *key, const char *def, const char *path, char **res, int *list)
{
    ini f; size_t n = 0, s, e, i, kn, vn; const char *k, *v;
    ini_load(&f, path);
    *res = malloc(f.len + (def ? strlen(def) : 0) + 2);
    *list = 1;
    if (!sec) {
        for (i = 0; i < f.n; i++)
            if (is_section(f.line[i], &k, &kn)) { memcpy(*res + n, k, kn); n += kn; (*res)[n++] = 0; }
    } else if (find_section(&f, sec, &s, &e)) {
        for (i = s + 1; i < e; i++) {
            if (!is_key(f.line[i], &k, &kn, &v, &vn)) continue;
            if (!key) { memcpy(*res + n, k, kn); n += kn; (*res)[n++] = 0; }
            else if (same(k, kn, key)) { memcpy(*res, v, vn); n = vn; *list = 0; break; }
        }
    }
    if (sec && n == 0 && *list) {
        *list = 0;
        n = def ? strlen(def) : 0;
        while (n && def[n - 1] == ' ') n--;
        if (n) memcpy(*res, def, n);
    }
    ini_free(&f);
    return n;
}

/* Copies n chars (1 or 2 bytes each) into out of size chars, truncating as Windows does. */
static unsigned int put(void *out, int wide, unsigned int size, const void *src, size_t n, int list)
{
    size_t c = n, w = wide ? 2 : 1;
    if (!out || !size) return 0;
    if (list && n + 1 > size) c = size >= 2 ? size - 2 : 0;
    else if (!list && n >= size) c = size - 1;
    memcpy(out, src, c * w);
    memset((char *)out + c * w, 0, w);
    if (c < n && list && size >= 2) memset((char *)out + (c + 1) * w, 0, w);
    return (unsigned int)c;
}

static unsigned int get_profile(const char *sec, const char *key, const char *def, char *out, unsigned int size, const char *path)
{
    char *res; int list; size_t n; unsigned int r;
    pthread_mutex_lock(&lock);
    n = lookup(sec, key, def, path, &res, &list);
    r = put(out, 0, size, res, n, list);
    free(res);
    pthread_mutex_unlock(&lock);
    return r;
}

static void emit(FILE *fp, const char *l, const char *eol) { fputs(l, fp); fputs(eol, fp); }

static long write_profile(const char *sec, const char *key, const char *val, const char *path)
{
    ini f; size_t s = 0, e = 0, i, at, kn, vn; const char *k, *v; long ok = 1;
    int has_sec, kl = -1;
    FILE *fp;
    if (!sec) return !key && !val;
    pthread_mutex_lock(&lock);
    ini_load(&f, path);
    has_sec = find_section(&f, sec, &s, &e);
    if (has_sec && key)
        for (i = s + 1; i < e; i++)
            if (is_key(f.line[i], &k, &kn, &v, &vn) && same(k, kn, key)) { kl = (int)i; break; }
    if ((!key || !val) && (!has_sec || (key && kl < 0))) goto done;   /* nothing to delete */
    fp = fopen(path, "wb");
    if (!fp) { ok = 0; goto done; }
    for (at = e; has_sec && at > s + 1 && !*f.line[at - 1]; at--) ;   /* after the section's last line */
    for (i = 0; i < f.n; i++) {
        if (has_sec && !key && i >= s && i < e) continue;
        if ((int)i == kl) {
            if (val) fprintf(fp, "%s=%s%s", key, val, f.eol);
            continue;
        }
        if (has_sec && kl < 0 && val && i == at) fprintf(fp, "%s=%s%s", key, val, f.eol);
        emit(fp, f.line[i], f.eol);
    }
    if (has_sec && kl < 0 && val && at == f.n) fprintf(fp, "%s=%s%s", key, val, f.eol);
    if (!has_sec) fprintf(fp, "[%s]%s%s=%s%s", sec, f.eol, key, val, f.eol);
    fclose(fp);
done:
    ini_free(&f);
    pthread_mutex_unlock(&lock);
    return ok;
}

unsigned int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *out, unsigned int size, const char *path)
{ return get_profile(sec, key, def, out, size, path); }
unsigned int GetPrivateProfileStringA(const char *sec, const char *key, const char *def, char *out, unsigned int size, const char *path)
{ return get_profile(sec, key, def, out, size, path); }
long WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *path)
{ return write_profile(sec, key, val, path); }
long WritePrivateProfileStringA(const char *sec, const char *key, const char *val, const char *path)
{ return write_profile(sec, key, val, path); }

/* NUL-ended UTF-16 to UTF-8; NULL stays NULL. */
static char *u8(const uint16_t *s)
{
    size_t n = 0, i, o = 0; char *r;
    if (!s) return NULL;
    while (s[n]) n++;
    r = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = (char)(0xC0 | c >> 6); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { r[o++] = (char)(0xE0 | c >> 12); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else { r[o++] = (char)(0xF0 | c >> 18); r[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    r[o] = 0;
    return r;
}

/* n bytes of UTF-8 (NULs included) to UTF-16; returns the number of units. */
static size_t u16(const char *s, size_t n, uint16_t *r)
{
    size_t i = 0, o = 0;
    while (i < n) {
        unsigned char b = (unsigned char)s[i];
        uint32_t c; int more = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
        c = more == 3 ? b & 0x07 : more == 2 ? b & 0x0F : more == 1 ? b & 0x1F : b;
        for (i++; more-- && i < n; i++) c = c << 6 | ((unsigned char)s[i] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; r[o++] = (uint16_t)(0xD800 + (c >> 10)); r[o++] = (uint16_t)(0xDC00 + (c & 0x3FF)); }
        else r[o++] = (uint16_t)c;
    }
    return o;
}

unsigned int GetPrivateProfileStringW(const uint16_t *sec, const uint16_t *key, const uint16_t *def, uint16_t *out, unsigned int size, const uint16_t *path)
{
    char *s = u8(sec), *k = u8(key), *d = u8(def), *p = u8(path), *res;
    int list; size_t n; unsigned int r; uint16_t *w;
    pthread_mutex_lock(&lock);
    n = lookup(s, k, d, p, &res, &list);
    w = malloc((n + 1) * sizeof(uint16_t));
    r = put(out, 1, size, w, u16(res, n, w), list);
    free(w); free(res);
    pthread_mutex_unlock(&lock);
    free(s); free(k); free(d); free(p);
    return r;
}

long WritePrivateProfileStringW(const uint16_t *sec, const uint16_t *key, const uint16_t *val, const uint16_t *path)
{
    char *s = u8(sec), *k = u8(key), *v = u8(val), *p = u8(path);
    long r = write_profile(s, k, v, p);
    free(s); free(k); free(v); free(p);
    return r;
}
