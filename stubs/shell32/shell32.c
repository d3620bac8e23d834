/*
 * Stand-in for the Windows shell's ShellExecuteEx (shell32.dll), for machines that are not
 * Windows. WormholeIndexService.exe.config maps shell32.dll to this libshell32.so.
 * It shows no dialog: for an existing file it prints the verb, the file's path, size and
 * last-modified time and returns nonzero; for a missing file it returns 0, as ShellExecuteEx does.
 */
#include <stdio.h>
#include <sys/stat.h>
#include <time.h>

/* The layout of HelperShell.SHELLEXECUTEINFO as marshalled, strings as UTF-8. */
typedef struct {
    int cbSize;
    unsigned int fMask;
    void *hwnd;
    const char *lpVerb;
    const char *lpFile;
    const char *lpParameters;
    const char *lpDirectory;
    int nShow;
    void *hInstApp;
    void *lpIDList;
    const char *lpClass;
    void *hkeyClass;
    unsigned int dwHotKey;
    void *hIcon;
    void *hProcess;
} SHELLEXECUTEINFO;

int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
    struct stat st;
    char modified[32];
    if (info->lpFile == NULL || stat(info->lpFile, &st) != 0)
        return 0;
    strftime(modified, sizeof modified, "%Y-%m-%d %H:%M:%S", localtime(&st.st_mtime));
    printf("%s: %s\nsize: %lld bytes\nmodified: %s\n", info->lpVerb ? info->lpVerb : "",
           info->lpFile, (long long)st.st_size, modified);
    fflush(stdout);
    return 1;
}
