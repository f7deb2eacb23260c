/* Stand-in for the mail client behind MAPI32's MAPISendMail, for running MAPISendAttachment away
   from Windows. It prints the message it was handed to standard output and returns 0. */
#include <stdio.h>

#define MAPI_DIALOG 0x00000008

typedef struct {
    unsigned int ulReserved, ulRecipClass;
    char *lpszName, *lpszAddress;
    unsigned int ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    unsigned int ulReserved, flFlags, nPosition;
    char *lpszPathName, *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct {
    unsigned int ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    unsigned int flFlags;
    void *lpOriginator;
    unsigned int nRecipCount;
    MapiRecipDesc *lpRecips;
    unsigned int nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

unsigned int MAPISendMail(void *session, void *uiParam, MapiMessage *msg, unsigned int flags,
                          unsigned int reserved)
{
    static const char *classes[] = { "Orig", "To", "Cc", "Bcc" };
    unsigned int i;

    printf("MAPISendMail: %s\n", flags & MAPI_DIALOG ? "compose window" : "send");
    for (i = 0; i < msg->nRecipCount; i++)
        printf("%s: %s\n", classes[msg->lpRecips[i].ulRecipClass & 3], msg->lpRecips[i].lpszName);
    printf("Subject: %s\n", msg->lpszSubject);
    for (i = 0; i < msg->nFileCount; i++)
        printf("Attachment: %s\n", msg->lpFiles[i].lpszPathName);
    printf("\n%s\n", msg->lpszNoteText);
    fflush(stdout);
    return 0;
}
