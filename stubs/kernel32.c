/* Stand-in for the Windows host's kernel32.dll: the four calls the installer makes, answered as
 * Windows answers them. Built by the build into libkernel32.so; App.config maps kernel32.dll to it
 * under Mono. IsWow64Process2 reports the native machine that PROCESSOR_ARCHITECTURE names (AMD64
 * or ARM64, as Windows spells it), else the machine this runs on. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define IMAGE_FILE_MACHINE_UNKNOWN 0
#define IMAGE_FILE_MACHINE_AMD64 0x8664
#define IMAGE_FILE_MACHINE_ARM64 0xAA64

int AttachConsole(int process_id) { return 1; }

int FreeConsole(void) { return 1; }

intptr_t GetCurrentProcess(void) { return -1; }

int IsWow64Process2(intptr_t process, uint16_t *process_machine, uint16_t *native_machine)
{
    const char *arch = getenv("PROCESSOR_ARCHITECTURE");
    *process_machine = IMAGE_FILE_MACHINE_UNKNOWN; /* a 64-bit process, not under WOW64 */
    if (arch && strcmp(arch, "ARM64") == 0)
        *native_machine = IMAGE_FILE_MACHINE_ARM64;
    else if (arch && strcmp(arch, "AMD64") == 0)
        *native_machine = IMAGE_FILE_MACHINE_AMD64;
    else
#ifdef __aarch64__
        *native_machine = IMAGE_FILE_MACHINE_ARM64;
#else
        *native_machine = IMAGE_FILE_MACHINE_AMD64;
#endif
    return 1;
}
