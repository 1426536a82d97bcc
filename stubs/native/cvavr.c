/* Stand-in for CodeVisionAVR's command line compiler (cvavr.exe): "PROJECT.prj" OPTIONS.
   -n DEVICE FILE creates the .prj, -d DEVICE sets its chip. A build (-b, -ba; -dbg or -rel; -p, -com,
   -pi, -sck for the programmer) checks each source of the .prj: "Error: FILE(LINE): text" or
   "Warning: FILE(LINE): text" for each #error or #warning line, the #include "..." headers of each
   source in [HeadersList] and [HeaderN], and with no error the output files in the configuration's
   List and Bin folders, and the function call tree in NAME.fct beside the .prj (each function's calls one
   tab deeper; the top lines are the functions that none of the sources calls). -cl removes the output
   files, -s FILES checks only the files named. Exit 1 on errors. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buffer, unsigned int size, const char *path);
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path);

static const char *prj;
static char name[260], chip[64];
static int errors, warnings;

/* The functions defined in the sources, with the functions that their bodies call */
static struct function {
    char name[64], calls[64][64];
    int count, called, on_path;
} functions[256], *current;
static int function_count;

static const char *list_extensions[] = { ".asm", ".lst", ".map", NULL };
static const char *bin_extensions[] = { ".hex", ".elf", ".rom", ".eep", NULL };

static void slashes(char *path)
{
    for (; *path != '\0'; path++)
        if (*path == '\\')
            *path = '/';
}

static void write_int(const char *section, const char *key, int value)
{
    char text[16];

    sprintf(text, "%d", value);
    WritePrivateProfileString(section, key, text, prj);
}

static struct function *find(const char *name)
{
    int i;

    for (i = 0; i < function_count; i++)
        if (strcmp(functions[i].name, name) == 0)
            return &functions[i];
    return NULL;
}

static int identifier_char(char c)
{
    return isalnum((unsigned char)c) || c == '_';
}

/* A line of a source: a function definition starts at column 0, holds a '(' and does not end with ';';
   its body runs to the next line that starts with '}', and its calls are the identifiers followed by '('. */
static void scan(char *line)
{
    static const char *keywords[] = { "if", "while", "for", "switch", "return", "sizeof", NULL };
    char *p = strchr(line, '('), *end = line + strlen(line), call[64];
    const char **keyword;
    int i;

    while (end > line && isspace((unsigned char)end[-1]))
        end--;
    if (line[0] == '}') {
        current = NULL;
    } else if ((isalpha((unsigned char)line[0]) || line[0] == '_') && p != NULL && end[-1] != ';') {
        while (p > line && isspace((unsigned char)p[-1]))
            p--;
        for (end = p; p > line && identifier_char(p[-1]); p--)
            ;
        current = function_count < 256 ? &functions[function_count++] : NULL;
        if (current != NULL)
            snprintf(current->name, sizeof current->name, "%.*s", (int)(end - p), p);
    } else if (current != NULL) {
        for (p = line; *p != '\0'; p = end > p ? end : p + 1) {
            for (end = p; identifier_char(*end); end++)
                ;
            if (end == p || isdigit((unsigned char)*p) || end[strspn(end, " \t")] != '(')
                continue;
            snprintf(call, sizeof call, "%.*s", (int)(end - p), p);
            for (keyword = keywords; *keyword != NULL && strcmp(*keyword, call) != 0; keyword++)
                ;
            if (*keyword != NULL)
                continue;
            for (i = 0; i < current->count && strcmp(current->calls[i], call) != 0; i++)
                ;
            if (i == current->count && i < 64)
                strcpy(current->calls[current->count++], call);
        }
    }
}

