/*
 * Stand-in for the native transmitter library that the host runtime ships (it can't be had here).
 * It exports the six functions that TransmitterWrapper loads. There is no licence server, so
 * Activate always refuses; nothing is ever activated, so SendCommand, ReadResponse and
 * RegisterOptimizedRoute refuse too. SetConfigSource checks that the file exists.
 * Built into the test output folder by tests/Ralvevex.Tests.csproj.
 */
#include <stdio.h>

static char native_error[1024] = "";

static int fail(const char *message, const char *detail)
{
    snprintf(native_error, sizeof native_error, "%s%s", message, detail);
    return -1;
}

int Activate(const char *license_key, const char *proxy_host, const char *proxy_user_name, const char *proxy_user_password)
{
    return fail("activation refused: no licence server is available", "");
}

int SendCommand(const unsigned char *message, int message_length)
{
    return fail("not activated", "");
}

int ReadResponse(unsigned char *response, int response_length)
{
    return fail("not activated", "");
}

int RegisterOptimizedRoute(const char *route_name)
{
    return fail("not activated, route not registered: ", route_name);
}

const char *GetNativeError(void)
{
    return native_error;
}

int SetConfigSource(const char *path)
{
    FILE *file = fopen(path, "r");
    if (file == NULL)
    {
        return fail("config source not found: ", path);
    }
    fclose(file);
    return 0;
}
