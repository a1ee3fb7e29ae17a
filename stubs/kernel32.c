/* Stand-in for the two Windows INI functions that IniFile imports from kernel32, so that IniFile
 * runs on Linux: real reading and writing of sections and keys in an INI file, with 8-bit strings
 * and names matched without regard to case. Built as libkernel32.so, for the tests only; on
 * Windows the real ones serve. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The whole file as a string; an empty one when there is no file. */
static char *load(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *text;
    if (f)
    {
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        fseek(f, 0, SEEK_SET);
    }
    text = malloc(n + 1);
    if (f)
    {
        n = (long)fread(text, 1, n, f);
        fclose(f);
    }
    text[n] = 0;
    return text;
}

/* Where the line at line ends: its newline, or the end of the text. */
static char *line_end(char *line)
{
    char *end = strchr(line, '\n');
    return end ? end : line + strlen(line);
}

static void trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b))
        (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/* Reads the line [b, e): 1 for a section header (*in then tells whether it is the section asked
 * for), 2 for the key's line inside that section (its value is [*vb, *ve)), 0 for anything else. */
static int kind(const char *b, const char *e, const char *section, const char *key, int *in,
                const char **vb, const char **ve)
{
    const char *c;
    trim(&b, &e);
    if (b < e && *b == '[' && (c = memchr(b, ']', e - b)) != NULL)
    {
        const char *nb = b + 1, *ne = c;
        trim(&nb, &ne);
        *in = same(nb, ne, section);
        return 1;
    }
    if (*in && (c = memchr(b, '=', e - b)) != NULL)
    {
        const char *kb = b, *ke = c;
        trim(&kb, &ke);
        if (same(kb, ke, key))
        {
            *vb = c + 1;
            *ve = e;
            trim(vb, ve);
            return 2;
        }
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal,
                            int size, const char *filePath)
{
    char *text = load(filePath), *line = text, *end;
    const char *vb = def, *ve = def + strlen(def);
    int in = 0, n;
    for (; *line; line = *end ? end + 1 : end)
    {
        end = line_end(line);
        if (kind(line, end, section, key, &in, &vb, &ve) == 2)
            break;
    }
    n = (int)(ve - vb) < size - 1 ? (int)(ve - vb) : size - 1;
    memcpy(retVal, vb, n);
    retVal[n] = 0;
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    char *text = load(filePath), *line = text, *end;
    const char *vb, *ve;
    int in = 0, seen = 0, done = 0;
    FILE *f = fopen(filePath, "wb");
    if (!f)
    {
        free(text);
        return 0;
    }
    for (; *line; line = *end ? end + 1 : end)
    {
        int was_in = in, k;
        end = line_end(line);
        k = kind(line, end, section, key, &in, &vb, &ve);
        seen |= k == 1 && in;
        /* The key's line is replaced; a new key goes at the end of its section, before the next
         * header. */
        if (!done && (k == 2 || (k == 1 && was_in)))
        {
            fprintf(f, "%s=%s\n", key, val);
            done = 1;
            if (k == 2)
                continue;
        }
        fwrite(line, 1, end - line, f);
        fputc('\n', f);
    }
    if (!done)
    {
        if (!seen)
            fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, val);
    }
    fclose(f);
    free(text);
    return 1;
}
