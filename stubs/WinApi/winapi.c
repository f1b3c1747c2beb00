/*
 * Stand-in for the Windows API functions that the update service calls on its job paths (kernel32
 * GetSystemPowerStatus, shlwapi PathIsURL), for Mono on Linux. Mono's dllmap (Update.Principal.dll.config) points the
 * DLL names kernel32.dll and shlwapi.dll of Update.Principal at this library (libtorritixwinapi.so).
 * Built by Update.Principal's build with the machine's gcc.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

/* SYSTEM_POWER_STATUS of kernel32. */
typedef struct
{
    uint8_t ACLineStatus;        /* 0 offline, 1 online, 255 unknown */
    uint8_t BatteryFlag;         /* 1 high, 2 low, 4 critical, 8 charging, 128 no battery, 255 unknown */
    uint8_t BatteryLifePercent;  /* 0-100, 255 unknown */
    uint8_t SystemStatusFlag;
    int32_t BatteryLifeTime;     /* seconds, -1 unknown */
    int32_t BatteryFullLifeTime; /* seconds, -1 unknown */
} SYSTEM_POWER_STATUS;

#define POWER_SUPPLY_FOLDER "/sys/class/power_supply"

static int read_line(const char *folder, const char *name, char *buffer, size_t size)
{
    char path[512];
    snprintf(path, sizeof(path), "%s/%s/%s", POWER_SUPPLY_FOLDER, folder, name);
    FILE *file = fopen(path, "r");
    if (file == NULL)
    {
        return 0;
    }

    int ok = fgets(buffer, (int)size, file) != NULL;
    fclose(file);
    if (ok)
    {
        buffer[strcspn(buffer, "\r\n")] = '\0';
    }

    return ok;
}

/*
 * Reports the power source from /sys/class/power_supply: on mains when a mains supply is online, or when the machine
 * has no battery; on battery otherwise. The battery's capacity gives the life percent.
 */
int GetSystemPowerStatus(SYSTEM_POWER_STATUS *status)
{
    if (status == NULL)
    {
        return 0;
    }

    int mainsOnline = 0;
    int batteryPresent = 0;
    int batteryPercent = 255;
    int charging = 0;

    DIR *folder = opendir(POWER_SUPPLY_FOLDER);
    if (folder != NULL)
    {
        struct dirent *entry;
        while ((entry = readdir(folder)) != NULL)
        {
            char type[64];
            char value[64];
            if (entry->d_name[0] == '.' || !read_line(entry->d_name, "type", type, sizeof(type)))
            {
                continue;
            }

            if (strcmp(type, "Mains") == 0 || strcmp(type, "USB") == 0)
            {
                if (read_line(entry->d_name, "online", value, sizeof(value)) && strcmp(value, "1") == 0)
                {
                    mainsOnline = 1;
                }
            }
            else if (strcmp(type, "Battery") == 0)
            {
                if (read_line(entry->d_name, "present", value, sizeof(value)) && strcmp(value, "0") == 0)
                {
                    continue;
                }

                batteryPresent = 1;
                if (read_line(entry->d_name, "capacity", value, sizeof(value)))
                {
                    sscanf(value, "%d", &batteryPercent);
                }

                if (read_line(entry->d_name, "status", value, sizeof(value)) && strcmp(value, "Charging") == 0)
                {
                    charging = 1;
                }
            }
        }

        closedir(folder);
    }

    status->ACLineStatus = (mainsOnline || !batteryPresent) ? 1 : 0;
    status->BatteryFlag = !batteryPresent ? 128 : (uint8_t)((batteryPercent != 255 && batteryPercent < 5 ? 4 : batteryPercent < 33 ? 2 : 1) | (charging ? 8 : 0));
    status->BatteryLifePercent = batteryPresent ? (uint8_t)batteryPercent : 255;
    status->SystemStatusFlag = 0;
    status->BatteryLifeTime = -1;
    status->BatteryFullLifeTime = -1;
    return 1;
}

/*
 * PathIsURL of shlwapi (UTF-16, as Mono marshals CharSet.Unicode strings): true when the text starts with a URL
 * scheme (a letter, then letters, digits, '+', '-' or '.', two characters at least, so that "C:" is a drive)
 * followed by ':'.
 */
int PathIsURLW(const uint16_t *path)
{
    if (path == NULL)
    {
        return 0;
    }

    size_t length = 0;
    while (path[length] != 0 && path[length] != ':')
    {
        uint16_t c = path[length];
        int letter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        int other = (c >= '0' && c <= '9') || c == '+' || c == '-' || c == '.';
        if (!(letter || (length > 0 && other)))
        {
            return 0;
        }

        length++;
    }

    return path[length] == ':' && length >= 2;
}

int PathIsURL(const uint16_t *path)
{
    return PathIsURLW(path);
}
