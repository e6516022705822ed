// Stand-in for the robot controller's native AdaptCmd driver (a device that is not here), built with
// g++ into AdaptCmd.dll.so, which .NET loads for DllImport("AdaptCmd.dll"). It keeps one controller's
// values in memory by (Url, Property), shared by all its clients. Strings cross as UTF-16 (char16_t).
// A Set on Url "stub", Property "Fail" with a code as Arg makes that client's next command fail with it.
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <map>
#include <string>

typedef std::u16string ustr;

static const int32_t ErrorAddNotValid = (int32_t)0xC0040001; // ReturnCodeRobAPI.ErrorAddNotValid
static const int32_t ErrorHandle = (int32_t)0x80070006;      // E_HANDLE: unknown or disconnected client
static const int32_t ErrorFail = (int32_t)0x80004005;        // E_FAIL: no error text

static std::map<std::pair<ustr, ustr>, ustr> values;
static std::map<int32_t, int32_t> failNext; // connected clients, with the code their next command fails with
static std::map<int32_t, ustr> lastErrors;
static ustr generalError;
static int32_t nextClient = 1;

static ustr str(const char16_t *s) { return s ? ustr(s) : ustr(); }
static ustr wide(const std::string &s) { return ustr(s.begin(), s.end()); }

static char16_t *copy(const ustr &s)
{
    char16_t *p = (char16_t *)malloc((s.size() + 1) * sizeof(char16_t));
    memcpy(p, s.c_str(), (s.size() + 1) * sizeof(char16_t));
    return p;
}

static int32_t errorInfo(const ustr &text, char16_t **result)
{
    if (text.empty())
        return ErrorFail;
    *result = copy(text);
    return 0;
}

extern "C" {

int32_t Connect(const char16_t *url, uint32_t clientID, int32_t *client)
{
    if (str(url).empty())
    {
        generalError = u"Connect: controller address '" + str(url) + u"' is not valid";
        return ErrorAddNotValid;
    }
    *client = nextClient++;
    failNext[*client] = 0;
    return 0;
}

void Disconnect(int32_t client)
{
    failNext.erase(client);
}

int32_t Send(int32_t client, const char16_t *cmd, const char16_t *url, const char16_t *prop,
             const char16_t *arg, char16_t **result)
{
    auto c = failNext.find(client);
    if (c == failNext.end())
    {
        lastErrors[client] = u"Send: client " + wide(std::to_string(client)) + u" is not connected";
        return ErrorHandle;
    }
    if (c->second != 0)
    {
        int32_t code = c->second;
        c->second = 0;
        lastErrors[client] = u"Send: command failed with code " + wide(std::to_string(code));
        return code;
    }
    auto key = std::make_pair(str(url), str(prop));
    auto v = values.find(key);
    *result = v == values.end() ? nullptr : copy(v->second);
    if (str(cmd) != u"Set")
        return v == values.end() ? 1 : 0;

    values[key] = str(arg);
    if (key.first == u"stub" && key.second == u"Fail")
    {
        ustr a = str(arg);
        c->second = (int32_t)strtol(std::string(a.begin(), a.end()).c_str(), nullptr, 10);
    }
    return 0;
}

int32_t GetLastErrorInfo(int32_t client, char16_t **text)
{
    return errorInfo(lastErrors[client], text);
}

int32_t GetLastErrorInfoGeneral(char16_t **text)
{
    return errorInfo(generalError, text);
}

int32_t FreeString(char16_t *p)
{
    free(p);
    return 0;
}

}
