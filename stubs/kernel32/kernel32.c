/*
 * SOSTITUTO (stand-in) delle API di Windows kernel32/user32 per l'esecuzione sotto Mono.
 * Windows non c'e' su questa macchina: questa libreria risponde con i dati reali della macchina
 * (uname) e gestisce per davvero i file INI. Mono la carica tramite i dllmap di
 * GetOS.exe.config e JalreRex.dll.config. Solo le funzioni chiamate dal codice.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/utsname.h>
#include <unistd.h>

#define VER_PLATFORM_WIN32_NT 2
#define VER_NT_WORKSTATION 1

typedef struct {
    int32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
    int16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
    uint8_t wProductType, wReserved;
} OSVERSIONINFOEXA;

/* Versione del sistema: major.minor.build dal release di uname, il resto del release come testo. */
int GetVersionEx(OSVERSIONINFOEXA *info)
{
    struct utsname u;
    int n = 0;
    if (info == NULL || uname(&u) != 0)
        return 0;
    info->dwMajorVersion = info->dwMinorVersion = info->dwBuildNumber = 0;
    sscanf(u.release, "%d.%d.%d%n", &info->dwMajorVersion, &info->dwMinorVersion, &info->dwBuildNumber, &n);
    info->dwPlatformId = VER_PLATFORM_WIN32_NT;
    snprintf(info->szCSDVersion, sizeof(info->szCSDVersion), "%s", u.release + n);
    info->wServicePackMajor = info->wServicePackMinor = info->wSuiteMask = 0;
    info->wProductType = VER_NT_WORKSTATION;
    info->wReserved = 0;
    return 1;
}

/* L'unica metrica chiesta dal codice e' SM_SERVERR2 (89): 0, questa macchina non e' Windows Server 2003 R2.
 * Per un indice sconosciuto anche Windows risponde 0. */
int GetSystemMetrics(int index)
{
    return 0;
}

/* Percorso di Windows su questo file system: "\\" separa le cartelle come "/". */
static void percorso(const char *file, char *out, size_t size)
{
    char *c;
    snprintf(out, size, "%s", file);
    for (c = out; *c; c++)
        if (*c == '\\') *c = '/';
}

/* Percorso breve: su questo file system coincide con quello lungo; 0 se il file non esiste. */
int GetShortPathName(const char *path, char *shortPath, int size)
{
    char nome[4096];
    int len;
    if (path == NULL)
        return 0;
    percorso(path, nome, sizeof(nome));
    if (access(nome, F_OK) != 0)
        return 0;
    len = (int)strlen(path);
    if (len + 1 > size)
        return len + 1;
    memmove(shortPath, path, len + 1);
    return len;
}

/* Un nome senza cartella si cerca dove lo cerca Windows: la cartella di Windows (WINDIR), altrimenti la corrente. */
static void ini_path(const char *file, char *out, size_t size)
{
    const char *dir = getenv("WINDIR");
    if (strchr(file, '/') || strchr(file, '\\'))
        percorso(file, out, size);
    else
        snprintf(out, size, "%s/%s", dir && *dir ? dir : ".", file);
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = '\0';
    return s;
}

/* Nome della sezione se la riga e' "[sezione]", altrimenti NULL (la riga viene modificata). */
static char *ini_section(char *line)
{
    char *s = trim(line), *e;
    if (*s != '[' || (e = strchr(s, ']')) == NULL)
        return NULL;
    *e = '\0';
    return trim(s + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char path[4096], line[4096], *name, *eq, *value = NULL;
    int in = 0, len;
    FILE *f;
    if (file == NULL || section == NULL || key == NULL || size <= 0)
        return 0;
    ini_path(file, path, sizeof(path));
    if ((f = fopen(path, "r")) != NULL) {
        while (value == NULL && fgets(line, sizeof(line), f)) {
            if ((name = ini_section(line)) != NULL) {
                in = strcasecmp(name, section) == 0;
                continue;
            }
            if (in && (eq = strchr(line, '=')) != NULL) {
                *eq = '\0';
                if (strcasecmp(trim(line), key) == 0) {
                    value = trim(eq + 1);
                    len = (int)strlen(value);
                    if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
                        value[len - 1] = '\0';
                        value++;
                    }
                }
            }
        }
        fclose(f);
    }
    if (value == NULL)
        value = (char *)(def ? def : "");
    len = (int)strlen(value);
    if (len > size - 1)
        len = size - 1;
    memmove(ret, value, len);
    ret[len] = '\0';
    return len;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], line[4096], copy[4096], *name, *eq, *text = NULL;
    size_t used = 0, cap = 0, insert = (size_t)-1;
    int in = 0, done = 0;
    FILE *f;
    if (file == NULL || section == NULL || key == NULL || val == NULL)
        return 0;
    ini_path(file, path, sizeof(path));
    /* Rilegge il file riga per riga, sostituendo la chiave o annotando dove inserirla. */
    if ((f = fopen(path, "r")) != NULL) {
        while (fgets(line, sizeof(line), f)) {
            size_t n;
            strcpy(copy, line);
            if ((name = ini_section(copy)) != NULL) {
                if (in && insert == (size_t)-1) insert = used;
                in = strcasecmp(name, section) == 0;
            } else if (in && !done && (eq = strchr(copy, '=')) != NULL) {
                *eq = '\0';
                if (strcasecmp(trim(copy), key) == 0) {
                    snprintf(line, sizeof(line), "%s=%s\n", key, val);
                    done = 1;
                }
            }
            n = strlen(line);
            if (used + n + 2 > cap && (text = realloc(text, cap = (used + n + 2) * 2)) == NULL)
                return 0;
            memcpy(text + used, line, n);
            used += n;
            if (line[n - 1] != '\n') text[used++] = '\n';
        }
        if (in && insert == (size_t)-1) insert = used;
        fclose(f);
    }
    if ((f = fopen(path, "w")) == NULL) {
        free(text);
        return 0;
    }
    if (done || insert != (size_t)-1) {
        fwrite(text, 1, done ? used : insert, f);
        if (!done) fprintf(f, "%s=%s\n", key, val);
        if (!done) fwrite(text + insert, 1, used - insert, f);
    } else {
        if (used) fwrite(text, 1, used, f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    }
    fclose(f);
    free(text);
    return 1;
}
