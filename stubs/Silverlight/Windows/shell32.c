/* Stands in for SHFileOperation of Windows' shell32.dll (the elevated program's file deletion), which can't be had here:
   built as libshell32.so, which Mono loads for "shell32.dll". FO_DELETE removes each path of pFrom (each ending in a null,
   the list in a second one); there is no Recycle Bin, so FOF_ALLOWUNDO deletes as well. Other operations answer an error. */
#include <stdio.h>
#include <string.h>

typedef struct
{
    void *hwnd;
    unsigned int wFunc;
    const char *pFrom;
    const char *pTo;
    short fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;

int SHFileOperation(SHFILEOPSTRUCT *op)
{
    int failed = 0;
    const char *p;
    if (op->wFunc != 3 || op->pFrom == NULL) return 1;
    for (p = op->pFrom; *p; p += strlen(p) + 1)
        if (remove(p) != 0) failed = 1;
    return failed;
}
