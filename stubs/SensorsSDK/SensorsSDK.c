/* Stands in for the analytics SDK wbsdk\SensorsSDK.dll: nothing is sent, each call is appended to the staging file. */
#include <stdio.h>
#include <string.h>

#ifdef _WIN32
#include <direct.h>
#define API __declspec(dllexport)
#define MKDIR(p) _mkdir(p)
#define IS_SEP(c) ((c) == '/' || (c) == '\\')
#else
#include <sys/stat.h>
#define API __attribute__((visibility("default")))
#define MKDIR(p) mkdir(p, 0777)
#define IS_SEP(c) ((c) == '/')
#endif

typedef unsigned short wchar16;

typedef struct
{
    const char *strStagingFilePath;
    const char *strServerUrl;
    const char *strDistinctId;
    int bLoginId;
    int iMaxStagingRecordSize;
    int bFistInstall;
} SensorsInitInfo;

static char staging[4096];
static int lastKey;

/* writes a UTF-16 string as UTF-8 */
static void put16(FILE *f, const wchar16 *s)
{
    for (; s && *s; s++)
    {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            fputc(c, f);
        else if (c < 0x800)
            fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

/* one line per call: name, key, then the strings and the number given */
static void record(const char *call, int key, const wchar16 *a, const wchar16 *b, int n)
{
    FILE *f = staging[0] ? fopen(staging, "a") : NULL;
    if (!f)
        return;
    fprintf(f, "%s %d ", call, key);
    put16(f, a);
    fputc(' ', f);
    put16(f, b);
    fprintf(f, " %d\n", n);
    fclose(f);
}

/* the program may start the SDK before its app-data folder exists, so the staging file's folders are made here */
static void makeFolders(void)
{
    for (char *p = staging + 1; *p; p++)
        if (IS_SEP(*p))
        {
            char c = *p;
            *p = 0;
            MKDIR(staging);
            *p = c;
        }
}

API int StartSensors(SensorsInitInfo info)
{
    if (info.strStagingFilePath)
        snprintf(staging, sizeof staging, "%s", info.strStagingFilePath);
    makeFolders();
    record("StartSensors", 0, NULL, NULL, info.bFistInstall);
    return 1;
}

API int CreateSensorsEvent(void)
{
    record("CreateSensorsEvent", ++lastKey, NULL, NULL, 0);
    return lastKey;
}

API void setProtiesNodeString(int key, const wchar16 *name, const wchar16 *value) { record("setProtiesNodeString", key, name, value, 0); }
API void setProtiesNodeNumber(int key, const wchar16 *name, int value) { record("setProtiesNodeNumber", key, name, NULL, value); }
API void setProtiesNodeBool(int key, const wchar16 *name, int value) { record("setProtiesNodeBool", key, name, NULL, value); }
API void setProtiesNodeDateTime(int key, const wchar16 *name, const wchar16 *value) { record("setProtiesNodeDateTime", key, name, value, 0); }
API void DestoryEvent(int key) { record("DestoryEvent", key, NULL, NULL, 0); }
API void TrackSensorsEvent(int key, const wchar16 *eventName) { record("TrackSensorsEvent", key, eventName, NULL, 0); }
API void RegisterSuperProperties(int key) { record("RegisterSuperProperties", key, NULL, NULL, 0); }
API void ClearSuperProperties(void) { record("ClearSuperProperties", 0, NULL, NULL, 0); }
API void SensorsLogin(const wchar16 *loginId) { record("SensorsLogin", 0, loginId, NULL, 0); }
API void EnableLog(int enable) { record("EnableLog", 0, NULL, NULL, enable); }
API void Shutdown(void) { record("Shutdown", 0, NULL, NULL, 0); }
