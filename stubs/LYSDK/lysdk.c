/* Stands in for the vendor's native sign-in SDK (LYSDK): keeps the signed-in state and a token, and reports them as JSON. */
#include <stdio.h>
#include <time.h>

#ifdef _WIN32
#define API __declspec(dllexport)
#define CALL __stdcall /* .NET's default (Winapi) for P/Invoke and delegates; no effect on x64 */
#else
#define API __attribute__((visibility("default")))
#define CALL
#endif

typedef void (CALL *LYSDK_LOGIN_CALLBACK)(const char *loginInfo);
typedef void (CALL *LYSDK_LOGOUT_CALLBACK)(int errorCode);

static int inited, signedIn;
static unsigned counter;
static char token[48];
static LYSDK_LOGIN_CALLBACK onLogin;
static LYSDK_LOGOUT_CALLBACK onLogout;

static void status_json(char *out, size_t n)
{
    snprintf(out, n, "{\"loginInfo\":{\"version\":\"1.0\",\"loginstatus\":%s,\"token\":\"%s\"}}",
             signedIn ? "true" : "false", signedIn ? token : "");
}

API int CALL LYSDK_LidInit(const char *registerInfo, LYSDK_LOGIN_CALLBACK login, LYSDK_LOGOUT_CALLBACK logout)
{
    if (registerInfo == NULL || registerInfo[0] == '\0')
        return 1;
    onLogin = login;
    onLogout = logout;
    inited = 1;
    return 0;
}

API int CALL LYSDK_LidGetLoginStatus(char *buffer, int size)
{
    if (!inited)
        return 1;
    if (buffer == NULL || size <= 0)
        return 2;
    status_json(buffer, (size_t)size);
    return 0;
}

API int CALL LYSDK_LidLogin(void *hwnd)
{
    char json[160];
    struct timespec ts;
    (void)hwnd;
    if (!inited)
        return 1;
    timespec_get(&ts, TIME_UTC);
    snprintf(token, sizeof token, "%08llx%08lx%08x", (unsigned long long)ts.tv_sec, (unsigned long)ts.tv_nsec, ++counter);
    signedIn = 1;
    status_json(json, sizeof json);
    if (onLogin)
        onLogin(json);
    return 0;
}

API int CALL LYSDK_LidLogout(void)
{
    signedIn = 0;
    token[0] = '\0';
    if (onLogout)
        onLogout(0);
    return 0;
}
