/* Stands in for the cookie calls of Windows' wininet.dll (the browser's cookie store), which can't be had here: built as
   libwininet.so, which Mono loads for "wininet.dll"; InternetGetCookie and InternetSetCookie hand on to the cookie jar of
   the Silverlight stand-in's browser stack, which registers itself through wininet_cookies when the application starts. */
typedef int (*get_cookie)(const char *url, const char *name, char *data, int *size);
typedef int (*set_cookie)(const char *url, const char *name, const char *data);

static get_cookie get;
static set_cookie set;

void wininet_cookies(get_cookie g, set_cookie s) { get = g; set = s; }

int InternetGetCookie(const char *url, const char *name, char *data, int *size) { return get ? get(url, name, data, size) : 0; }

int InternetSetCookie(const char *url, const char *name, const char *data) { return set ? set(url, name, data) : 0; }
