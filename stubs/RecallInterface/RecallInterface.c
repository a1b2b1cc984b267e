/*
 * Stand-in for RecallInterface.dll, the archive's recall client (which asks the event manager
 * client named in its first argument to bring an item back). Here the archive is the folder that
 * RECALL_ARCHIVE_DIR names: the item is the file there named by the GUID, or by the original
 * path's file name, and it is copied to the destination path. Each call is logged, one
 * tab-separated line of its arguments, to requests.log in the archive folder.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TEXT(s) ((s) ? (s) : "")
#define REASON_SIZE 2048

static int copy_file(const char* from, const char* to)
{
    char buffer[65536];
    size_t count;
    FILE* in = fopen(from, "rb");
    FILE* out = in ? fopen(to, "wb") : NULL;
    int ok = out != NULL;
    while (ok && (count = fread(buffer, 1, sizeof buffer, in)) > 0)
        ok = fwrite(buffer, 1, count, out) == count;
    if (in)
        fclose(in);
    if (out && fclose(out) != 0)
        ok = 0;
    return ok;
}

int RecallInterface_Retrieve(const char* evMgrCClient, const char* userGUID, const char* inSourcePath,
    const char* inDestinationPath, int inCommCellID, int inAppType, const char* originalPath, int isGuid,
    const char* appGuid, int appId, const char* clientName, char* outFailureReason,
    int bSkipIndexLookup, int recallReqOptions)
{
    const char* archive = getenv("RECALL_ARCHIVE_DIR");
    char path[4096], destination[4096];
    const char* name = TEXT(originalPath);
    FILE* log;
    char* c;

    if (archive == NULL)
    {
        snprintf(outFailureReason, REASON_SIZE, "RECALL_ARCHIVE_DIR is not set");
        return 0;
    }

    snprintf(path, sizeof path, "%s/requests.log", archive);
    if ((log = fopen(path, "a")) != NULL)
    {
        fprintf(log, "%s\t%s\t%s\t%s\t%d\t%d\t%s\t%d\t%s\t%d\t%s\t%d\t0x%x\n", TEXT(evMgrCClient), TEXT(userGUID),
            TEXT(inSourcePath), TEXT(inDestinationPath), inCommCellID, inAppType, name, isGuid, TEXT(appGuid),
            appId, TEXT(clientName), bSkipIndexLookup, recallReqOptions);
        fclose(log);
    }

    if (!isGuid)
    {
        c = strrchr(name, '\\');
        name = c ? c + 1 : name;
        c = strrchr(name, '/');
        name = c ? c + 1 : name;
    }
    snprintf(path, sizeof path, "%s/%s", archive, name);

    snprintf(destination, sizeof destination, "%s", TEXT(inDestinationPath));
    for (c = destination; *c; c++)
        if (*c == '\\')
            *c = '/';

    if (!copy_file(path, destination))
    {
        snprintf(outFailureReason, REASON_SIZE, "cannot recall %s to %s: %s", path, destination, strerror(errno));
        return 0;
    }
    return 1;
}
