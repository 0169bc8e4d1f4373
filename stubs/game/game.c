/* Stand-in of the native "game" library that BookEngineManager and TelrotecBookEngine import:
   it reports the engine ids listed, comma-separated, in the setting READER_NATIVE_ENGINES (none by
   default), and says that a listed engine supports every version. */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

static char **split(const char *list, int32_t *count)
{
    char **ids = malloc(sizeof(char *));
    *count = 0;
    if (list == NULL) return ids;
    char *copy = strdup(list);
    for (char *id = strtok(copy, ","); id != NULL; id = strtok(NULL, ",")) {
        ids = realloc(ids, sizeof(char *) * (*count + 1));
        ids[(*count)++] = strdup(id);
    }
    free(copy);
    return ids;
}

void GetAvailableTelrotecBookEnginesNative(char ***book_engines, int32_t *num_of_engines)
{
    *book_engines = split(getenv("READER_NATIVE_ENGINES"), num_of_engines);
}

void FreeUnManagedMemoryNative(char ***book_engines, int32_t num_of_engines)
{
    for (int32_t i = 0; i < num_of_engines; i++) free((*book_engines)[i]);
    free(*book_engines);
    *book_engines = NULL;
}

int IsEngineAndVersionNumberSupportedNative(int eng_ver, const char *eng_name)
{
    int32_t count, found = 0;
    char **ids = split(getenv("READER_NATIVE_ENGINES"), &count);
    for (int32_t i = 0; i < count; i++) {
        if (strcmp(ids[i], eng_name) == 0) found = 1;
        free(ids[i]);
    }
    free(ids);
    return found;
}

int CanLaunchBookNative(void)
{
    return 1;
}