/* Writes the calls of a function one tab deeper, and those of the functions it calls below them. */
static void write_calls(FILE *f, struct function *caller, int depth)
{
    struct function *callee;
    int i, tab;

    caller->on_path = 1;
    for (i = 0; i < caller->count; i++) {
        for (tab = 0; tab < depth; tab++)
            fputc('\t', f);
        fprintf(f, "%s\n", caller->calls[i]);
        callee = find(caller->calls[i]);
        if (callee != NULL && !callee->on_path)
            write_calls(f, callee, depth + 1);
    }
    caller->on_path = 0;
}

static void write_call_tree(void)
{
    struct function *callee;
    char path[300];
    FILE *f;
    int i, j;

    for (i = 0; i < function_count; i++)
        for (j = 0; j < functions[i].count; j++)
            if ((callee = find(functions[i].calls[j])) != NULL)
                callee->called = 1;
    snprintf(path, sizeof path, "%s.fct", name);
    f = fopen(path, "w");
    if (f == NULL)
        return;
    for (i = 0; i < function_count; i++)
        if (!functions[i].called) {
            fprintf(f, "%s\n", functions[i].name);
            write_calls(f, &functions[i], 1);
        }
    fclose(f);
}

/* Prints the #error and #warning lines of a source; with index > 0 lists its headers in [Header<index>]. */
static void check(char *file, int index)
{
    char line[1024], section[32], key[16], header[260];
    int number = 0, headers = 0;
    FILE *f;

    slashes(file);
    f = fopen(file, "r");
    if (f == NULL) {
        printf("Error: %s(1): can't open the file\n", file);
        errors++;
        return;
    }
    sprintf(section, "Header%d", index);
    current = NULL;
    while (fgets(line, sizeof line, f) != NULL) {
        char *p = line + strspn(line, " \t");

        number++;
        p[strcspn(p, "\r\n")] = '\0';
        if (strncmp(p, "#error", 6) == 0) {
            printf("Error: %s(%d): %s\n", file, number, p + 6 + strspn(p + 6, " \t"));
            errors++;
        } else if (strncmp(p, "#warning", 8) == 0) {
            printf("Warning: %s(%d): %s\n", file, number, p + 8 + strspn(p + 8, " \t"));
            warnings++;
        } else if (index > 0 && sscanf(p, "#include \"%259[^\"]\"", header) == 1) {
            sprintf(key, "F%d", ++headers);
            WritePrivateProfileString(section, key, header, prj);
        } else if (index > 0) {
            scan(line);
        }
    }
    fclose(f);
    if (index > 0)
        write_int(section, "Files", headers);
}

static void make_dirs(char *dir)
{
    char *p;

    for (p = dir + 1; *p != '\0'; p++)
        if (*p == '/') {
            *p = '\0';
            mkdir(dir, 0777);
            *p = '/';
        }
    mkdir(dir, 0777);
}

/* Writes (or removes) the output files of a configuration in its List or Bin folder. */
static void outputs(const char *config, const char *kind, const char **extensions, int write)
{
    char key[32], dir[260], path[600];

    sprintf(key, "%s%sDir", config, kind);
    GetPrivateProfileString("Output", key, "", dir, sizeof dir, prj);
    if (dir[0] == '\0')
        sprintf(dir, "%s/%s", config, strcmp(kind, "Bin") == 0 ? "Exe" : "List");
    slashes(dir);
    if (write)
        make_dirs(dir);
    for (; *extensions != NULL; extensions++) {
        snprintf(path, sizeof path, "%s/%s%s", dir, name, *extensions);
        if (write) {
            FILE *f = fopen(path, "w");

            if (f == NULL)
                continue;
            if (strcmp(*extensions, ".hex") == 0)
                fputs(":00000001FF\n", f);
            else
                fprintf(f, "; %s%s: %s, %s configuration\n", name, *extensions, chip, config);
            fclose(f);
        } else {
            remove(path);
        }
    }
}

/* The value of an option, empty when the next argument is another option. */
static const char *option(int argc, char **argv, int *i)
{
    if (*i + 1 < argc && argv[*i + 1][0] != '-')
        return argv[++*i];
    return "";
}

