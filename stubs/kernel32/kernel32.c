/*
 * Stand-in for kernel32.dll's LoadLibrary, GetProcAddress and FreeLibrary, which Linux does not have.
 * src/BaseLib.csproj compiles it with gcc into kernel32.dll.so beside the binaries, where NativeMethod's
 * [DllImport("kernel32.dll")] finds it. A handle is a small int that indexes a table of dlopen handles.
 */
#include <dlfcn.h>
#include <stddef.h>

#define MAX_LIBRARIES 256

static void *libraries[MAX_LIBRARIES + 1];

static void *FindLibrary(int handle)
{
    return (handle >= 1 && handle <= MAX_LIBRARIES) ? libraries[handle] : NULL;
}

int LoadLibrary(const char *fileName)
{
    void *library = dlopen(fileName, RTLD_NOW);
    if (library == NULL)
    {
        return 0;
    }
    for (int handle = 1; handle <= MAX_LIBRARIES; handle++)
    {
        if (libraries[handle] == NULL)
        {
            libraries[handle] = library;
            return handle;
        }
    }
    dlclose(library);
    return 0;
}

void *GetProcAddress(int handle, const char *procName)
{
    void *library = FindLibrary(handle);
    return library == NULL ? NULL : dlsym(library, procName);
}

int FreeLibrary(int handle)
{
    void *library = FindLibrary(handle);
    if (library == NULL || dlclose(library) != 0)
    {
        return 0;
    }
    libraries[handle] = NULL;
    return 1;
}
