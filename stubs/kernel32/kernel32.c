/*
 * Stand-in for the two Windows loader functions of kernel32.dll that 010 SELDENO.QwlAnalyzer's
 * NativeMethods calls (LoadLibrary, FreeLibrary). Under Mono, SELDENO.QwlAnalyzer.dll.config maps
 * kernel32.dll to this library. LoadLibrary takes the Windows path NativeMethods builds, e.g.
 * <dir>/runtimes\win-x64\native\qwl_analyzer, turns it into a Linux one and loads the library:
 * <folder>/lib<name>.so, else the same file in the folder that holds "runtimes" (where Mono's
 * DllImport finds it, next to the assembly). NULL when there is no such library, as on Windows.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *LoadLibrary(const char *path) {
    if (!path || !*path) return NULL;
    size_t n = strlen(path);
    char *p = malloc(n + 1), *buf = malloc(2 * n + 16);
    for (size_t i = 0; i <= n; i++) p[i] = path[i] == '\\' ? '/' : path[i];
    char *slash = strrchr(p, '/'), *name = slash ? slash + 1 : p;
    void *h = NULL;
    if (!strchr(name, '.')) {
        /* "qwl_analyzer" is qwl_analyzer.dll on Windows, libqwl_analyzer.so here */
        sprintf(buf, "%.*slib%s.so", (int)(name - p), p, name);
        h = dlopen(buf, RTLD_NOW);
        char *rt = strstr(p, "/runtimes/");
        if (!h && rt) {
            sprintf(buf, "%.*s/lib%s.so", (int)(rt - p), p, name);
            h = dlopen(buf, RTLD_NOW);
        }
    } else h = dlopen(p, RTLD_NOW);
    free(p);
    free(buf);
    return h;
}

/* Returns a Win32 BOOL: nonzero on success. */
EXPORT int FreeLibrary(void *module) {
    return module && dlclose(module) == 0;
}
