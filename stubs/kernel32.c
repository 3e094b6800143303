/* Stand-in for the two INI functions of the Windows kernel32 library that
 * main_units/IniFile imports: GetPrivateProfileString and
 * WritePrivateProfileString. Built as libkernel32.so beside OBNEFEN.exe, where
 * Mono loads it. Plain INI files: [section] and key=value lines; section and
 * key names match without regard to case. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    if (buf && fread(buf, 1, n, f) != (size_t)n) n = 0;
    if (buf) buf[n] = 0;
    fclose(f);
    return buf;
}

/* Copies the trimmed text [b, e) into out (size cap). */
static void trim_copy(const char *b, const char *e, char *out, size_t cap)
{
    size_t n;
    while (b < e && isspace((unsigned char)*b)) b++;
    while (e > b && isspace((unsigned char)e[-1])) e--;
    n = (size_t)(e - b) < cap - 1 ? (size_t)(e - b) : cap - 1;
    memcpy(out, b, n);
    out[n] = 0;
}

/* Walks the lines of text. Sets *sec_end to the end of the named section
 * (NULL when it is missing) and returns the line of the key (NULL when the key
 * is missing); *val points at that key's value. */
static char *find(char *text, const char *section, const char *key,
                  char **sec_end, char **val)
{
    char *line = text, *found = NULL, name[512];
    int in_sec = 0;
    *sec_end = NULL;
    while (line && *line) {
        char *end = strchr(line, '\n'), *eq;
        if (!end) end = line + strlen(line);
        trim_copy(line, end, name, sizeof name);
        if (name[0] == '[') {
            char *close = strchr(name, ']');
            if (close) *close = 0;
            in_sec = strcasecmp(name + 1, section) == 0;
            if (in_sec) *sec_end = *end ? end + 1 : end;
        } else if (in_sec) {
            if (name[0]) *sec_end = *end ? end + 1 : end;
            eq = memchr(line, '=', end - line);
            if (eq && !found) {
                trim_copy(line, eq, name, sizeof name);
                if (strcasecmp(name, key) == 0) { found = line; *val = eq + 1; }
            }
        }
        line = *end ? end + 1 : NULL;
    }
    return found;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char *text = read_all(path), *sec_end, *val, *line;
    const char *b = def ? def : "", *e = b + strlen(b);
    int n;
    if (size <= 0) { free(text); return 0; }
    if (text && (line = find(text, section, key, &sec_end, &val))) {
        b = val;
        e = strchr(val, '\n');
        if (!e) e = val + strlen(val);
    }
    trim_copy(b, e, ret, (size_t)size);
    n = (int)strlen(ret);
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *path)
{
    char *text = read_all(path), *sec_end, *val, *line = NULL, *cut_b, *cut_e;
    FILE *f;
    if (!text) text = calloc(1, 1);
    if (!text) return 0;
    line = find(text, section, key, &sec_end, &val);
    f = fopen(path, "wb");
    if (!f) { free(text); return 0; }
    if (line) {                                   /* replace the key's line */
        cut_b = line;
        cut_e = strchr(line, '\n');
        cut_e = cut_e ? cut_e + 1 : line + strlen(line);
    } else if (sec_end) {                         /* add it at the section's end */
        cut_b = cut_e = sec_end;
    } else {                                      /* add the section at the end */
        cut_b = cut_e = text + strlen(text);
    }
    fwrite(text, 1, cut_b - text, f);
    if (cut_b > text && cut_b[-1] != '\n') fputc('\n', f);
    if (!line && !sec_end) fprintf(f, "[%s]\n", section);
    fprintf(f, "%s=%s\n", key, value ? value : "");
    fputs(cut_e, f);
    fclose(f);
    free(text);
    return 1;
}
