/*
 * Stand-in for mfp.dll, the maker's native machine-fingerprint library, which can't be had.
 * It exports only the entry that the installer's sign-in calls: getMfpJson, which writes a JSON
 * object naming the bundle and this computer into the caller's buffer. The host, domain,
 * hardware and IP address entries that DrataTiaLiteUtil also imports have no caller in any job
 * and are left out.
 *
 * Build (64-bit Windows DLL, Debian package gcc-mingw-w64-x86-64):
 *   x86_64-w64-mingw32-gcc -shared -O2 -s -o src/Resources/mfp.dll stubs/mfp/mfp.c
 */
#include <windows.h>
#include <stdio.h>
#include <string.h>

/* Returns 0 with the JSON in buffer, or 1 when it does not fit in nLen bytes (buffer left empty). */
__declspec(dllexport) int getMfpJson(const char *bundleName, char *buffer, int nLen)
{
    static const char format[] = "{\"bundle_name\":\"%s\",\"computer_name\":\"%s\"}";
    char computerName[MAX_COMPUTERNAME_LENGTH + 1];
    DWORD computerNameLength = sizeof(computerName);
    size_t needed;

    if (buffer == NULL || nLen <= 0)
        return 1;
    buffer[0] = '\0';
    if (bundleName == NULL)
        bundleName = "";
    if (!GetComputerNameA(computerName, &computerNameLength))
        computerName[0] = '\0';

    /* sizeof(format) counts the terminating null; the two "%s" take no room of their own. */
    needed = sizeof(format) - 4 + strlen(bundleName) + strlen(computerName);
    if (needed > (size_t)nLen)
        return 1;
    sprintf(buffer, format, bundleName, computerName);
    return 0;
}
