/* Stand-in for shfolder's SHGetFolderPath, for running MAPISendAttachment away from Windows.
   CSIDL_APPDATA is the environment variable APPDATA, CSIDL_COMMON_APPDATA is ProgramData; HOME
   where the variable is unset. CSIDL_FLAG_CREATE creates the folder. */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

#define CSIDL_APPDATA 0x001a
#define CSIDL_COMMON_APPDATA 0x0023
#define CSIDL_FLAG_CREATE 0x8000

int SHGetFolderPath(void *hwnd, int csidl, void *token, int flags, char *path)
{
    const char *dir = NULL;

    if ((csidl & 0xff) == CSIDL_APPDATA) dir = getenv("APPDATA");
    if ((csidl & 0xff) == CSIDL_COMMON_APPDATA) dir = getenv("ProgramData");
    if (!dir) dir = getenv("HOME");
    snprintf(path, 260, "%s", dir ? dir : "");
    if (csidl & CSIDL_FLAG_CREATE) mkdir(path, 0777);
    return 0;
}
