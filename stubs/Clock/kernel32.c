/*
 * Stand-in for the Win32 SetLocalTime call of kernel32.dll, which ClockSetting.SetDateTime
 * (src/Application/SecsToHost/ClockSetting.cs) uses to set the equipment's clock on S2F31.
 * This machine's clock must never change: the stand-in leaves it alone and only records the
 * requested local time, one "yyyy-mm-dd hh:mm:ss.mmm" line appended to the file named by the
 * environment variable CLOCK_STUB_FILE (default ./clock-stub.txt), then reports success.
 * Like the OS call, it refuses an invalid date or time: it returns 0 with last error 87
 * (ERROR_INVALID_PARAMETER; Mono reads errno as the last Win32 error).
 * Built as libkernel32.so beside TelmeRio.dll, where Mono finds it for DllImport("kernel32").
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

int SetLocalTime(const SYSTEMTIME *t)
{
    static const int days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int leap, mdays;
    const char *path;
    FILE *f;

    if (t == NULL || t->wYear < 1601 || t->wYear > 30827 || t->wMonth < 1 || t->wMonth > 12) {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }
    leap = (t->wYear % 4 == 0 && t->wYear % 100 != 0) || t->wYear % 400 == 0;
    mdays = days[t->wMonth - 1] + (t->wMonth == 2 && leap);
    if (t->wDay < 1 || t->wDay > mdays || t->wHour > 23 || t->wMinute > 59 ||
        t->wSecond > 59 || t->wMilliseconds > 999) {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }

    path = getenv("CLOCK_STUB_FILE");
    f = fopen(path != NULL && *path ? path : "clock-stub.txt", "a");
    if (f != NULL) {
        fprintf(f, "%04u-%02u-%02u %02u:%02u:%02u.%03u\n", t->wYear, t->wMonth, t->wDay,
                t->wHour, t->wMinute, t->wSecond, t->wMilliseconds);
        fclose(f);
    }
    return 1;
}
