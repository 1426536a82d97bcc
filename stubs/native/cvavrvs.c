/* Stand-in for CodeVisionAVR's IDE library (cvavrvs.dll). NewProject, WizardExecute and ImportProject
   write an Atmel Studio project (.cproj), its CodeVisionAVR project (.prj) and a C source, with no
   dialog: the chip is the preferred one, that of the imported .prj, or DEFAULT_CHIP. The others print
   what they were asked to do and succeed; the licence transfer and upgrade (Task 10 and 11) need
   CodeVisionAVR's licence server, so they always refuse. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

#define PATH_SIZE 261
#define DEFAULT_CHIP "ATmega328P"

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buffer, unsigned int size, const char *path);
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path);

static const char *configuration(int build_configuration)
{
    return build_configuration == 1 ? "Release" : "Debug";
}

/* Sets a key of the .prj unless it is there already. */
static void keep_or_write(const char *section, const char *key, const char *value, const char *prj)
{
    char old[PATH_SIZE];

    if (GetPrivateProfileString(section, key, "", old, sizeof old, prj) == 0)
        WritePrivateProfileString(section, key, value, prj);
}

/* Writes DIR/NAME.cproj, DIR/NAME.prj and DIR/NAME.c (those two only where missing) for the chip;
   a path longer than PATH_SIZE is refused. */
static int write_project(const char *cproj, const char *chip)
{
    char base[PATH_SIZE], prj[PATH_SIZE + 4], source[PATH_SIZE + 4], name[PATH_SIZE], *p;
    const char *configurations[] = { "Debug", "Release" };
    FILE *f;
    int i;

    if (strlen(cproj) >= sizeof base)
        return 0;
    strncpy(base, cproj, sizeof base - 1);
    base[sizeof base - 1] = '\0';
    p = strrchr(base, '.');
    if (p != NULL && strchr(p, '/') == NULL)
        *p = '\0';
    p = strrchr(base, '/');
    strcpy(name, p != NULL ? p + 1 : base);
    sprintf(prj, "%s.prj", base);
    keep_or_write("Chip", "Type", chip, prj);
    keep_or_write("Files", "Files", "1", prj);
    sprintf(source, "%s.c", name);
    keep_or_write("Files", "F1", source, prj);
    GetPrivateProfileString("Files", "F1", source, source, sizeof source, prj);

    f = fopen(cproj, "w");
    if (f == NULL)
        return 0;
    fprintf(f, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
               "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n"
               "  <PropertyGroup>\n"
               "    <Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration>\n"
               "    <ToolchainName>com.JalvaTor.CodeVisionAVR.C</ToolchainName>\n"
               "    <Language>C</Language>\n"
               "    <DeviceName>%s</DeviceName>\n"
               "  </PropertyGroup>\n", chip);
    for (i = 0; i < 2; i++)
        fprintf(f, "  <PropertyGroup Condition=\" '$(Configuration)' == '%s' \">\n"
                   "    <ToolchainSettings>&lt;CV&gt;&lt;CVProjectPath&gt;\"%s.prj\"&lt;/CVProjectPath&gt;&lt;/CV&gt;</ToolchainSettings>\n"
                   "  </PropertyGroup>\n", configurations[i], name);
    fprintf(f, "  <ItemGroup>\n    <Compile Include=\"%s\" />\n  </ItemGroup>\n</Project>\n", source);
    fclose(f);

    p = strrchr(base, '/');
    if (p != NULL)
        p[1] = '\0';
    else
        base[0] = '\0';
    strncat(base, source, sizeof base - strlen(base) - 1);
    if (access(base, F_OK) != 0 && (f = fopen(base, "w")) != NULL) {
        fprintf(f, "/* %s: chip %s */\n\nvoid main(void)\n{\n    while (1)\n    {\n    }\n}\n", source, chip);
        fclose(f);
    }
    printf("CodeVisionAVR: project %s written for the %s chip\n", cproj, chip);
    return 1;
}

void LoadCV(void)
{
    printf("CodeVisionAVR: library loaded\n");
    fflush(stdout);
}

int NewProject(char *atProjectPath)
{
    int result = write_project(atProjectPath, DEFAULT_CHIP);

    fflush(stdout);
    return result;
}

/* With a folder, generates a new project in its "wizard" subfolder and gives back its .cproj;
   without, generates code for the active project's chip. */
int WizardExecute(char *atProjectPath, char *preferedChip)
{
    char cproj[PATH_SIZE];
    const char *chip = preferedChip != NULL && preferedChip[0] != '\0' ? preferedChip : DEFAULT_CHIP;
    int result = 1;

    if (atProjectPath == NULL) {
        printf("CodeWizardAVR: code generated for the %s chip\n", chip);
    } else if (strlen(atProjectPath) + sizeof "/wizard/wizard.cproj" > sizeof cproj) {
        result = 0;
    } else {
        snprintf(cproj, sizeof cproj, "%s%swizard", atProjectPath, atProjectPath[0] != '\0' ? "/" : "");
        mkdir(cproj, 0777);
        strncat(cproj, "/wizard.cproj", sizeof cproj - strlen(cproj) - 1);
        result = write_project(cproj, chip);
        if (result)
            strcpy(atProjectPath, cproj);
    }
    fflush(stdout);
    return result;
}

/* Imports a CodeVisionAVR V2 project: writes the .cproj beside the .prj. */
int ImportProject(char *atProjectPath)
{
    char cproj[PATH_SIZE + 8], chip[64], *dot;
    int result;

    if (strlen(atProjectPath) >= PATH_SIZE)
        return 0;
    strcpy(cproj, atProjectPath);
    dot = strrchr(cproj, '.');
    if (dot != NULL && strchr(dot, '/') == NULL)
        *dot = '\0';
    strcat(cproj, ".cproj");
    GetPrivateProfileString("Chip", "Type", DEFAULT_CHIP, chip, sizeof chip, atProjectPath);
    result = write_project(cproj, chip);
    fflush(stdout);
    return result;
}

int ConfigureProject(char *atProjectPath, int BuildConfiguration)
{
    printf("CodeVisionAVR: project %s configured (%s)\n", atProjectPath, configuration(BuildConfiguration));
    fflush(stdout);
    return 1;
}

void UploadToArduino(char *atProjectPath, int BuildConfiguration)
{
    printf("CodeVisionAVR: upload to Arduino of %s (%s)\n", atProjectPath != NULL ? atProjectPath : "no project",
           configuration(BuildConfiguration));
    fflush(stdout);
}

void UploadToBootloader(char *atProjectPath, int BuildConfiguration, int CalledFromAtmelStudio)
{
    printf("CodeVisionAVR: upload to the bootloader of %s (%s)%s\n", atProjectPath != NULL ? atProjectPath : "no project",
           configuration(BuildConfiguration), CalledFromAtmelStudio ? ", from Atmel Studio" : "");
    fflush(stdout);
}

void DisplayBuildResult(char *atProjectPath)
{
    char chip[64];

    GetPrivateProfileString("Chip", "Type", "", chip, sizeof chip, atProjectPath);
    printf("CodeVisionAVR: build information of %s, chip %s\n", atProjectPath, chip);
    fflush(stdout);
}

int Task(int command)
{
    int result = 0;

    switch (command) {
    case 0:
        printf("CodeVisionAVR: about\n");
        result = 1;
        break;
    case 10:
    case 11:
        printf("CodeVisionAVR: licence %s refused: the licence server cannot be reached\n",
               command == 10 ? "transfer" : "upgrade");
        break;
    default:
        printf("CodeVisionAVR: command %d\n", command);
        break;
    }
    fflush(stdout);
    return result;
}
