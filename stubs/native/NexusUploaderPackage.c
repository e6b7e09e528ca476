/*
 * Stands in for NexusUploaderPackage.dll, the native uploader with the reporting portal and its
 * window behind it, as Metrology Reporting's ExportToMetrologyReporting imports it (Cdecl,
 * CharSet.Unicode: strings are UTF-16). Built as NexusUploaderPackage.dll.so, the first name
 * .NET probes for [DllImport("NexusUploaderPackage.dll")]. It contacts no network.
 *
 * Every call answers synchronously, before it returns, through the callback with a JSON object
 * {"statusCode":..., "message":..., "settings":..., "payload":...}:
 * - UploadDataToNexus: a local upload. 401 when the settings carry no
 *   uploaderSettings.authorizationToken; no token is ever made up. 400 when the payload is not a JSON object or a file named in a "Filename" of it
 *   is missing. Else payload.json and those files are written to a new folder
 *   <outbox>/<UTC time>-<n>, outbox = $NEXUS_STUB_OUTBOX or $TMPDIR/NexusOutbox (/tmp/NexusOutbox):
 *   200, or 500 when writing fails.
 * - OpenNexusView (the settings view when jsonData is NULL, else the review view): answers 200
 *   with the settings it was given (and the payload it was given), as if the user pressed OK;
 *   or 499 as if the user cancelled when NEXUS_STUB_CANCEL is set to anything but "" or "0".
 * - CommunicateWithCurrentCefWindow, DisposeCefWindow: no window exists, so they do nothing.
 * The settings hold the token: they are never written or logged here.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <uchar.h>
#include <unistd.h>
#include <sys/stat.h>

typedef void (*callback)(void *extra, const char16_t *json);

static size_t length16(const char16_t *s)
{
	size_t n = 0;
	while (s[n])
		n++;
	return n;
}

static char *to_utf8(const char16_t *s, size_t n)
{
	char *out = malloc(3 * n + 1);
	size_t i, o = 0;
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			out[o++] = c;
		} else if (c < 0x800) {
			out[o++] = 0xC0 | c >> 6;
			out[o++] = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			out[o++] = 0xE0 | c >> 12;
			out[o++] = 0x80 | (c >> 6 & 0x3F);
			out[o++] = 0x80 | (c & 0x3F);
		} else {
			out[o++] = 0xF0 | c >> 18;
			out[o++] = 0x80 | (c >> 12 & 0x3F);
			out[o++] = 0x80 | (c >> 6 & 0x3F);
			out[o++] = 0x80 | (c & 0x3F);
		}
	}
	out[o] = 0;
	return out;
}

static char16_t *to_utf16(const unsigned char *s)
{
	char16_t *out = malloc((strlen((const char *)s) + 1) * sizeof(char16_t));
	size_t o = 0;
	while (*s) {
		uint32_t c = *s++;
		if (c >= 0xF0 && s[0] && s[1] && s[2]) {
			c = (c & 0x07) << 18 | (s[0] & 0x3F) << 12 | (s[1] & 0x3F) << 6 | (s[2] & 0x3F);
			s += 3;
		} else if (c >= 0xE0 && s[0] && s[1]) {
			c = (c & 0x0F) << 12 | (s[0] & 0x3F) << 6 | (s[1] & 0x3F);
			s += 2;
		} else if (c >= 0xC0 && s[0]) {
			c = (c & 0x1F) << 6 | (s[0] & 0x3F);
			s += 1;
		}
		if (c >= 0x10000) {
			out[o++] = 0xD800 + ((c - 0x10000) >> 10);
			out[o++] = 0xDC00 + (c & 0x3FF);
		} else {
			out[o++] = c;
		}
	}
	out[o] = 0;
	return out;
}

static void answer(callback cb, void *extra, const char *json)
{
	char16_t *text = to_utf16((const unsigned char *)json);
	cb(extra, text);
	free(text);
}

/* The answer {"statusCode":code,"message":"<message><detail>"}, the detail escaped for JSON. */
static void answer_status(callback cb, void *extra, int code, const char *message, const char *detail)
{
	char json[8192];
	size_t o = (size_t)snprintf(json, sizeof json, "{\"statusCode\":%d,\"message\":\"%s", code, message);
	for (; detail && *detail && o < sizeof json - 16; detail++) {
		unsigned char c = *detail;
		if (c == '"' || c == '\\')
			o += sprintf(json + o, "\\%c", c);
		else if (c < 0x20)
			o += sprintf(json + o, "\\u%04x", c);
		else
			json[o++] = c;
	}
	strcpy(json + o, "\"}");
	answer(cb, extra, json);
}

