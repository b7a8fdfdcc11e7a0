/* Stand-in for the user's mail client behind Simple MAPI (MAPI32.DLL on Windows). Mono loads it as
   libMAPI32.DLL.so from beside the exe. MAPISendMail writes each message it is handed into the
   outbox folder, one file a message: the folder named by CARMA_OUTBOX, or ~/CARMAOutbox when that
   is not set. */
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* ULONG is 32 bits wide on Windows, also on 64-bit systems; handles and pointers are pointer-sized. */
typedef uint32_t ULONG;

typedef struct
{
	ULONG ulReserved;
	ULONG flFlags;
	ULONG nPosition;
	char *lpszPathName;
	char *lpszFileName;
	void *lpFileType;
} MapiFileDesc;

typedef struct
{
	ULONG ulReserved;
	char *lpszSubject;
	char *lpszNoteText;
	char *lpszMessageType;
	char *lpszDateReceived;
	char *lpszConversationID;
	ULONG flFlags;
	void *lpOriginator;
	ULONG nRecipCount;
	void *lpRecips;
	ULONG nFileCount;
	MapiFileDesc *lpFiles;
} MapiMessage;

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_DIALOG 0x00000008

/* The attachment's name: the one given, or else the last part of its path. */
static const char *AttachmentName(const MapiFileDesc *file)
{
	const char *name = file->lpszPathName;
	const char *p;
	if (file->lpszFileName != NULL && file->lpszFileName[0] != '\0')
	{
		return file->lpszFileName;
	}
	for (p = file->lpszPathName; *p != '\0'; p++)
	{
		if (*p == '/' || *p == '\\')
		{
			name = p + 1;
		}
	}
	return name;
}

ULONG MAPISendMail(uintptr_t lhSession, uintptr_t ulUIParam, MapiMessage *lpMessage, ULONG flFlags, ULONG ulReserved)
{
	char dir[PATH_MAX];
	char file[PATH_MAX + 32];
	char path[PATH_MAX];
	const char *outbox = getenv("CARMA_OUTBOX");
	ULONG i;
	int n, fd;
	FILE *out;

	if (outbox != NULL && outbox[0] != '\0')
	{
		snprintf(dir, sizeof(dir), "%s", outbox);
	}
	else
	{
		snprintf(dir, sizeof(dir), "%s/CARMAOutbox", getenv("HOME") != NULL ? getenv("HOME") : ".");
	}
	mkdir(dir, 0777);

	/* A client reads every attachment, so each must be there. Paths may be written the Windows way. */
	for (i = 0; i < lpMessage->nFileCount; i++)
	{
		char *p;
		snprintf(path, sizeof(path), "%s", lpMessage->lpFiles[i].lpszPathName);
		for (p = path; *p != '\0'; p++)
		{
			if (*p == '\\')
			{
				*p = '/';
			}
		}
		if (access(path, R_OK) != 0)
		{
			return MAPI_E_ATTACHMENT_NOT_FOUND;
		}
	}

	/* The first free name message-N.txt is taken with O_EXCL, so two senders never share a file. */
	for (n = 1;; n++)
	{
		snprintf(file, sizeof(file), "%s/message-%d.txt", dir, n);
		fd = open(file, O_WRONLY | O_CREAT | O_EXCL, 0666);
		if (fd >= 0)
		{
			break;
		}
		if (errno != EEXIST)
		{
			return MAPI_E_FAILURE;
		}
	}
	out = fdopen(fd, "w");
	fprintf(out, "Subject: %s\n", lpMessage->lpszSubject != NULL ? lpMessage->lpszSubject : "");
	fprintf(out, "Dialog: %s\n", (flFlags & MAPI_DIALOG) != 0 ? "yes" : "no");
	for (i = 0; i < lpMessage->nFileCount; i++)
	{
		fprintf(out, "Attachment: %s\n", lpMessage->lpFiles[i].lpszPathName);
		fprintf(out, "Name: %s\n", AttachmentName(&lpMessage->lpFiles[i]));
	}
	fprintf(out, "\n%s\n", lpMessage->lpszNoteText != NULL ? lpMessage->lpszNoteText : "");
	return fclose(out) == 0 ? SUCCESS_SUCCESS : MAPI_E_FAILURE;
}
