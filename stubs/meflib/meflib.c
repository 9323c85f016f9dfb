/* Stand-in for the native MEF reader meflib.dll, written from its callers (src/MefInterface.cs,
 * src/MefSession.cs); it reads no MEF files but a plain session layout:
 * - the session path is a directory; each file NAME.txt in it is one channel named NAME, channels
 *   in name order;
 * - a channel file's first line is "<rate in Hz> <start time in Unix microseconds>"; the rest are
 *   its samples, integers separated by white space, -2147483648 where a sample is missing;
 * - a file named "password" in the directory, where present, holds the password that the session
 *   needs. */
#include <ctype.h>
#include <dirent.h>
#include <inttypes.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *name; double rate; int64_t start, count; int32_t *samples; } channel;
typedef struct { int count; channel *channels; } session;

static int by_name(const void *a, const void *b)
{
    return strcmp(((const channel *) a)->name, ((const channel *) b)->name);
}

/* True where the session has no password file or the one given matches it. */
static int password_ok(const char *path, const char *password)
{
    char file[4096], needed[256];
    snprintf(file, sizeof file, "%s/password", path);
    FILE *f = fopen(file, "r");
    if (!f)
        return 1;
    size_t n = fread(needed, 1, sizeof needed - 1, f);
    fclose(f);
    while (n > 0 && isspace((unsigned char) needed[n - 1]))
        n--;
    needed[n] = 0;
    return password && strcmp(needed, password) == 0;
}

static int read_channel(const char *path, const char *file, channel *c)
{
    char name[4096];
    int64_t capacity = 0;
    int32_t sample;
    snprintf(name, sizeof name, "%s/%s", path, file);
    c->name = strndup(file, strlen(file) - 4);
    FILE *f = fopen(name, "r");
    if (!f)
        return 0;
    int ok = fscanf(f, "%lf %" SCNd64, &c->rate, &c->start) == 2;
    while (ok && fscanf(f, "%" SCNd32, &sample) == 1)
    {
        if (c->count == capacity)
            c->samples = realloc(c->samples, (capacity = capacity * 2 + 64) * sizeof *c->samples);
        c->samples[c->count++] = sample;
    }
    fclose(f);
    return ok;
}

void DLL_free_session(session *s)
{
    for (int i = 0; i < s->count; i++)
    {
        free(s->channels[i].name);
        free(s->channels[i].samples);
    }
    free(s->channels);
    free(s);
}

session *DLL_read_MEF_session(const char *path, const char *password)
{
    DIR *dir = path ? opendir(path) : NULL;
    if (!dir)
        return NULL;
    if (!password_ok(path, password))
    {
        closedir(dir);
        return NULL;
    }
    session *s = calloc(1, sizeof *s);
    struct dirent *e;
    int ok = 1;
    while (ok && (e = readdir(dir)))
    {
        size_t n = strlen(e->d_name);
        if (n <= 4 || strcmp(e->d_name + n - 4, ".txt") != 0)
            continue;
        s->channels = realloc(s->channels, (s->count + 1) * sizeof *s->channels);
        memset(&s->channels[s->count], 0, sizeof *s->channels);
        ok = read_channel(path, e->d_name, &s->channels[s->count++]);
    }
    closedir(dir);
    if (!ok)
    {
        DLL_free_session(s);
        return NULL;
    }
    qsort(s->channels, s->count, sizeof *s->channels, by_name);
    return s;
}

/* The rate that all channels share, 0 where they differ. */
double DLL_get_sampling_frequency(session *s)
{
    for (int i = 1; i < s->count; i++)
        if (s->channels[i].rate != s->channels[0].rate)
            return 0;
    return s->count ? s->channels[0].rate : 0;
}

double DLL_get_channel_sampling_frequency(session *s, int channel_index)
{
    return s->channels[channel_index].rate;
}

int64_t DLL_read_session_start_time(session *s)
{
    int64_t start = s->count ? s->channels[0].start : 0;
    for (int i = 1; i < s->count; i++)
        if (s->channels[i].start < start)
            start = s->channels[i].start;
    return start;
}

/* The time of the latest last sample. */
int64_t DLL_read_session_end_time(session *s)
{
    int64_t end = 0;
    for (int i = 0; i < s->count; i++)
    {
        channel *c = &s->channels[i];
        int64_t last = c->start + (int64_t) ((c->count - 1) * 1000000.0 / c->rate);
        if (i == 0 || last > end)
            end = last;
    }
    return end;
}

int DLL_get_num_channels(session *s)
{
    return s->count;
}

int DLL_read_session_channel_names(session *s, char **names)
{
    for (int i = 0; i < s->count; i++)
        names[i] = s->channels[i].name;
    return s->count;
}

int64_t DLL_read_channel_number_of_samples(session *s, int channel_index)
{
    return s->channels[channel_index].count;
}

/* Samples start to end - 1 into output from index 0; returns how many it wrote. */
int64_t DLL_read_samples(session *s, int channel_index, int64_t start, int64_t end, int32_t *output)
{
    channel *c = &s->channels[channel_index];
    int64_t i = start;
    for (; i >= 0 && i < end && i < c->count; i++)
        output[i - start] = c->samples[i];
    return i - start;
}

/* Fills as many slots as MefSession.ReadSamplesTime sizes its buffer: slot j holds the sample at
 * start_time + j sample periods, INT32_MIN where that time lies before the first sample or after
 * the last; returns the slot count. */
int64_t DLL_read_samples_time(session *s, int channel_index, int64_t start_time, int64_t end_time, int32_t *output)
{
    channel *c = &s->channels[channel_index];
    int slots = (int) ((double) (end_time - start_time) / 1000000.0 * c->rate) + 1;
    double first = (double) (start_time - c->start) * c->rate / 1000000.0;
    for (int j = 0; j < slots; j++)
    {
        double k = first + j;
        output[j] = k < 0 || k > c->count - 1 ? INT32_MIN : c->samples[(int64_t) k];
    }
    return slots;
}
