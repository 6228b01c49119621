/* Stand-in for the three cfgmgr32 calls of src/Scan.cs on machines without Windows: serves the
   devices in usb-devices.txt (ASCII, format in README.md). A device node is a line index. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct { uint32_t data1; uint8_t rest[12]; int pid; } DEVPROPKEY;

static char lines[256][1024];
static char *fields[256][6];
static int count;
/* Each field's property key: the first 32 bits of its GUID, and its pid. */
static const uint32_t keys[6][2] = {{0}, {0xa45c254e, 3}, {0x540b947e, 4}, {0xa45c254e, 13}, {0xa45c254e, 14}, {0x78c34fc8, 90}};

static void load(void)
{
    FILE *file = fopen("usb-devices.txt", "r");
    count = 0;
    while (file && count < 256 && fgets(lines[count], sizeof lines[count], file))
    {
        char *rest = lines[count];
        rest[strcspn(rest, "\r\n")] = 0;
        if (!*rest)
            continue;
        for (int k = 0; k < 6; k++)
            fields[count][k] = rest ? strsep(&rest, "|") : "";
        count++;
    }
    if (file)
        fclose(file);
}

static int widen(uint16_t *out, const char *s, int nuls)
{
    int n = 0;
    for (; s[n]; n++)
        out[n] = (unsigned char)s[n];
    while (nuls--)
        out[n++] = 0;
    return n;
}

int CM_Get_Device_ID_ListW(const uint16_t *filter, uint16_t *buffer, unsigned length, unsigned flags)
{
    unsigned used = 0;
    load();
    for (int i = 0; i < count; i++)
        used += strlen(fields[i][0]) + 1;
    if (length <= used)
        return 0x1A;
    for (int i = 0; i < count; i++)
        buffer += widen(buffer, fields[i][0], 1);
    *buffer = 0;
    return 0;
}

int CM_Locate_DevNodeW(int *devInst, const uint16_t *id, unsigned flags)
{
    int i = 0;
    for (; i < count; i++)
    {
        const uint16_t *w = id;
        const char *s = fields[i][0];
        while (*s && *w == (unsigned char)*s)
            w++, s++;
        if (!*s && !*w)
            break;
    }
    *devInst = i;
    return i < count ? 0 : 0xD;
}

int CM_Get_DevNode_PropertyW(int devInst, const DEVPROPKEY *key, unsigned *type, uint8_t *buffer, unsigned *size, unsigned flags)
{
    int k = 1;
    if (devInst < 0 || devInst >= count)
        return 0xD;
    while (k < 6 && (keys[k][0] != key->data1 || keys[k][1] != key->pid))
        k++;
    if (k == 6 || !*fields[devInst][k])
        return 0x25;
    /* Hardware IDs and the category are string lists. */
    int list = k == 1 || k == 5;
    unsigned need = (strlen(fields[devInst][k]) + 1 + list) * 2;
    *type = list ? 0x2012 : 0x12;
    if (*size < need)
    {
        *size = need;
        return 0x1A;
    }
    *size = need;
    widen((uint16_t *)buffer, fields[devInst][k], 1 + list);
    return 0;
}
