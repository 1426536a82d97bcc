/* Stand-in for the INI file calls of Windows' kernel32.dll (GetPrivateProfileString and
   WritePrivateProfileString): reads and writes real INI files the way Windows does. Section and key
   names match whatever their case; a missing key gives the default; a write creates the file, the
   section and the key as needed, and a NULL value deletes the key. Also linked into the cvavrvs and
   cvavr stand-ins. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long size = 0;
    char *text;

    if (f != NULL) {
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        fseek(f, 0, SEEK_SET);
    }
    text = calloc(1, size + 1);
    if (f != NULL) {
        size = (long)fread(text, 1, size, f);
        text[size] = '\0';
        fclose(f);
    }
    return text;
}

/* Trims the blanks around [*start, *start + *len). */
static void trim(const char **start, size_t *len)
{
    while (*len > 0 && isspace((unsigned char)**start)) {
        (*start)++;
        (*len)--;
    }
    while (*len > 0 && isspace((unsigned char)(*start)[*len - 1]))
        (*len)--;
}

static int same(const char *s, size_t len, const char *name)
{
    return strlen(name) == len && strncasecmp(s, name, len) == 0;
}

/* Is the line a section header? Then *name and *len give the section's name. */
static int section_of(const char *line, size_t len, const char **name, size_t *name_len)
{
    const char *end;

    trim(&line, &len);
    if (len < 2 || line[0] != '[' || (end = memchr(line, ']', len)) == NULL)
        return 0;
    *name = line + 1;
    *name_len = (size_t)(end - line - 1);
    trim(name, name_len);
    return 1;
}

/* Is the line "key=..."? Then *value and *value_len give the value. */
static int key_of(const char *line, size_t len, const char *key, const char **value, size_t *value_len)
{
    const char *eq = memchr(line, '=', len), *k = line;
    size_t key_len;

    if (eq == NULL)
        return 0;
    key_len = (size_t)(eq - line);
    trim(&k, &key_len);
    if (!same(k, key_len, key))
        return 0;
    *value = eq + 1;
    *value_len = len - (size_t)(eq + 1 - line);
    trim(value, value_len);
    return 1;
}

static size_t line_length(const char *p)
{
    const char *e = strchr(p, '\n');
    return e != NULL ? (size_t)(e - p + 1) : strlen(p);
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buffer, unsigned int size, const char *path)
{
    char *text = read_file(path);
    const char *p = text, *name, *value = def != NULL ? def : "";
    size_t len, name_len, value_len = strlen(value);
    int in_section = 0;

    for (; *p != '\0'; p += len) {
        len = line_length(p);
        if (section_of(p, len, &name, &name_len))
            in_section = same(name, name_len, section);
        else if (in_section && key_of(p, len, key, &value, &value_len))
            break;
    }
    if (value_len >= 2 && (value[0] == '"' || value[0] == '\'') && value[value_len - 1] == value[0]) {
        value++;
        value_len -= 2;
    }
    if (size == 0) {
        free(text);
        return 0;
    }
    if (value_len > size - 1)
        value_len = size - 1;
    memcpy(buffer, value, value_len);
    buffer[value_len] = '\0';
    free(text);
    return (unsigned int)value_len;
}

/* Inserts the entry at offset at of the o bytes of out; returns the new length. */
static size_t insert(char *out, size_t o, size_t at, const char *entry, size_t entry_len)
{
    memmove(out + at + entry_len, out + at, o - at);
    memcpy(out + at, entry, entry_len);
    return o + entry_len;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_file(path), *out, *entry;
    const char *p = text, *name, *value;
    size_t len, name_len, value_len, o = 0, at = 0, entry_len;
    int in_section = 0, done = 0;
    FILE *f;

    entry_len = val != NULL ? strlen(key) + strlen(val) + 2 : 0;
    entry = malloc(entry_len + 1);
    snprintf(entry, entry_len + 1, "%s=%s\n", key, val != NULL ? val : "");
    out = malloc(strlen(text) + strlen(section) + entry_len + 8);

    for (; *p != '\0'; p += len) {
        len = line_length(p);
        if (section_of(p, len, &name, &name_len)) {
            if (in_section && !done) {
                o = insert(out, o, at, entry, entry_len);
                done = 1;
            }
            in_section = same(name, name_len, section);
        } else if (in_section && !done && key_of(p, len, key, &value, &value_len)) {
            memcpy(out + o, entry, entry_len);
            o += entry_len;
            done = 1;
            continue;
        }
        memcpy(out + o, p, len);
        o += len;
        if (len > 0 && p[len - 1] != '\n')
            out[o++] = '\n';
        name = p;
        name_len = len;
        trim(&name, &name_len);
        if (in_section && name_len > 0)
            at = o;
    }
    if (in_section && !done) {
        o = insert(out, o, at, entry, entry_len);
    } else if (!done && val != NULL) {
        o += (size_t)sprintf(out + o, "[%s]\n", section);
        memcpy(out + o, entry, entry_len);
        o += entry_len;
    }

    f = fopen(path, "wb");
    if (f != NULL) {
        fwrite(out, 1, o, f);
        fclose(f);
    }
    free(entry);
    free(out);
    free(text);
    return f != NULL;
}
