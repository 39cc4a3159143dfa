// Part of the stand-ins for FDALib.dll and FaxEventu.dll: the helpers they share. UTF-16 text as
// the managed side marshals it (CharSet.Unicode), the RESULT_STRING buffer it hands in, lines of
// fields, and settings read from the environment.
#pragma once
#include <algorithm>
#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <locale>
#include <string>
#include <vector>

typedef std::u16string ustr;

// FaxObject.RESULT_STRING: a buffer of size characters that the managed side reads back up to NUL.
struct RESULT_STRING
{
    char16_t* buffer;
    int size;
};

inline std::string utf8(const char16_t* s)
{
    if (!s)
        return "";
    std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> conv;
    return conv.to_bytes(s);
}

inline ustr utf16(const std::string& s)
{
    std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> conv;
    try
    {
        return conv.from_bytes(s);
    }
    catch (const std::range_error&)
    {
        return ustr();
    }
}

inline void put_result(RESULT_STRING* r, const std::string& text)
{
    if (!r || !r->buffer || r->size <= 0)
        return;
    ustr s = utf16(text);
    size_t n = std::min((size_t)r->size - 1, s.size());
    std::copy(s.begin(), s.begin() + n, r->buffer);
    r->buffer[n] = 0;
}

// The fields of a line, without its CR or LF.
inline std::vector<std::string> split(const std::string& line, char by = '\t')
{
    std::vector<std::string> fields(1);
    for (char c : line)
    {
        if (c == by)
            fields.emplace_back();
        else if (c != '\r' && c != '\n')
            fields.back() += c;
    }
    return fields;
}

inline std::string env_or(const char* name, const char* fallback)
{
    const char* v = getenv(name);
    return v && *v ? v : fallback;
}
