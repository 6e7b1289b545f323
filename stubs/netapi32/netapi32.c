/* Stand-in for Windows' Netapi32.dll, which Linux lacks: NetUserEnum at level 0 lists this
   machine's accounts from /etc/passwd, as one pointer to a UTF-16 name per entry, all in one
   buffer that NetApiBufferFree frees. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NERR_Success 0
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_LEVEL 124
#define NERR_InternalError 2140

int NetUserEnum(const uint16_t *servername, int level, int filter, void **bufptr, int prefmaxlen,
                int *entriesread, int *totalentries, int *resume_handle)
{
    *bufptr = NULL;
    *entriesread = *totalentries = *resume_handle = 0;
    if (level != 0)
        return ERROR_INVALID_LEVEL;
    FILE *passwd = fopen("/etc/passwd", "r");
    if (passwd == NULL)
        return NERR_InternalError;

    char *names = NULL, *line = NULL;
    size_t namesLength = 0, lineSize = 0;
    int count = 0;
    while (getline(&line, &lineSize, passwd) != -1) {
        size_t length = strcspn(line, ":\n");
        if (length == 0 || line[0] == '#')
            continue;
        names = realloc(names, namesLength + length + 1);
        memcpy(names + namesLength, line, length);
        names[namesLength + length] = '\0';
        namesLength += length + 1;
        count++;
    }
    free(line);
    fclose(passwd);

    /* A UTF-8 name of n bytes takes at most n UTF-16 units. */
    uint16_t **pointers = malloc(count * sizeof(uint16_t *) + namesLength * sizeof(uint16_t));
    if (pointers == NULL) {
        free(names);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    char *out = (char *)(pointers + count);
    char *in = names;
    iconv_t utf16 = iconv_open("UTF-16LE", "UTF-8");
    for (int i = 0; i < count; i++) {
        pointers[i] = (uint16_t *)out;
        size_t inLeft = strlen(in), outLeft = inLeft * sizeof(uint16_t);
        iconv(utf16, &in, &inLeft, &out, &outLeft);
        *(uint16_t *)out = 0;
        out += sizeof(uint16_t);
        in += inLeft + 1;
    }
    iconv_close(utf16);
    free(names);

    *bufptr = pointers;
    *entriesread = *totalentries = count;
    return NERR_Success;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}
