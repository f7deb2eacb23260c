/* Stand-in for the one kernel32 function that MAPISendAttachment calls, GetPrivateProfileString,
   for running it away from Windows. It reads the INI file itself. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s)) s++;
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *end = 0;
    return s;
}

/* Windows paths: "\" becomes "/" and a leading drive "X:" is dropped. */
static void unix_path(const char *file, char *out, size_t size)
{
    char *p;
    if (isalpha((unsigned char)file[0]) && file[1] == ':') file += 2;
    snprintf(out, size, "%s", file);
    for (p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char path[4096], line[8192], *s, *eq;
    const char *value = def ? def : "";
    int in_section = 0;
    FILE *f;

    unix_path(file, path, sizeof path);
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        s = trim(line);
        if (*s == '[') {
            if ((eq = strchr(s, ']'))) *eq = 0;
            in_section = strcasecmp(trim(s + 1), section) == 0;
        } else if (in_section && (eq = strchr(s, '='))) {
            *eq = 0;
            if (strcasecmp(trim(s), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }
    snprintf(ret, size, "%s", value);
    if (f) fclose(f);
    return (int)strlen(ret);
}
