/* Stand-in for any2csv.dll, the outside native converter that CtlSejOqn.ImportFile calls
   (it can't be had here). any2csv(input, output name, output folder, format description) cuts
   each fixed-width line of the input into the fields that the format description lists (one a
   line: name, start from 1, length), writes them trimmed and delimited by ';' into
   folder/name, and writes folder/schema.ini describing that file for the text driver.
   Paths join folders with '\', read here as a separator; a UTF-8 byte order mark at the start of
   the input (Mono's Encoding.Default writes one) is skipped. 0 on success, non-zero on failure. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXCOL 64

static char *chemin(const char *dir, const char *nom)
{
    char *p = malloc(strlen(dir) + strlen(nom) + 2), *c;
    sprintf(p, nom[0] ? "%s/%s" : "%s", dir, nom);
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

int any2csv(const char *ficent, const char *ficout, const char *repout, const char *ficfmt)
{
    char nom[MAXCOL][64], *ligne = NULL, *p;
    int deb[MAXCOL], lg[MAXCOL], n = 0, i, rc = 1;
    size_t taille = 0;
    ssize_t len;
    FILE *fmt, *ent = NULL, *out = NULL, *ini = NULL;

    p = chemin(ficfmt, "");
    fmt = fopen(p, "r");
    free(p);
    if (!fmt) return 1;
    while (n < MAXCOL && fscanf(fmt, "%63s %d %d", nom[n], &deb[n], &lg[n]) == 3) n++;
    fclose(fmt);

    p = chemin(ficent, ""); ent = fopen(p, "r"); free(p);
    p = chemin(repout, ficout); out = fopen(p, "w"); free(p);
    p = chemin(repout, "schema.ini"); ini = fopen(p, "w"); free(p);
    if (n > 0 && ent && out && ini)
    {
        if (!(fgetc(ent) == 0xEF && fgetc(ent) == 0xBB && fgetc(ent) == 0xBF)) rewind(ent);
        while ((len = getline(&ligne, &taille, ent)) >= 0)
        {
            while (len > 0 && (ligne[len - 1] == '\n' || ligne[len - 1] == '\r')) ligne[--len] = 0;
            for (i = 0; i < n; i++)
            {
                int d = deb[i] - 1, f = deb[i] - 1 + lg[i];
                if (d > len) d = len;
                if (f > len) f = len;
                while (d < f && ligne[d] == ' ') d++;
                while (f > d && ligne[f - 1] == ' ') f--;
                fprintf(out, "%s%.*s", i ? ";" : "", f > d ? f - d : 0, ligne + d);
            }
            fputc('\n', out);
        }
        fprintf(ini, "[%s]\nColNameHeader=False\nFormat=Delimited(;)\nCharacterSet=ANSI\n", ficout);
        for (i = 0; i < n; i++)
            fprintf(ini, "col%d=%s Text Width %d\n", i + 1, nom[i], lg[i]);
        rc = 0;
    }
    free(ligne);
    if (ent) fclose(ent);
    if (out && fclose(out) != 0) rc = 1;
    if (ini && fclose(ini) != 0) rc = 1;
    return rc;
}
