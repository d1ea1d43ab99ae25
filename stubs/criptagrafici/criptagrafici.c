/*
 * SOSTITUTO (stand-in) della libreria della chiave di protezione criptagrafici, caricata da DllLinux
 * come criptagrafici.so. E' il controllo della licenza e resta in vigore: risponde come una macchina
 * senza chiave di protezione (WarningChiaveDemo), senza licenza, moduli o servizi, senza protezione
 * software, e AttivaProdotto rifiuta sempre. Nulla le fa concedere una chiave.
 * Il resto lo fa davvero: CheckSum (MD5 dei dati), seriali e MAC letti da questa macchina,
 * CAC conservato in un file accanto al percorso dato. Codici di ritorno: i valori di KeyReturns.
 */
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define LetturaChiaveOK 0
#define WarningChiaveDemo 1
#define ErrAperturaFile (-1)
#define ErrChiaveAssente (-2)
#define ErrChiaveNonValida (-3)
#define LUNGHEZZA_MAX 200
#define LUNGHEZZA_CAC 24

unsigned char *MD5(const unsigned char *d, size_t n, unsigned char *md); /* da libcrypto */

static void svuota(char *s) { if (s) *s = '\0'; }

/* Prima riga di un file, senza spazi finali; 0 se letta e non vuota. */
static int leggi_riga(const char *file, char *out, size_t size)
{
    FILE *f = fopen(file, "r");
    size_t n;
    *out = '\0';
    if (f == NULL)
        return ErrAperturaFile;
    if (fgets(out, (int)size, f) == NULL)
        *out = '\0';
    fclose(f);
    for (n = strlen(out); n > 0 && (out[n - 1] == '\n' || out[n - 1] == '\r' || out[n - 1] == ' '); n--)
        out[n - 1] = '\0';
    return *out ? LetturaChiaveOK : ErrAperturaFile;
}

/* Chiave: nessuna chiave di protezione su questa macchina. */
int GetKeyDataToShowGrafici(char *sKeyValue, char *sKeyData, char *sPathRoot)
{
    svuota(sKeyValue);
    svuota(sKeyData);
    return WarningChiaveDemo;
}

int GetKeyDataToShowGraficiNoCache(char *sKeyValue, char *sKeyData, char *sPathRoot)
{
    return GetKeyDataToShowGrafici(sKeyValue, sKeyData, sPathRoot);
}

int GetModule2(char *sSistInfo, char *sModulo, char *sPathRoot, char *sLicenza)
{
    svuota(sLicenza);
    return WarningChiaveDemo;
}

int IsProtezioneSW(void)
{
    return 0;
}

/* Nessun valore di licenza o di modulo senza chiave. */
int GetLicenseParameter(char *rootPath, int pos, char *value)
{
    svuota(value);
    return ErrChiaveAssente;
}

int GetLicenseVariable(char *rootPath, int pos, char *value)
{
    svuota(value);
    return ErrChiaveAssente;
}

int GetModuleVariableByPos(char *rootPath, int modulePos, int variablePos, char *value)
{
    svuota(value);
    return ErrChiaveAssente;
}

/* L'attivazione del prodotto e' sempre rifiutata. */
int AttivaProdotto(char *sLicenza, char *sProtString, char *sDataAttiv)
{
    svuota(sProtString);
    svuota(sDataAttiv);
    return ErrChiaveNonValida;
}

/* Impronta di 16 byte dei dati; 1 = tutto ok. */
int CheckSum(const unsigned char *value, int len, unsigned char *checksum)
{
    if (value == NULL || checksum == NULL || len < 0)
        return 0;
    MD5(value, (size_t)len, checksum);
    return 1;
}

int GetComputerBiosSN(char *value)
{
    if (leggi_riga("/sys/class/dmi/id/product_serial", value, LUNGHEZZA_MAX) == 0)
        return LetturaChiaveOK;
    return leggi_riga("/sys/class/dmi/id/product_uuid", value, LUNGHEZZA_MAX);
}

int GetComputerBaseBoardSN(char *value)
{
    return leggi_riga("/sys/class/dmi/id/board_serial", value, LUNGHEZZA_MAX);
}

