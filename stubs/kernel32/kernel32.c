/*
 * Stand-in for kernel32.dll's LoadLibrary, GetProcAddress and FreeLibrary, which Linux does not have.
 * src/BaseLib.csproj compiles it with gcc into kernel32.dll.so beside the binaries, where NativeMethod's
 * [DllImport("kernel32.dll")] finds it. A handle is the dlopen handle itself, a full pointer as on Windows;
 * a table of the handles loaded and not yet freed tells a live handle from a freed one.
 */
#include <dlfcn.h>
#include <stddef.h>

#define MAX_LIBRARIES 256

static void *libraries[MAX_LIBRARIES];

static int FindLibrary(void *handle)
{
    for (int index = 0; handle != NULL && index < MAX_LIBRARIES; index++)
    {
        if (libraries[index] == handle)
        {
            return index;
        }
    }
    return -1;
}

void *LoadLibrary(const char *fileName)
{
    void *library = dlopen(fileName, RTLD_NOW);
    if (library == NULL)
    {
        return NULL;
    }
    for (int index = 0; index < MAX_LIBRARIES; index++)
    {
        if (libraries[index] == NULL)
        {
            libraries[index] = library;
            return library;
        }
    }
    dlclose(library);
    return NULL;
}

void *GetProcAddress(void *handle, const char *procName)
{
    return FindLibrary(handle) < 0 ? NULL : dlsym(handle, procName);
}

int FreeLibrary(void *handle)
{
    int index = FindLibrary(handle);
    if (index < 0 || dlclose(handle) != 0)
    {
        return 0;
    }
    libraries[index] = NULL;
    return 1;
}
