/* Stand-in for the one kernel32.dll call that SharedSources makes (RegistryHelper's
   GetSystemDefaultLCID), so that its code runs under Mono on Linux. It gives the Windows
   locale id of the system's language as the environment names it (LC_ALL, then LANG);
   an unknown or unset language gives en-US, 1033. Built with cc into libkernel32.so. */
#include <stdlib.h>
#include <string.h>

static const struct { const char *name; unsigned int lcid; } locales[] = {
    {"en_US", 0x0409}, {"en_GB", 0x0809}, {"ru_RU", 0x0419}, {"de_DE", 0x0407},
    {"de_CH", 0x0807}, {"fr_FR", 0x040C}, {"fr_CH", 0x100C}, {"it_IT", 0x0410},
    {"it_CH", 0x0810}, {"es_ES", 0x0C0A}, {"pl_PL", 0x0415}, {"uk_UA", 0x0422},
};

unsigned int GetSystemDefaultLCID(void)
{
    const char *lang = getenv("LC_ALL");
    if (lang == NULL || *lang == '\0')
        lang = getenv("LANG");
    if (lang == NULL)
        return 0x0409;
    for (size_t i = 0; i < sizeof(locales) / sizeof(locales[0]); i++)
        if (strncmp(lang, locales[i].name, strlen(locales[i].name)) == 0)
            return locales[i].lcid;
    return 0x0409;
}
