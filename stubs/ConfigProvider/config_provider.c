/* Stand-in for the TV server's native library mc_config_provider.dll. Every entry point the
   backend imports, with its return rules: >0 success, 0 failure, <0 buffer too small with the
   needed lengths written back. It answers from plain files in the "data" folder beside the library:
     server.txt            server address (line 1) and web port (line 2)
     pin.txt               parental PIN; recorder.txt, parental.txt flags (0 or 1)
     epg_needed.txt        1 while the server wants the guide-service channel list (epg_channels.xml)
     refresh_count.txt     how many channel refreshes were asked for
     epg/<frequency>.id    EPG id of the channel tuned at that frequency
     epg/<frequency>.xml   its programmes; a start_time written as +N means N seconds after the
                           start of the current hour
     media/...             the media tree: each folder is a container described by container.txt
                           (name, description, logo, type, content_type), holding its recordings in
                           items.txt, one a line: id, title, description, channel, number,
                           start time, duration, state, can be deleted, url, tab-separated
   Requests arrive as XML without a terminating NUL and are read up to their closing root tag. The
   PIN arrives as UTF-16 without a terminator and is compared over the stored PIN's length. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define MAX_REQUEST (16 * 1024 * 1024)
#define ITEM_FIELDS 10

/* ---------- files ---------- */

static const char* data_path(const char* relative)
{
    static char path[4096];
    Dl_info info;
    dladdr((void*)data_path, &info);
    const char* slash = strrchr(info.dli_fname, '/');
    int dir_len = slash ? (int)(slash - info.dli_fname) : 1;
    snprintf(path, sizeof(path), "%.*s/data/%s", dir_len, slash ? info.dli_fname : ".", relative);
    return path;
}

