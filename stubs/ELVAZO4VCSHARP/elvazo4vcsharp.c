/*
 * STAND-IN for the native legacy import library ELVAZO4VCSHARP.DLL, which can't be had here.
 * Built as libelvazo4vcsharp.so (the build runs gcc; Mono maps the DLL's name to it through App.config).
 * It does the work of the two commands that the client sends:
 *   PLUS "<list file>" "<file>" "<working dir>"   places the file's multimedia files into the working dir
 *                                                 (here: the file itself) and lists them in the list file;
 *   MSEXCELTOXML "<Excel file>" "<XML file>"     writes the first sheet's rows and cells as XML (libfreexl).
 * Returns 0, or non-zero with the error's text in message.
 */
#include <stdio.h>
#include <string.h>
#include <freexl.h>

#define MAX_ARGS 4

static int split(const char *command, char args[MAX_ARGS][1024])
{
    int count = 0;
    const char *p = command;

    while (*p && count < MAX_ARGS)
    {
        while (*p == ' ')
            p++;
        if (!*p)
            break;
        char end = ' ';
        if (*p == '"')
        {
            end = '"';
            p++;
        }
        int n = 0;
        while (*p && *p != end && n < 1023)
            args[count][n++] = *p++;
        args[count++][n] = 0;
        if (*p)
            p++;
    }

    return count;
}

static int copy_file(const char *source, const char *target)
{
    FILE *in = fopen(source, "rb");
    FILE *out = in ? fopen(target, "wb") : NULL;
    char buffer[8192];
    size_t n;

    if (!out)
    {
        if (in)
            fclose(in);
        return 1;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

static void write_escaped(FILE *out, const char *text)
{
    for (; *text; text++)
    {
        switch (*text)
        {
            case '<': fputs("&lt;", out); break;
            case '>': fputs("&gt;", out); break;
            case '&': fputs("&amp;", out); break;
            default: fputc(*text, out);
        }
    }
}

static int excel_to_xml(const char *excel, const char *xml, char *message, int size)
{
    const void *handle;
    unsigned int rows;
    unsigned short columns;

    if (freexl_open(excel, &handle) != FREEXL_OK)
    {
        snprintf(message, size, "Die Excel Datei %s kann nicht gelesen werden.", excel);
        return 1;
    }
    FILE *out = fopen(xml, "w");
    if (!out || freexl_select_active_worksheet(handle, 0) != FREEXL_OK || freexl_worksheet_dimensions(handle, &rows, &columns) != FREEXL_OK)
    {
        snprintf(message, size, "Die Datei %s kann nicht geschrieben werden.", xml);
        if (out)
            fclose(out);
        freexl_close(handle);
        return 1;
    }
    fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Sheet>\n", out);
    for (unsigned int r = 0; r < rows; r++)
    {
        fputs("  <Row>", out);
        for (unsigned short c = 0; c < columns; c++)
        {
            FreeXL_CellValue cell;
            fputs("<Cell>", out);
            if (freexl_get_cell_value(handle, r, c, &cell) == FREEXL_OK)
            {
                if (cell.type == FREEXL_CELL_INT)
                    fprintf(out, "%d", cell.value.int_value);
                else if (cell.type == FREEXL_CELL_DOUBLE)
                    fprintf(out, "%.15g", cell.value.double_value);
                else if (cell.type != FREEXL_CELL_NULL)
                    write_escaped(out, cell.value.text_value);
            }
            fputs("</Cell>", out);
        }
        fputs("</Row>\n", out);
    }
    fputs("</Sheet>\n", out);
    fclose(out);
    freexl_close(handle);
    return 0;
}

int ElvazoImport(const char *command, char *message, int size)
{
    char args[MAX_ARGS][1024];
    int count = split(command, args);

    message[0] = 0;
    if (count == 4 && strcmp(args[0], "PLUS") == 0)
    {
        const char *name = strrchr(args[2], '/');
        char target[2100];
        snprintf(target, sizeof target, "%s/%s", args[3], name ? name + 1 : args[2]);
        FILE *list = fopen(args[1], "w");
        if (!list || copy_file(args[2], target) != 0)
        {
            snprintf(message, size, "ELVAZO PLUS kann die Datei %s nicht bereitstellen.", args[2]);
            if (list)
                fclose(list);
            return 1;
        }
        fprintf(list, "%s\n", target);
        fclose(list);
        return 0;
    }
    if (count == 3 && strcmp(args[0], "MSEXCELTOXML") == 0)
        return excel_to_xml(args[1], args[2], message, size);

    snprintf(message, size, "Unbekannter Befehl: %s", command);
    return 1;
}
