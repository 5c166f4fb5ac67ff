/* Stand-in for Windows' kernel32.dll CreateHardLink on Linux.
 * .NET marshals CharSet.Unicode strings as UTF-16; convert them to UTF-8
 * and call link(2). Returns non-zero on success, 0 on failure (errno as
 * set by link). The security-attributes pointer is ignored. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;   /* 3 bytes per unit is enough */
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

int CreateHardLink(const uint16_t *newName, const uint16_t *existingName, void *attributes)
{
    (void)attributes;
    if (!newName || !existingName) { errno = EINVAL; return 0; }
    char *n = utf16_to_utf8(newName), *e = utf16_to_utf8(existingName);
    int ok = n && e && link(e, n) == 0;
    int err = errno;
    free(n); free(e);
    errno = err;
    return ok;
}
