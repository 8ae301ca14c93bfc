/* Stand-in for the Kernel32 file-mapping calls that InterOp imports, over POSIX shared memory:
   the mapping "NAME" is /dev/shm/NAME. A handle is the file descriptor + 1, so 0 is never valid.
   A view keeps its size in the page just before it, for UnmapViewOfFile. */
#include <fcntl.h>
#include <stdint.h>
#include <sys/mman.h>
#include <unistd.h>

intptr_t OpenFileMapping(int access, int inherit, const char *name)
{
	return shm_open(name, O_RDONLY, 0) + 1;
}

char *MapViewOfFile(intptr_t handle, int access, int offsetHigh, int offsetLow, int size)
{
	long page = sysconf(_SC_PAGESIZE);
	char *base;
	if (handle == 0)
		return 0;
	base = mmap(0, page + size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
	if (base == MAP_FAILED)
		return 0;
	*(size_t *)base = size;
	if (mmap(base + page, size, PROT_READ, MAP_SHARED | MAP_FIXED, handle - 1, (off_t)offsetHigh << 32 | (unsigned)offsetLow) == MAP_FAILED)
	{
		munmap(base, page + size);
		return 0;
	}
	return base + page;
}

int UnmapViewOfFile(char *view)
{
	long page = sysconf(_SC_PAGESIZE);
	return view != 0 && munmap(view - page, page + *(size_t *)(view - page)) == 0;
}

int CloseHandle(intptr_t handle)
{
	return handle != 0 && close(handle - 1) == 0;
}
