/* Stand-in for the Windows loader (kernel32.dll): LoadLibrary opens a shared library with dlopen
   and hands back a small index into its own table (0 on failure); FreeLibrary closes it. */
#include <dlfcn.h>

#define MAX_LIBRARIES 64

static void* libraries[MAX_LIBRARIES];

int LoadLibrary(const char* name)
{
    void* handle = dlopen(name, RTLD_NOW | RTLD_GLOBAL);
    if (handle == 0)
        return 0;
    for (int i = 1; i < MAX_LIBRARIES; i++)
        if (libraries[i] == 0)
        {
            libraries[i] = handle;
            return i;
        }
    dlclose(handle);
    return 0;
}

int FreeLibrary(int index)
{
    if (index <= 0 || index >= MAX_LIBRARIES || libraries[index] == 0)
        return 0;
    dlclose(libraries[index]);
    libraries[index] = 0;
    return 1;
}