static char* read_file(const char* relative)
{
    FILE* f = fopen(data_path(relative), "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char* text = malloc(size + 1);
    size_t got = fread(text, 1, size, f);
    text[got] = 0;
    fclose(f);
    return text;
}

static int write_file(const char* relative, const char* text)
{
    FILE* f = fopen(data_path(relative), "wb");
    if (!f)
        return 0;
    fputs(text, f);
    fclose(f);
    return 1;
}

static int read_int(const char* relative, int fallback)
{
    char* text = read_file(relative);
    int value = text ? atoi(text) : fallback;
    free(text);
    return value;
}

static int write_int(const char* relative, int value)
{
    char text[32];
    snprintf(text, sizeof(text), "%d\n", value);
    return write_file(relative, text);
}

/* ---------- text ---------- */

typedef struct { char* s; size_t len, cap; } Text;

static void add(Text* t, const char* s, size_t n)
{
    if (t->len + n + 1 > t->cap)
    {
        t->cap = (t->len + n + 1) * 2;
        t->s = realloc(t->s, t->cap);
    }
    memcpy(t->s + t->len, s, n);
    t->len += n;
    t->s[t->len] = 0;
}

static void addf(Text* t, const char* format, ...)
{
    char* s;
    va_list args;
    va_start(args, format);
    int n = vasprintf(&s, format, args);
    va_end(args);
    add(t, s, n);
    free(s);
}

/* Adds <tag>value</tag> with the value escaped; an empty value is left out. */
static void add_element(Text* t, const char* tag, const char* value)
{
    if (!value || !*value)
        return;
    addf(t, "<%s>", tag);
    for (const char* p = value; *p; p++)
    {
        if (*p == '&') add(t, "&amp;", 5);
        else if (*p == '<') add(t, "&lt;", 4);
        else if (*p == '>') add(t, "&gt;", 4);
        else add(t, p, 1);
    }
    addf(t, "</%s>", tag);
}

static const char* find(const char* text, size_t len, const char* what)
{
    return memmem(text, len, what, strlen(what));
}

/* Copies an XML request up to its closing root tag (or NUL) into a terminated string. */
static char* request_text(const char* buffer, const char* root)
{
    if (!buffer)
        return NULL;
    size_t len = strnlen(buffer, MAX_REQUEST);
    char open[128], close[128];
    snprintf(open, sizeof(open), "<%s", root);
    snprintf(close, sizeof(close), "</%s>", root);
    const char* start = find(buffer, len, open);
    if (!start)
        return NULL;
    const char* end = find(start, len - (start - buffer), ">");
    if (end && end[-1] != '/')
    {
        const char* closing = find(start, len - (start - buffer), close);
        end = closing ? closing + strlen(close) - 1 : NULL;
    }
    if (!end)
        return NULL;
    return strndup(buffer, end + 1 - buffer);
}

/* Inner text of the first <tag>, unescaped, or NULL when absent. */
static char* get_tag(const char* xml, const char* tag)
{
    char open[128], close[128];
    snprintf(open, sizeof(open), "<%s>", tag);
    snprintf(close, sizeof(close), "</%s>", tag);
    const char* start = strstr(xml, open);
    if (!start)
        return NULL;
    start += strlen(open);
    const char* end = strstr(start, close);
    if (!end)
        return NULL;
    char* value = strndup(start, end - start);
    char* out = value;
    for (char* in = value; *in; )
    {
        if (!strncmp(in, "&amp;", 5)) { *out++ = '&'; in += 5; }
        else if (!strncmp(in, "&lt;", 4)) { *out++ = '<'; in += 4; }
        else if (!strncmp(in, "&gt;", 4)) { *out++ = '>'; in += 4; }
        else *out++ = *in++;
    }
    *out = 0;
    return value;
}

/* Copies text into a caller's buffer of *len bytes; -1 and the needed length when too small. */
static int answer(const char* text, char* buffer, int* len)
{
    int needed = (int)strlen(text) + 1;
    int given = *len;
    *len = needed;
    if (needed > given)
        return -1;
    memcpy(buffer, text, needed);
    return 1;
}

/* ---------- settings and flags ---------- */

int GetServerAddress(char* buffer, int* len)
{
    char* text = read_file("server.txt");
    if (!text)
        return 0;
    text[strcspn(text, "\r\n")] = 0;
    int result = answer(text, buffer, len);
    free(text);
    return result;
}

int GetServerWebPort(int* port)
{
    char* text = read_file("server.txt");
    char* second = text ? strchr(text, '\n') : NULL;
    if (!second)
    {
        free(text);
        return 0;
    }
    *port = atoi(second + 1);
    free(text);
    return 1;
}

int RefreshChannelListAndEPG(void)
{
    return write_int("refresh_count.txt", read_int("refresh_count.txt", 0) + 1);
}

int SetDefaultRecorder(int reset)
{
    return write_int("recorder.txt", reset ? 0 : 1);
}

int IsDefaultRecorder(void)
{
    return read_int("recorder.txt", 0) > 0;
}

int IsChildProtectionEnabled(void)
{
    return read_int("parental.txt", 0) > 0;
}

int EnableChildProtection(void)
{
    return write_int("parental.txt", 1);
}

int DisableChildProtection(const char* pin_utf16)
{
    char* pin = read_file("pin.txt");
    if (!pin || !pin_utf16)
    {
        free(pin);
        return 0;
    }
    pin[strcspn(pin, "\r\n")] = 0;
    int same = 1;
    for (size_t i = 0; pin[i] && same; i++)
        same = pin_utf16[2 * i] == pin[i] && pin_utf16[2 * i + 1] == 0;
    free(pin);
    return same ? write_int("parental.txt", 0) : 0;
}

/* ---------- guide ---------- */

int IsEPGChannelDataNeeded(void)
{
    return read_int("epg_needed.txt", 0) > 0;
}

int SendEPGChannelData(const char* services)
{
    char* text = request_text(services, "channels");
    if (!text)
        return 0;
    int result = write_file("epg_channels.xml", text) && write_int("epg_needed.txt", 0);
    free(text);
    return result;
}

int GetChannelEPGInformation(int frequency, char* id_buffer, int* id_len, char* epg_buffer, int* epg_len)
{
    char name[64];
    snprintf(name, sizeof(name), "epg/%d.id", frequency);
    char* id = read_file(name);
    snprintf(name, sizeof(name), "epg/%d.xml", frequency);
    char* epg = read_file(name);
    if (!id && !epg)
        return 0;
    if (id)
        id[strcspn(id, "\r\n")] = 0;

    Text expanded = {0};
    add(&expanded, "", 0);
    long hour = (long)(time(NULL) / 3600) * 3600;
    for (const char* p = epg ? epg : ""; *p; )
    {
        if (!strncmp(p, "<start_time>+", 13))
        {
            char* end;
            long offset = strtol(p + 13, &end, 10);
            addf(&expanded, "<start_time>%ld", hour + offset);
            p = end;
        }
        else
            add(&expanded, p++, 1);
    }

    int id_needed = (int)strlen(id ? id : "") + 1, epg_needed = (int)expanded.len + 1;
    int result = 1;
    if (id_needed > *id_len || epg_needed > *epg_len)
        result = -1;
    else
    {
        memcpy(id_buffer, id ? id : "", id_needed);
        memcpy(epg_buffer, expanded.s, epg_needed);
    }
    *id_len = id_needed;
    *epg_len = epg_needed;
    free(id);
    free(epg);
    free(expanded.s);
    return result;
}

/* ---------- media tree ---------- */

typedef struct { char* line; char* fields[ITEM_FIELDS]; } Item;

/* Reads a container's items.txt; returns the count, filling items (free with free_items). */
static int read_items(const char* container, Item** items)
{
    char name[4096];
    snprintf(name, sizeof(name), "media/%s/items.txt", container);
    char* text = read_file(name);
    int count = 0;
    *items = NULL;
    for (char* line = text ? strtok(text, "\n") : NULL; line; line = strtok(NULL, "\n"))
    {
        if (*line == '#' || *line == 0)
            continue;
        *items = realloc(*items, sizeof(Item) * (count + 1));
        Item* item = &(*items)[count++];
        item->line = strdup(line);
        char* rest = item->line;
        for (int i = 0; i < ITEM_FIELDS; i++)
            item->fields[i] = rest ? strsep(&rest, "\t") : "";
    }
    free(text);
    return count;
}

static void free_items(Item* items, int count)
{
    for (int i = 0; i < count; i++)
        free(items[i].line);
    free(items);
}

static int write_items(const char* container, Item* items, int count)
{
    Text t = {0};
    add(&t, "", 0);
    for (int i = 0; i < count; i++)
        if (items[i].line)
            for (int f = 0; f < ITEM_FIELDS; f++)
                addf(&t, "%s%c", items[i].fields[f], f + 1 < ITEM_FIELDS ? '\t' : '\n');
    char name[4096];
    snprintf(name, sizeof(name), "media/%s/items.txt", container);
    int result = write_file(name, t.s);
    free(t.s);
    return result;
}

static int is_container(const char* id)
{
    struct stat st;
    char name[4096];
    snprintf(name, sizeof(name), "media/%s", id);
    return !strstr(id, "..") && stat(data_path(name), &st) == 0 && S_ISDIR(st.st_mode);
}

static int sub_folders(const char* id, struct dirent*** list)
{
    char name[4096];
    snprintf(name, sizeof(name), "media/%s", id);
    int n = scandir(data_path(name), list, NULL, alphasort);
    int kept = 0;
    for (int i = 0; i < n; i++)
    {
        char child[4096];
        snprintf(child, sizeof(child), "%s%s%s", id, *id ? "/" : "", (*list)[i]->d_name);
        if ((*list)[i]->d_name[0] != '.' && is_container(child))
            (*list)[kept++] = (*list)[i];
        else
            free((*list)[i]);
    }
    return n < 0 ? 0 : kept;
}

static int child_count(const char* id)
{
    struct dirent** folders;
    int n = sub_folders(id, &folders);
    for (int i = 0; i < n; i++)
        free(folders[i]);
    free(folders);
    Item* items;
    int count = read_items(id, &items);
    free_items(items, count);
    return n + count;
}

static void add_container(Text* t, const char* id)
{
    char name[4096];
    snprintf(name, sizeof(name), "media/%s/container.txt", id);
    char* info = read_file(name);
    const char* keys[] = { "name", "description", "logo", "type", "content_type" };
    char* values[5] = { "", "", "", "-1", "-1" };
    for (char* line = info ? strtok(info, "\n") : NULL; line; line = strtok(NULL, "\n"))
        for (int k = 0; k < 5; k++)
            if (!strncmp(line, keys[k], strlen(keys[k])) && line[strlen(keys[k])] == '=')
                values[k] = line + strlen(keys[k]) + 1;
    const char* slash = strrchr(id, '/');
    char* parent = slash ? strndup(id, slash - id) : strdup("");
    add(t, "<container>", 11);
    add_element(t, "object_id", id);
    add_element(t, "parent_id", parent);
    add_element(t, "name", values[0]);
    add_element(t, "description", values[1]);
    add_element(t, "logo", values[2]);
    addf(t, "<container_type>%s</container_type><content_type>%s</content_type><total_count>%d</total_count></container>",
         values[3], values[4], child_count(id));
    free(parent);
    free(info);
}

static void add_item(Text* t, const char* container, Item* item)
{
    char** f = item->fields;
    add(t, "<recorded_tv>", 13);
    char* id;
    asprintf(&id, "%s/%s", container, f[0]);
    add_element(t, "object_id", id);
    add_element(t, "parent_id", container);
    add_element(t, "url", f[9]);
    addf(t, "<can_be_deleted>%s</can_be_deleted><item_type>0</item_type><video_info>", atoi(f[8]) ? "true" : "false");
    add_element(t, "name", f[1]);
    add_element(t, "short_desc", f[2]);
    addf(t, "<start_time>%s</start_time><duration>%s</duration></video_info>", f[5], f[6]);
    add_element(t, "channel_name", f[3]);
    add_element(t, "channel_number", f[4]);
    addf(t, "<state>%s</state></recorded_tv>", f[7]);
    free(id);
}

/* Splits an item id "container/item" and finds the item; returns its index or -1. */
static int find_item(const char* object_id, char** container, Item** items, int* count)
{
    const char* slash = strrchr(object_id, '/');
    *container = slash ? strndup(object_id, slash - object_id) : strdup("");
    *count = strstr(object_id, "..") ? 0 : read_items(*container, items);
    for (int i = 0; i < *count; i++)
        if (!strcmp((*items)[i].fields[0], slash ? slash + 1 : object_id))
            return i;
    return -1;
}

int PlaybackGetObjects(const char* object_filter, char* buffer, int* len)
{
    char* request = request_text(object_filter, "object_requester");
    if (!request)
        return 0;
    char* id = get_tag(request, "object_id");
    char* children_text = get_tag(request, "is_children_request");
    char* start_text = get_tag(request, "start_position");
    char* count_text = get_tag(request, "requested_count");
    if (!id)
        id = strdup("");
    int children = !children_text || strcmp(children_text, "false") != 0;
    int start = start_text ? atoi(start_text) : 0;
    int wanted = count_text ? atoi(count_text) : -1;
    free(children_text);
    free(start_text);
    free(count_text);
    free(request);

    Text containers = {0}, items_xml = {0};
    add(&containers, "", 0);
    add(&items_xml, "", 0);
    int total = 0, actual = 0, result = 1;
    if (is_container(id) && children)
    {
        struct dirent** folders;
        int n = sub_folders(id, &folders);
        Item* items;
        int count = read_items(id, &items);
        total = n + count;
        for (int i = start < 0 ? 0 : start; i < total && (wanted < 0 || actual < wanted); i++, actual++)
        {
            if (i < n)
            {
                char child[4096];
                snprintf(child, sizeof(child), "%s%s%s", id, *id ? "/" : "", folders[i]->d_name);
                add_container(&containers, child);
            }
            else
                add_item(&items_xml, id, &items[i - n]);
        }
        for (int i = 0; i < n; i++)
            free(folders[i]);
        free(folders);
        free_items(items, count);
    }
    else if (is_container(id))
    {
        add_container(&containers, id);
        total = actual = 1;
    }
    else
    {
        char* container;
        Item* items;
        int count;
        int index = find_item(id, &container, &items, &count);
        if (index >= 0)
        {
            add_item(&items_xml, container, &items[index]);
            total = actual = 1;
        }
        else
            result = 0;
        free(container);
        free_items(items, count);
    }

    if (result)
    {
        Text reply = {0};
        addf(&reply, "<?xml version=\"1.0\" encoding=\"utf-8\"?><object xmlns=\"http://www.tortetix.com\">"
                     "<containers>%s</containers><items>%s</items><actual_count>%d</actual_count><total_count>%d</total_count></object>",
             containers.s, items_xml.s, actual, total);
        result = answer(reply.s, buffer, len);
        free(reply.s);
    }
    free(containers.s);
    free(items_xml.s);
    free(id);
    return result;
}

/* Finds the item a request names, lets change() alter it and writes the list back. */
static int change_item(const char* request_buffer, const char* root, int (*change)(Item*))
{
    char* request = request_text(request_buffer, root);
    char* id = request ? get_tag(request, "object_id") : NULL;
    int result = 0;
    if (id)
    {
        char* container;
        Item* items;
        int count;
        int index = find_item(id, &container, &items, &count);
        if (index >= 0 && change(&items[index]))
            result = write_items(container, items, count);
        free(container);
        free_items(items, count);
    }
    free(id);
    free(request);
    return result;
}

static int remove_item(Item* item)
{
    if (!atoi(item->fields[8]))
        return 0;
    free(item->line);
    item->line = NULL;
    return 1;
}

static int stop_item(Item* item)
{
    if (atoi(item->fields[7]) != 0)
        return 0;
    item->fields[7] = "2";
    return 1;
}

int PlaybackRemoveObject(const char* object_remover)
{
    return change_item(object_remover, "object_remover", remove_item);
}

int PlaybackStopRecording(const char* stop_recording)
{
    return change_item(stop_recording, "stop_recording", stop_item);
}
