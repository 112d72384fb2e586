/*
 * Stand-in for the device: Windows CE's coredll.dll and aygshell.dll, with each entry
 * point that Zalrorex.Native imports. Nothing is switched: every call writes one line naming it and
 * its arguments to stderr, power requirements get new handles and device states are remembered.
 * Built by Zalrorex.csproj as libcoredll.so and libaygshell.so.
 */
#include <stdio.h>
#include <string.h>

#define MAX_DEVICES 16
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2

static struct { char name[64]; int state; } devices[MAX_DEVICES];
static int device_count;
static int last_handle;

/* the device's place in the table, or device_count when it is not there yet */
static int find_device(const char *device)
{
    int i;
    for (i = 0; i < device_count && strcmp(devices[i].name, device) != 0; i++)
        ;
    return i;
}

static void remember_state(const char *device, int state)
{
    int i = find_device(device);
    if (i == MAX_DEVICES)
        return;
    if (i == device_count) {
        snprintf(devices[i].name, sizeof devices[i].name, "%s", device);
        device_count++;
    }
    devices[i].state = state;
}

void SystemIdleTimerReset(void)
{
    fprintf(stderr, "SystemIdleTimerReset()\n");
}

int SetPowerRequirement(const char *device, int state, unsigned int flags, const char *name,
                        unsigned long long reserved)
{
    int handle = ++last_handle;
    remember_state(device, state);
    fprintf(stderr, "SetPowerRequirement(%s, D%d, %u, %s, %llu) = %d\n", device, state, flags,
            name ? name : "NULL", reserved, handle);
    return handle;
}

int ReleasePowerRequirement(int requirement)
{
    fprintf(stderr, "ReleasePowerRequirement(%d)\n", requirement);
    return ERROR_SUCCESS;
}

int SetDevicePower(const char *device, int flags, int state)
{
    remember_state(device, state);
    fprintf(stderr, "SetDevicePower(%s, %d, D%d)\n", device, flags, state);
    return ERROR_SUCCESS;
}

int GetDevicePower(const char *device, int flags, int *state)
{
    int i = find_device(device);
    if (i == device_count) {
        fprintf(stderr, "GetDevicePower(%s, %d): no state set\n", device, flags);
        return ERROR_FILE_NOT_FOUND;
    }
    *state = devices[i].state;
    fprintf(stderr, "GetDevicePower(%s, %d) = D%d\n", device, flags, *state);
    return ERROR_SUCCESS;
}

int DevicePowerNotify(const char *device, int state, int flags)
{
    fprintf(stderr, "DevicePowerNotify(%s, D%d, %d)\n", device, state, flags);
    return ERROR_SUCCESS;
}

int PowerPolicyNotify(int message, int on_or_off)
{
    fprintf(stderr, "PowerPolicyNotify(%d, %d)\n", message, on_or_off);
    return 1;
}

int ExitWindowsEx(unsigned int flags, int reserved)
{
    fprintf(stderr, "ExitWindowsEx(%u, %d): requested only\n", flags, reserved);
    return 1;
}
