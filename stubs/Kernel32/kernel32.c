/*
 * Stand-in for Windows' kernel32 (not the real thing), for running the plugin setup program under
 * Mono where Windows is absent: only WritePrivateProfileString, the one call the program makes
 * (PluginMgr writes the 3dsmax.ini keys with it). Built as libkernel32.so beside the program,
 * which Mono loads for [DllImport("kernel32")].
 *
 * As on Windows: the section and the key are found without regard to case; an existing key gets
 * the new value in place, a new key is put after the last line of its section, a new section is
 * put at the end, and a missing file is created. New lines end as the file's lines do (CRLF when
 * the file has one, else LF). A null key or value (Windows' deletes) is not used by the program
 * and fails here. Returns nonzero on success.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static const char *trim_start(const char *s, const char *end)
{
    while (s < end && isspace((unsigned char)*s))
        s++;
    return s;
}

static const char *trim_end(const char *s, const char *end)
{
    while (end > s && isspace((unsigned char)end[-1]))
        end--;
    return end;
}

/* Whether the text s..end, trimmed, equals name without regard to case. */
static int same_name(const char *s, const char *end, const char *name)
{
    s = trim_start(s, end);
    end = trim_end(s, end);
    return (size_t)(end - s) == strlen(name) && strncasecmp(s, name, end - s) == 0;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (section == NULL || key == NULL || value == NULL || path == NULL)
        return 0;

    char *text = NULL;
    long size = 0;
    FILE *f = fopen(path, "rb");
    if (f != NULL)
    {
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        fseek(f, 0, SEEK_SET);
        text = malloc(size + 1);
        if (text == NULL || fread(text, 1, size, f) != (size_t)size)
        {
            fclose(f);
            free(text);
            return 0;
        }
        fclose(f);
    }
    else
    {
        text = malloc(1);
    }
    text[size] = 0;
    const char *eol = strstr(text, "\r\n") != NULL ? "\r\n" : "\n";
    const char *end = text + size;

    /* Where the new text goes (replace from..to), found by walking the lines. */
    const char *from = NULL, *to = NULL;
    int in_section = 0, need_section = 1, need_eol_before = 0;
    const char *section_last = NULL; /* end of the last non-blank line of the section */
    for (const char *line = text; line < end;)
    {
        const char *line_end = memchr(line, '\n', end - line);
        const char *next = line_end != NULL ? line_end + 1 : end;
        if (line_end == NULL)
            line_end = end;
        const char *s = trim_start(line, line_end);
        const char *e = trim_end(s, line_end);
        if (s < e && *s == '[')
        {
            if (in_section)
                break;
            const char *close = memchr(s, ']', e - s);
            if (close != NULL && same_name(s + 1, close, section))
            {
                in_section = 1;
                need_section = 0;
                section_last = next;
            }
        }
        else if (in_section && s < e)
        {
            const char *eq = memchr(s, '=', e - s);
            if (eq != NULL && same_name(s, eq, key))
            {
                /* The key is there: its value is replaced, up to the line's end. */
                from = eq + 1;
                to = e;
                break;
            }
            section_last = next;
        }
        line = next;
    }

    char *insert;
    if (from != NULL)
    {
        insert = strdup(value);
    }
    else
    {
        if (need_section)
        {
            from = to = end;
            need_eol_before = size > 0 && end[-1] != '\n';
        }
        else
        {
            from = to = section_last;
            need_eol_before = section_last > text && section_last[-1] != '\n';
        }
        size_t n = strlen(section) + strlen(key) + strlen(value) + 16;
        insert = malloc(n);
        if (need_section)
            snprintf(insert, n, "%s[%s]%s%s=%s%s", need_eol_before ? eol : "", section, eol, key, value, eol);
        else
            snprintf(insert, n, "%s%s=%s%s", need_eol_before ? eol : "", key, value, eol);
    }

    f = fopen(path, "wb");
    int ok = f != NULL
        && fwrite(text, 1, from - text, f) == (size_t)(from - text)
        && fwrite(insert, 1, strlen(insert), f) == strlen(insert)
        && fwrite(to, 1, end - to, f) == (size_t)(end - to);
    if (f != NULL && fclose(f) != 0)
        ok = 0;
    free(insert);
    free(text);
    return ok;
}
