/*
 * Stand-in for the two Win32 profile functions of kernel32 that IniFile calls, for Mono on Linux.
 * Behaviour as on Windows for the calls IniFile makes: a missing file, section or key gives the
 * default; a write creates the file, the section or the key, or replaces the value; every other
 * line of the file stays as it was. Section and key names compare without regard to case.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the whole file into lines; returns the line count, or -1 when the file cannot be read. */
static int read_lines(const char *path, char ***lines)
{
    FILE *file = fopen(path, "r");
    char buffer[4096];
    int count = 0, capacity = 16;
    if (!file) return -1;
    *lines = malloc(capacity * sizeof(char *));
    while (fgets(buffer, sizeof buffer, file)) {
        buffer[strcspn(buffer, "\r\n")] = '\0';
        if (count == capacity) *lines = realloc(*lines, (capacity *= 2) * sizeof(char *));
        (*lines)[count++] = strdup(buffer);
    }
    fclose(file);
    return count;
}

/* Is the line the header of the named section? */
static int is_section(const char *line, const char *section)
{
    char copy[4096], *name;
    strncpy(copy, line, sizeof copy - 1);
    copy[sizeof copy - 1] = '\0';
    name = trim(copy);
    if (*name != '[' || name[strlen(name) - 1] != ']') return 0;
    name[strlen(name) - 1] = '\0';
    return strcasecmp(trim(name + 1), section) == 0;
}

/* Is the line an entry for the key? Gives the start of its value through value. */
static int is_key(const char *line, const char *key, const char **value)
{
    const char *equals = strchr(line, '=');
    char name[4096];
    size_t length;
    if (!equals || line[0] == ';' || line[0] == '[') return 0;
    length = (size_t)(equals - line) < sizeof name - 1 ? (size_t)(equals - line) : sizeof name - 1;
    memcpy(name, line, length);
    name[length] = '\0';
    if (strcasecmp(trim(name), key) != 0) return 0;
    *value = equals + 1;
    return 1;
}

static void free_lines(char **lines, int count)
{
    int i;
    for (i = 0; i < count; i++) free(lines[i]);
    free(lines);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char **lines = NULL;
    const char *found = def ? def : "";
    char value[4096];
    int count = read_lines(filePath, &lines), i, inSection = 0;
    if (size <= 0) return 0;
    for (i = 0; i < count; i++) {
        const char *candidate;
        char *line = lines[i];
        while (isspace((unsigned char)*line)) line++;
        if (*line == '[') inSection = is_section(line, section);
        else if (inSection && is_key(line, key, &candidate)) {
            strncpy(value, candidate, sizeof value - 1);
            value[sizeof value - 1] = '\0';
            found = trim(value);
            break;
        }
    }
    strncpy(retVal, found, size - 1);
    retVal[size - 1] = '\0';
    if (count >= 0) free_lines(lines, count);
    return (int)strlen(retVal);
}

int WritePrivateProfileString(const char *section, const char *key, const char *val,
                              const char *filePath)
{
    char **lines = NULL;
    int count = read_lines(filePath, &lines), i, inSection = 0, sectionEnd = -1, keyLine = -1;
    FILE *file;
    if (count < 0) count = 0;
    for (i = 0; i < count; i++) {
        const char *candidate;
        char *line = lines[i];
        while (isspace((unsigned char)*line)) line++;
        if (*line == '[') {
            if (inSection) break;
            inSection = is_section(line, section);
            if (inSection) sectionEnd = i + 1;
        } else if (inSection) {
            if (*line) sectionEnd = i + 1;
            if (is_key(line, key, &candidate)) { keyLine = i; break; }
        }
    }
    file = fopen(filePath, "w");
    if (!file) { free_lines(lines, count); return 0; }
    for (i = 0; i < count; i++) {
        if (i == keyLine) fprintf(file, "%s=%s\n", key, val);
        else fprintf(file, "%s\n", lines[i]);
        if (keyLine < 0 && i + 1 == sectionEnd) fprintf(file, "%s=%s\n", key, val);
    }
    if (sectionEnd < 0) fprintf(file, "[%s]\n%s=%s\n", section, key, val);
    fclose(file);
    free_lines(lines, count);
    return 1;
}