/* A few steps through JSON text, enough to find the value of a named key. */
static const char16_t *skip_space(const char16_t *p)
{
	while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
		p++;
	return p;
}

/* p at the opening quote of a string: the character after its closing quote, or NULL. */
static const char16_t *string_end(const char16_t *p)
{
	for (p++; *p && *p != '"'; p++)
		if (*p == '\\' && p[1])
			p++;
	return *p ? p + 1 : NULL;
}

/* The value of the first "key": at or after p, or NULL; strings are stepped over whole, so a
 * key's name inside a string value does not count. */
static const char16_t *find_value(const char16_t *p, const char *key)
{
	size_t n = strlen(key), i;
	while (p && *p) {
		const char16_t *name = p + 1;
		if (*p != '"') {
			p++;
			continue;
		}
		p = string_end(p);
		if (!p)
			return NULL;
		if ((size_t)(p - name - 1) != n)
			continue;
		for (i = 0; i < n && name[i] == (char16_t)key[i]; i++)
			;
		if (i == n && *skip_space(p) == ':')
			return skip_space(skip_space(p) + 1);
	}
	return NULL;
}

/* The string at v, unescaped, as UTF-8; NULL if v is no string (null, a number, missing). */
static char *string_value(const char16_t *v)
{
	const char16_t *end = v && *v == '"' ? string_end(v) : NULL;
	char16_t *text;
	char *out;
	size_t o = 0;
	if (!end)
		return NULL;
	text = malloc((end - v) * sizeof(char16_t));
	for (v++; v < end - 1; v++) {
		char16_t c = *v;
		if (c == '\\') {
			c = *++v;
			if (c == 'b') c = '\b';
			else if (c == 'f') c = '\f';
			else if (c == 'n') c = '\n';
			else if (c == 'r') c = '\r';
			else if (c == 't') c = '\t';
			else if (c == 'u') {
				char hex[5] = { 0 };
				int i;
				for (i = 0; i < 4 && v[1] && v + 1 < end - 1; i++)
					hex[i] = (char)*++v;
				c = (char16_t)strtoul(hex, NULL, 16);
			}
		}
		text[o++] = c;
	}
	out = to_utf8(text, o);
	free(text);
	return out;
}

static int make_folders(char *path)
{
	char *p;
	for (p = path + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			if (mkdir(path, 0777) != 0 && errno != EEXIST)
				return -1;
			*p = '/';
		}
	return mkdir(path, 0777) != 0 && errno != EEXIST ? -1 : 0;
}

static int write_file(const char *path, const char *data, size_t size)
{
	FILE *f = fopen(path, "wb");
	int ok = f && fwrite(data, 1, size, f) == size;
	if (f && fclose(f) != 0)
		ok = 0;
	return ok ? 0 : -1;
}

static int copy_file(const char *from, const char *folder)
{
	char to[4096], buffer[65536];
	const char *name = strrchr(from, '/');
	FILE *in = fopen(from, "rb"), *out;
	size_t n;
	int ok = 1;
	snprintf(to, sizeof to, "%s/%s", folder, name ? name + 1 : from);
	if (!in)
		return -1;
	out = fopen(to, "wb");
	if (!out) {
		fclose(in);
		return -1;
	}
	while (ok && (n = fread(buffer, 1, sizeof buffer, in)) > 0)
		ok = fwrite(buffer, 1, n, out) == n;
	if (ferror(in))
		ok = 0;
	fclose(in);
	if (fclose(out) != 0)
		ok = 0;
	return ok ? 0 : -1;
}

