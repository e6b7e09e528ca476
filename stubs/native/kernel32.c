/*
 * Stands in for kernel32.dll on Linux: the five calls that Core's MemoryUtilities imports
 * (CreateMemoryResourceNotification, QueryMemoryResourceNotification, WaitForSingleObject,
 * CloseHandle, GlobalMemoryStatusEx), answered from Linux's own memory figures
 * (/proc/meminfo, sysinfo, getrlimit, /proc/self/status).
 * Built as kernel32.dll.so, the first name .NET probes for [DllImport("kernel32.dll")].
 * Failures set errno, which .NET reads for SetLastError = true.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/resource.h>
#include <sys/sysinfo.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define POLL_MS 500

/* Laid out as MemoryUtilities.MEMORYSTATUSEX (LayoutKind.Sequential, 64 bytes). */
typedef struct {
	uint32_t dwLength;
	uint32_t dwMemoryLoad;
	uint64_t ullTotalPhys;
	uint64_t ullAvailPhys;
	uint64_t ullTotalPageFile;
	uint64_t ullAvailPageFile;
	uint64_t ullTotalVirtual;
	uint64_t ullAvailVirtual;
	uint64_t ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* 0 = LowMemoryResourceNotification, 1 = HighMemoryResourceNotification */
typedef struct {
	int type;
} notification;

/* A "kB" line of /proc/meminfo or /proc/self/status, in bytes; -1 if absent. */
static int64_t read_kb(const char *file, const char *key)
{
	char line[256];
	int64_t value = -1;
	size_t n = strlen(key);
	FILE *f = fopen(file, "r");
	if (!f)
		return -1;
	while (fgets(line, sizeof line, f))
		if (strncmp(line, key, n) == 0 && line[n] == ':') {
			value = strtoll(line + n + 1, NULL, 10) * 1024;
			break;
		}
	fclose(f);
	return value;
}

static void phys(uint64_t *total, uint64_t *avail)
{
	struct sysinfo si;
	int64_t available = read_kb("/proc/meminfo", "MemAvailable");
	sysinfo(&si);
	*total = (uint64_t)si.totalram * si.mem_unit;
	*avail = available >= 0 ? (uint64_t)available : (uint64_t)(si.freeram + si.bufferram) * si.mem_unit;
}

/* Windows' default level: about 32 MB of available memory per 4 GB, at most 64 MB; the high
 * level is three times the low one. */
static int state_holds(int type)
{
	uint64_t total, avail, low;
	phys(&total, &avail);
	low = total / 128;
	if (low > 64ull << 20)
		low = 64ull << 20;
	return type == 0 ? avail < low : avail > 3 * low;
}

void *CreateMemoryResourceNotification(int32_t notificationType)
{
	notification *n;
	if (notificationType != 0 && notificationType != 1) {
		errno = EINVAL;
		return NULL;
	}
	n = malloc(sizeof *n);
	if (n)
		n->type = notificationType;
	return n;
}

int32_t QueryMemoryResourceNotification(void *handle, int32_t *resourceState)
{
	if (!handle || !resourceState) {
		errno = EINVAL;
		return 0;
	}
	*resourceState = state_holds(((notification *)handle)->type);
	return 1;
}

/* Signalled while the notification's state holds; polled every POLL_MS until the timeout. */
uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
	struct timespec start, now, pause = { 0, POLL_MS * 1000000L };
	if (!handle) {
		errno = EBADF;
		return WAIT_FAILED;
	}
	clock_gettime(CLOCK_MONOTONIC, &start);
	for (;;) {
		uint64_t elapsed;
		if (state_holds(((notification *)handle)->type))
			return WAIT_OBJECT_0;
		clock_gettime(CLOCK_MONOTONIC, &now);
		elapsed = (uint64_t)(now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000;
		if (milliseconds != INFINITE && elapsed >= milliseconds)
			return WAIT_TIMEOUT;
		if (milliseconds != INFINITE && milliseconds - elapsed < POLL_MS)
			pause.tv_nsec = (long)(milliseconds - elapsed) * 1000000L;
		nanosleep(&pause, NULL);
	}
}

int32_t CloseHandle(void *handle)
{
	if (!handle) {
		errno = EBADF;
		return 0;
	}
	free(handle);
	return 1;
}

/* The page file figures are the commit limit as Windows reports it: RAM plus swap. */
int32_t GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
	struct rlimit as;
	int64_t swap_total = read_kb("/proc/meminfo", "SwapTotal");
	int64_t swap_free = read_kb("/proc/meminfo", "SwapFree");
	int64_t vm_size = read_kb("/proc/self/status", "VmSize");
	if (!status || status->dwLength != sizeof(MEMORYSTATUSEX)) {
		errno = EINVAL;
		return 0;
	}
	phys(&status->ullTotalPhys, &status->ullAvailPhys);
	status->dwMemoryLoad = status->ullTotalPhys ?
		(uint32_t)((status->ullTotalPhys - status->ullAvailPhys) * 100 / status->ullTotalPhys) : 0;
	status->ullTotalPageFile = status->ullTotalPhys + (swap_total > 0 ? swap_total : 0);
	status->ullAvailPageFile = status->ullAvailPhys + (swap_free > 0 ? swap_free : 0);
	/* user address space: the address-space limit if one is set, else 128 TB (47 bits) */
	if (getrlimit(RLIMIT_AS, &as) == 0 && as.rlim_cur != RLIM_INFINITY)
		status->ullTotalVirtual = as.rlim_cur;
	else
		status->ullTotalVirtual = sizeof(void *) == 8 ? 1ull << 47 : 3ull << 30;
	status->ullAvailVirtual = vm_size > 0 && (uint64_t)vm_size < status->ullTotalVirtual ?
		status->ullTotalVirtual - vm_size : 0;
	status->ullAvailExtendedVirtual = 0;
	return 1;
}