int main(int argc, char **argv)
{
    char dir[4096], file[260], key[16], *slash, *dot;
    const char *config = "Debug", *programmer = NULL, *com = "", *interface = "", *sck = "";
    int i, n, build = 0, clean = 0, checked = 0;

    if (argc < 2) {
        fprintf(stderr, "usage: cvavr PROJECT.prj OPTIONS\n");
        return 2;
    }
    slashes(argv[1]);
    strncpy(dir, argv[1], sizeof dir - 1);
    slash = strrchr(dir, '/');
    if (slash != NULL) {
        *slash = '\0';
        if (chdir(dir[0] != '\0' ? dir : "/") != 0) {
            printf("Error: %s(1): no such folder\n", argv[1]);
            return 1;
        }
    }
    prj = slash != NULL ? argv[1] + (slash - dir) + 1 : argv[1];
    strncpy(name, prj, sizeof name - 1);
    dot = strrchr(name, '.');
    if (dot != NULL)
        *dot = '\0';

    for (i = 2; i < argc; i++) {
        if (strcmp(argv[i], "-n") == 0 && i + 2 < argc) {
            remove(prj);
            WritePrivateProfileString("Chip", "Type", argv[i + 1], prj);
            WritePrivateProfileString("Files", "Files", "1", prj);
            WritePrivateProfileString("Files", "F1", argv[i + 2], prj);
            printf("Created %s for the %s chip\n", prj, argv[i + 1]);
            i += 2;
        } else if (strcmp(argv[i], "-d") == 0 && i + 1 < argc) {
            WritePrivateProfileString("Chip", "Type", argv[++i], prj);
            printf("Chip of %s set to %s\n", prj, argv[i]);
        } else if (strcmp(argv[i], "-b") == 0 || strcmp(argv[i], "-ba") == 0) {
            build = 1;
        } else if (strcmp(argv[i], "-cl") == 0) {
            clean = 1;
        } else if (strcmp(argv[i], "-dbg") == 0) {
            config = "Debug";
        } else if (strcmp(argv[i], "-rel") == 0) {
            config = "Release";
        } else if (strcmp(argv[i], "-p") == 0) {
            programmer = option(argc, argv, &i);
        } else if (strcmp(argv[i], "-com") == 0) {
            com = option(argc, argv, &i);
        } else if (strcmp(argv[i], "-pi") == 0) {
            interface = option(argc, argv, &i);
        } else if (strcmp(argv[i], "-sck") == 0) {
            sck = option(argc, argv, &i);
        } else if (strcmp(argv[i], "-s") == 0) {
            for (i++; i < argc; i++)
                check(argv[i], 0);
            checked = 1;
        }
    }

    GetPrivateProfileString("Chip", "Type", "", chip, sizeof chip, prj);
    if (build) {
        GetPrivateProfileString("Files", "Files", "0", file, sizeof file, prj);
        n = atoi(file);
        write_int("HeadersList", "Files", n);
        for (i = 1; i <= n; i++) {
            sprintf(key, "F%d", i);
            GetPrivateProfileString("Files", key, "", file, sizeof file, prj);
            check(file, i);
        }
        if (errors == 0) {
            outputs(config, "List", list_extensions, 1);
            outputs(config, "Bin", bin_extensions, 1);
            write_call_tree();
            printf("%s built for the %s chip, %s configuration\n", name, chip, config);
            if (programmer != NULL)
                printf("Programming the %s chip with %s, COM port '%s', interface %s, SCK %s\n",
                       chip, programmer, com, interface, sck);
        }
    }
    if (clean) {
        outputs("Debug", "List", list_extensions, 0);
        outputs("Debug", "Bin", bin_extensions, 0);
        outputs("Release", "List", list_extensions, 0);
        outputs("Release", "Bin", bin_extensions, 0);
        printf("Output files of %s removed\n", name);
    }
    if (build || checked)
        printf("%d error(s), %d warning(s)\n", errors, warnings);
    return errors != 0;
}