/* Writes payload.json and the named files to a new outbox folder, returned in folder. */
static int store(const char16_t *jsonData, char *folder, size_t size)
{
	const char *outbox = getenv("NEXUS_STUB_OUTBOX"), *tmp = getenv("TMPDIR");
	const char16_t *v;
	char stamp[32], path[4096], *payload;
	time_t now = time(NULL);
	int n, failed;
	if (outbox && *outbox)
		snprintf(path, sizeof path, "%s", outbox);
	else
		snprintf(path, sizeof path, "%s/NexusOutbox", tmp && *tmp ? tmp : "/tmp");
	if (make_folders(path) != 0)
		return -1;
	strftime(stamp, sizeof stamp, "%Y%m%dT%H%M%SZ", gmtime(&now));
	for (n = 1;; n++) {
		snprintf(folder, size, "%s/%s-%d", path, stamp, n);
		if (mkdir(folder, 0777) == 0)
			break;
		if (errno != EEXIST)
			return -1;
	}
	snprintf(path, sizeof path, "%s/payload.json", folder);
	payload = to_utf8(jsonData, length16(jsonData));
	failed = write_file(path, payload, strlen(payload));
	free(payload);
	for (v = find_value(jsonData, "Filename"); v && !failed; v = find_value(v, "Filename")) {
		char *file = string_value(v);
		if (file)
			failed = copy_file(file, folder);
		free(file);
	}
	return failed;
}

void UploadDataToNexus(const char16_t *jsonData, callback cb, const char16_t *settingsJson, void *extraData)
{
	const char16_t *v;
	char *token = settingsJson ? string_value(find_value(settingsJson, "authorizationToken")) : NULL;
	char folder[4096];
	int refused = !token || !*token;
	free(token);
	if (refused) {
		answer_status(cb, extraData, 401, "Not authorized: no valid authorization token in the settings", NULL);
		return;
	}
	if (!jsonData || *skip_space(jsonData) != '{') {
		answer_status(cb, extraData, 400, "The payload is not a JSON object", NULL);
		return;
	}
	for (v = find_value(jsonData, "Filename"); v; v = find_value(v, "Filename")) {
		char *file = string_value(v);
		int missing = file && access(file, R_OK) != 0;
		if (missing)
			answer_status(cb, extraData, 400, "Missing file: ", file);
		free(file);
		if (missing)
			return;
	}
	if (store(jsonData, folder, sizeof folder) != 0)
		answer_status(cb, extraData, 500, "Could not write to the outbox: ", strerror(errno));
	else
		answer_status(cb, extraData, 200, "Uploaded to ", folder);
}

/* JSON text to pass through as UTF-8; null when there is none. */
static char *json_text(const char16_t *s)
{
	return s && *skip_space(s) ? to_utf8(s, length16(s)) : strdup("null");
}

void OpenNexusView(const char16_t *settingsJson, callback cb, const char16_t *jsonData, void *callbackFirstParam,
	const char16_t **files, int32_t numberOfFiles)
{
	const char *cancel = getenv("NEXUS_STUB_CANCEL");
	char *settings, *payload, *json;
	(void)files;
	(void)numberOfFiles;
	if (cancel && *cancel && strcmp(cancel, "0") != 0) {
		answer(cb, callbackFirstParam, "{\"statusCode\":499,\"message\":\"Cancelled\"}");
		return;
	}
	settings = json_text(settingsJson);
	payload = jsonData ? json_text(jsonData) : NULL;
	json = malloc(strlen(settings) + (payload ? strlen(payload) : 0) + 64);
	if (payload)
		sprintf(json, "{\"statusCode\":200,\"settings\":%s,\"payload\":%s}", settings, payload);
	else
		sprintf(json, "{\"statusCode\":200,\"settings\":%s}", settings);
	answer(cb, callbackFirstParam, json);
	free(json);
	free(payload);
	free(settings);
}

void CommunicateWithCurrentCefWindow(const char16_t *message, callback cb, void *callbackFirstParameter)
{
	(void)message;
	(void)cb;
	(void)callbackFirstParameter;
}

void DisposeCefWindow(void)
{
}
