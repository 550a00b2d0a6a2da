/*
 * Stand-in for the Windows registry API (Advapi32.dll) off Windows, written from its callers in
 * src/RegistryUtil.cs: the ten functions that it imports, with the parameter lists of its
 * DllImport lines (HKEY as a pointer-sized integer, strings as 8-bit char*).
 *
 * The store is a folder that stands for HKEY_LOCAL_MACHINE, named by the environment variable
 * REGISTRY_ROOT (unset: LicenceManager-registry in the temp folder). A key is a folder; in it, a
 * subkey is the folder "k<name>" and a value the file "v<name>", which holds the value's kind
 * (4 bytes) and then its bytes as given, so a subkey and a value may share a name. '/' and '%'
 * in names are stored as %2F and %25. Names are compared as they are written. The access mask is
 * not enforced: a 64-bit process sees one registry view, as on 64-bit Windows.
 */
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2

/* An open key other than HKEY_LOCAL_MACHINE is the address of a heap copy of its folder's path. */
typedef uintptr_t HKEY;
#define HKEY_LOCAL_MACHINE ((HKEY)0x80000002)

/* Appends "/<prefix><name>" to path, with '/' and '%' escaped; 0 when it would not fit. */
static int append(char *path, char prefix, const char *name, size_t nameLen) {
	size_t n = strlen(path);
	if (n + 2 + 3 * nameLen >= PATH_MAX)
		return 0;
	path[n++] = '/';
	path[n++] = prefix;
	for (size_t i = 0; i < nameLen; i++) {
		if (name[i] == '/' || name[i] == '%')
			n += sprintf(path + n, "%%%02X", (unsigned char)name[i]);
		else
			path[n++] = name[i];
	}
	path[n] = 0;
	return 1;
}

/* Writes the name that the folder entry stands for, without its prefix and escapes; its length. */
static int decode(const char *entryName, char *name) {
	int n = 0;
	for (const char *p = entryName + 1; *p; p++) {
		unsigned int c;
		if (*p == '%' && sscanf(p + 1, "%2x", &c) == 1) {
			name[n++] = (char)c;
			p += 2;
		} else
			name[n++] = *p;
	}
	name[n] = 0;
	return n;
}

/* Creates the folder and its missing parents; 0 on failure. */
static int makeFolders(char *path) {
	for (char *p = path + 1;; p++) {
		if (*p == '/' || *p == 0) {
			char c = *p;
			*p = 0;
			int made = mkdir(path, 0777) == 0 || errno == EEXIST;
			*p = c;
			if (!made || c == 0)
				return made;
		}
	}
}

