/* Stand-in for the maker's native registration library, DVDRegisterLib.dll, which can't be had.
 * What a machine would report is kept in DVDRegister.ini in the current folder, section
 * [DVDRegister], and read on each call: ShowWindow (the number DVDRegCheckShowWindow hands back),
 * Network and GoogleChrome (1 is true) and MBSN (the board's serial). What the program asks of the
 * library is written back there. Strings go out as BSTR. On Linux it is built as a shared object
 * named DVDRegisterLib.dll, together with stubs/kernel32.c for the INI functions. */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#ifdef _WIN32
#undef UNICODE
#include <windows.h>
#include <direct.h>
#define EXPORT __declspec(dllexport)
#define SEP "\\"
#define getcwd _getcwd
typedef BSTR bstr;
#else
#include <unistd.h>
#define EXPORT
#define SEP "/"
typedef uint16_t *bstr;
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal,
                            int size, const char *filePath);
long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath);
#endif

static char ini_path[4096];

static const char *ini(void)
{
    if (!getcwd(ini_path, sizeof ini_path - 32))
        ini_path[0] = 0;
    strcat(ini_path, SEP "DVDRegister.ini");
    return ini_path;
}

static void read_value(const char *key, char *value, int size)
{
    GetPrivateProfileString("DVDRegister", key, "", value, size, ini());
}

static bool is_one(const char *key)
{
    char value[32];
    read_value(key, value, sizeof value);
    return strcmp(value, "1") == 0;
}

static void write_value(const char *key, const char *value)
{
    WritePrivateProfileString("DVDRegister", key, value, ini());
}

/* An 8-bit string as a BSTR. Off Windows the .NET runtime reads the byte length from the 4 bytes
 * before the characters and frees the BSTR with free() at the pointer less sizeof(void *). */
static bstr to_bstr(const char *s)
{
    size_t i, n = strlen(s);
#ifdef _WIN32
    bstr b = SysAllocStringLen(NULL, (UINT)n);
#else
    char *block = malloc(sizeof(void *) + (n + 1) * 2);
    bstr b = (bstr)(block + sizeof(void *));
    *(uint32_t *)(block + sizeof(void *) - 4) = (uint32_t)(n * 2);
#endif
    for (i = 0; i <= n; i++)
        b[i] = (unsigned char)s[i];
    return b;
}

EXPORT void DVDRegInitialization(void)
{
}

EXPORT void DVDRegClearRemainderCounter(void)
{
    write_value("RemainderCounter", "Cleared");
}

EXPORT void DVDRegDefaultRemainderCounter(void)
{
    write_value("RemainderCounter", "Default");
}

EXPORT void DVDRegGetMBSN(bstr *str)
{
    char value[256];
    read_value("MBSN", value, sizeof value);
    *str = to_bstr(value);
}

EXPORT void DVDRegGetNowPath(bstr *str)
{
    char path[4096];
    if (!getcwd(path, sizeof path))
        path[0] = 0;
    *str = to_bstr(path);
}

EXPORT void DVDRegCheckShowWindow(uint32_t *uShowWindowType)
{
    char value[32];
    read_value("ShowWindow", value, sizeof value);
    *uShowWindowType = (uint32_t)strtoul(value, NULL, 10);
}

EXPORT bool DVDRegCheckNetwork(void)
{
    return is_one("Network");
}

EXPORT bool DVDRegCheckGoogleChrome(void)
{
    return is_one("GoogleChrome");
}

EXPORT bool DVDRegInstallGoogleChrome(void)
{
    write_value("GoogleChrome", "1");
    return true;
}

EXPORT bool DVDRegExecuteGoogleChrome(void)
{
    return is_one("GoogleChrome");
}

EXPORT void DVDRegUninstallDVDRegister(void)
{
    write_value("ShowWindow", "0");
}