/* Seriale del primo disco che ne dichiara uno. */
int GetComputerDiskSN(char *value)
{
    DIR *d = opendir("/sys/block");
    struct dirent *e;
    char file[512];
    int ret = ErrAperturaFile;
    svuota(value);
    while (d && ret != LetturaChiaveOK && (e = readdir(d)) != NULL) {
        if (e->d_name[0] == '.' || !strncmp(e->d_name, "loop", 4) || !strncmp(e->d_name, "zram", 4) || !strncmp(e->d_name, "ram", 3))
            continue;
        snprintf(file, sizeof(file), "/sys/block/%s/serial", e->d_name);
        ret = leggi_riga(file, value, LUNGHEZZA_MAX);
        if (ret != LetturaChiaveOK) {
            snprintf(file, sizeof(file), "/sys/block/%s/device/serial", e->d_name);
            ret = leggi_riga(file, value, LUNGHEZZA_MAX);
        }
    }
    if (d)
        closedir(d);
    return ret;
}

int GetComputerOsSN(char *value)
{
    return leggi_riga("/etc/machine-id", value, LUNGHEZZA_MAX);
}

/* MAC della prima scheda di rete fisica (con dispositivo), altrimenti della prima che non sia loopback, e il suo nome. */
int GetMACaddress(char *macAddr, char *nomescheda)
{
    struct dirent *e;
    char file[512];
    int ret = ErrAperturaFile, fisica;
    svuota(macAddr);
    svuota(nomescheda);
    for (fisica = 1; fisica >= 0 && ret != LetturaChiaveOK; fisica--) {
        DIR *d = opendir("/sys/class/net");
        while (d && ret != LetturaChiaveOK && (e = readdir(d)) != NULL) {
            if (e->d_name[0] == '.' || !strcmp(e->d_name, "lo"))
                continue;
            snprintf(file, sizeof(file), "/sys/class/net/%s/device", e->d_name);
            if (fisica && access(file, F_OK) != 0)
                continue;
            snprintf(file, sizeof(file), "/sys/class/net/%s/address", e->d_name);
            if ((ret = leggi_riga(file, macAddr, LUNGHEZZA_MAX)) == LetturaChiaveOK && strcmp(macAddr, "00:00:00:00:00:00") == 0)
                ret = ErrAperturaFile;
            if (ret == LetturaChiaveOK)
                snprintf(nomescheda, LUNGHEZZA_MAX, "%.199s", e->d_name);
        }
        if (d)
            closedir(d);
    }
    return ret;
}

/* "1" se la macchina e' virtuale (hypervisor dichiarato da CPU, DMI o device tree), altrimenti "0". */
int GetVirtualMachine(char *value)
{
    static const char *nomi[] = { "QEMU", "KVM", "VMware", "VirtualBox", "Xen", "Microsoft Corporation", "Amazon EC2", "Google", "Firecracker", "dummy-virt" };
    static const char *fonti[] = { "/sys/class/dmi/id/sys_vendor", "/sys/class/dmi/id/product_name", "/proc/device-tree/compatible" };
    char riga[1024];
    size_t i, j;
    int virtuale = 0;
    FILE *f = fopen("/proc/cpuinfo", "r");
    while (f && !virtuale && fgets(riga, sizeof(riga), f))
        virtuale = strncmp(riga, "flags", 5) == 0 && strstr(riga, " hypervisor") != NULL;
    if (f)
        fclose(f);
    for (i = 0; i < sizeof(fonti) / sizeof(fonti[0]) && !virtuale; i++) {
        if (leggi_riga(fonti[i], riga, sizeof(riga)) != LetturaChiaveOK)
            continue;
        for (j = 0; j < sizeof(nomi) / sizeof(nomi[0]) && !virtuale; j++)
            virtuale = strstr(riga, nomi[j]) != NULL;
    }
    strcpy(value, virtuale ? "1" : "0");
    return LetturaChiaveOK;
}

/* Il CAC sta nel file <percorso>.cac accanto al percorso dato. */
int GetCACGrafici(char *sPathRoot, char *sCACValue)
{
    char file[4096];
    svuota(sCACValue);
    snprintf(file, sizeof(file), "%s.cac", sPathRoot);
    return leggi_riga(file, sCACValue, LUNGHEZZA_CAC + 1) == LetturaChiaveOK;
}

int SetCACGrafici(char *sPathRoot, char *sCACValue)
{
    char file[4096];
    FILE *f;
    snprintf(file, sizeof(file), "%s.cac", sPathRoot);
    if ((f = fopen(file, "w")) == NULL)
        return ErrAperturaFile;
    fprintf(f, "%.*s\n", LUNGHEZZA_CAC, sCACValue);
    fclose(f);
    return LetturaChiaveOK;
}