static int isFolder(const char *path) {
	struct stat st;
	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* Writes the folder of subKey (split at backslashes; NULL or "" is the key itself) under key. */
static int keyPath(HKEY key, const char *subKey, char *path) {
	if (key == HKEY_LOCAL_MACHINE) {
		const char *root = getenv("REGISTRY_ROOT"), *temp = getenv("TMPDIR");
		if (root && *root)
			snprintf(path, PATH_MAX, "%s", root);
		else
			snprintf(path, PATH_MAX, "%s/LicenceManager-registry", temp && *temp ? temp : "/tmp");
		if (!makeFolders(path))
			return ERROR_ACCESS_DENIED;
	} else if (key)
		snprintf(path, PATH_MAX, "%s", (const char *)key);
	else
		return ERROR_INVALID_HANDLE;

	for (const char *p = subKey ? subKey : ""; *p;) {
		size_t len = strcspn(p, "\\");
		if (len && !append(path, 'k', p, len))
			return ERROR_INVALID_PARAMETER;
		p += len + (p[len] != 0);
	}
	return ERROR_SUCCESS;
}

static int valuePath(HKEY key, const char *valueName, char *path) {
	int error = keyPath(key, NULL, path);
	if (!error && !append(path, 'v', valueName ? valueName : "", valueName ? strlen(valueName) : 0))
		error = ERROR_INVALID_PARAMETER;
	return error;
}

/* Reads a value's kind and size and, when data is given and *size is large enough, its bytes. */
static int readValue(const char *path, int *type, void *data, int *size) {
	FILE *f = fopen(path, "rb");
	if (!f)
		return ERROR_FILE_NOT_FOUND;
	int kind = 0, error = ERROR_SUCCESS;
	fseek(f, 0, SEEK_END);
	int len = (int)ftell(f) - (int)sizeof kind;
	rewind(f);
	if (len < 0 || fread(&kind, sizeof kind, 1, f) != 1)
		error = ERROR_FILE_NOT_FOUND;
	else if (data && *size < len)
		error = ERROR_MORE_DATA;
	else if (data && fread(data, 1, len, f) != (size_t)len)
		error = ERROR_FILE_NOT_FOUND;
	fclose(f);
	if (type)
		*type = kind;
	if (size)
		*size = len;
	return error;
}

static int isSubKey(const struct dirent *e) { return e->d_name[0] == 'k'; }
static int isValue(const struct dirent *e) { return e->d_name[0] == 'v'; }

/* Lists the key's subkeys or values in name order; the count, or -1 when the key is gone. */
static int list(const char *path, int (*filter)(const struct dirent *), struct dirent ***entries) {
	return scandir(path, entries, filter, alphasort);
}

static void freeList(struct dirent **entries, int count) {
	for (int i = 0; i < count; i++)
		free(entries[i]);
	if (count >= 0)
		free(entries);
}

/* Writes the path of the index-th subkey or value of the key, in name order, and its name. */
static int entryAt(HKEY key, int (*filter)(const struct dirent *), int index, char *path, char *name) {
	struct dirent **entries;
	int error = keyPath(key, NULL, path);
	if (error)
		return error;
	int count = list(path, filter, &entries);
	if (count < 0)
		return ERROR_FILE_NOT_FOUND;
	if (index < 0 || index >= count)
		error = ERROR_NO_MORE_ITEMS;
	else {
		size_t n = strlen(path);
		decode(entries[index]->d_name, name);
		snprintf(path + n, PATH_MAX - n, "/%s", entries[index]->d_name);
	}
	freeList(entries, count);
	return error;
}

/* Copies a name into the caller's buffer of *nameLen characters; *nameLen gets its length. */
static int giveName(const char *found, char *name, int *nameLen) {
	int len = (int)strlen(found);
	if (len >= *nameLen)
		return ERROR_MORE_DATA;
	memcpy(name, found, len + 1);
	*nameLen = len;
	return ERROR_SUCCESS;
}

int RegOpenKeyEx(HKEY key, const char *subKey, int options, int desiredAccess, HKEY *result) {
	char path[PATH_MAX];
	int error = keyPath(key, subKey, path);
	*result = 0;
	if (error)
		return error;
	if (!isFolder(path))
		return ERROR_FILE_NOT_FOUND;
	*result = (HKEY)strdup(path);
	return ERROR_SUCCESS;
}

int RegCreateKeyEx(HKEY key, const char *subKey, int reserved, void *keyClass, int options,
		int desiredAccess, void *securityAttributes, HKEY *result, int *disposition) {
	char path[PATH_MAX];
	int error = keyPath(key, subKey, path);
	*result = 0;
	if (error)
		return error;
	int existed = isFolder(path);
	if (!existed && !makeFolders(path))
		return ERROR_ACCESS_DENIED;
	if (disposition)
		*disposition = existed ? REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY;
	*result = (HKEY)strdup(path);
	return ERROR_SUCCESS;
}

int RegCloseKey(HKEY key) {
	if (!key)
		return ERROR_INVALID_HANDLE;
	if (key != HKEY_LOCAL_MACHINE)
		free((void *)key);
	return ERROR_SUCCESS;
}

/* Removes a key with its values; a key that still has subkeys is refused. */
int RegDeleteKeyEx(HKEY key, const char *subKey, int desiredAccess, int reserved) {
	char path[PATH_MAX], valueFile[PATH_MAX + NAME_MAX + 2];
	struct dirent **entries;
	int error = keyPath(key, subKey, path);
	if (error)
		return error;
	int count = list(path, isSubKey, &entries);
	freeList(entries, count);
	if (count < 0)
		return ERROR_FILE_NOT_FOUND;
	if (count > 0)
		return ERROR_ACCESS_DENIED;

	count = list(path, isValue, &entries);
	for (int i = 0; i < count; i++) {
		snprintf(valueFile, sizeof valueFile, "%s/%s", path, entries[i]->d_name);
		unlink(valueFile);
	}
	freeList(entries, count);
	return rmdir(path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

int RegDeleteValue(HKEY key, const char *valueName) {
	char path[PATH_MAX];
	int error = valuePath(key, valueName, path);
	if (error)
		return error;
	return unlink(path) == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

/* Counts and longest name lengths (without the terminating zero), and the longest value's size. */
int RegQueryInfoKey(HKEY key, void *keyClass, int *keyClassSize, void *reserved, int *numSubKeys,
		int *maxSubKeyNameLen, int *maxSubKeyClassSize, int *numValues, int *maxValueNameLen,
		int *maxValueLen, void *securityDescriptor, void *lastWriteTime) {
	char path[PATH_MAX], valueFile[PATH_MAX + NAME_MAX + 2], name[NAME_MAX + 1];
	struct dirent **subKeys, **values;
	int error = keyPath(key, NULL, path);
	if (error)
		return error;
	int subKeyCount = list(path, isSubKey, &subKeys), valueCount = list(path, isValue, &values);
	int longestSubKey = 0, longestName = 0, longestData = 0;
	for (int i = 0; i < subKeyCount; i++) {
		int len = decode(subKeys[i]->d_name, name);
		longestSubKey = len > longestSubKey ? len : longestSubKey;
	}
	for (int i = 0; i < valueCount; i++) {
		int len = decode(values[i]->d_name, name), size = 0;
		longestName = len > longestName ? len : longestName;
		snprintf(valueFile, sizeof valueFile, "%s/%s", path, values[i]->d_name);
		readValue(valueFile, NULL, NULL, &size);
		longestData = size > longestData ? size : longestData;
	}
	freeList(subKeys, subKeyCount);
	freeList(values, valueCount);
	if (subKeyCount < 0 || valueCount < 0)
		return ERROR_FILE_NOT_FOUND;

	if (keyClassSize)
		*keyClassSize = 0;
	if (maxSubKeyClassSize)
		*maxSubKeyClassSize = 0;
	*numSubKeys = subKeyCount;
	*maxSubKeyNameLen = longestSubKey;
	*numValues = valueCount;
	*maxValueNameLen = longestName;
	*maxValueLen = longestData;
	return ERROR_SUCCESS;
}

int RegQueryValueEx(HKEY key, const char *valueName, int reserved, int *type, void *data, int *size) {
	char path[PATH_MAX];
	int error = valuePath(key, valueName, path);
	return error ? error : readValue(path, type, data, size);
}

int RegEnumKeyEx(HKEY key, int index, char *name, int *nameLen, void *reserved, void *keyClass,
		int *keyClassSize, void *lastWriteTime) {
	char path[PATH_MAX], found[NAME_MAX + 1];
	int error = entryAt(key, isSubKey, index, path, found);
	return error ? error : giveName(found, name, nameLen);
}

int RegEnumValue(HKEY key, int index, char *name, int *nameLen, void *reserved, int *type,
		void *data, int *size) {
	char path[PATH_MAX], found[NAME_MAX + 1];
	int error = entryAt(key, isValue, index, path, found);
	if (!error)
		error = giveName(found, name, nameLen);
	return error ? error : readValue(path, type, data, size);
}

int RegSetValueEx(HKEY key, const char *valueName, void *reserved, int type, const void *data, int size) {
	char path[PATH_MAX];
	int error = valuePath(key, valueName, path);
	if (error)
		return error;
	FILE *f = fopen(path, "wb");
	if (!f)
		return ERROR_FILE_NOT_FOUND;
	int written = fwrite(&type, sizeof type, 1, f) == 1 && fwrite(data, 1, size, f) == (size_t)size;
	return fclose(f) == 0 && written ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}
