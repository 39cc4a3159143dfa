// Stand-in for FDALib.dll and the fax server behind it, which can't be had here. It keeps the
// functions RALDALIA declares, each written from its caller. A server is a folder: FDA_SPOOL
// (default ./spool) holds one folder per server, named by Account.Host, with the files `status`
// (lines `name value`), `config` (lines `tag<TAB>name<TAB>value`), `users` (the ten USER_DATA
// fields a line, TAB-separated) and, where there are any, `log`, `recvq/` and `archive/`.
#include "../common.h"
#include <fstream>
#include <map>
#include <mutex>
#include <set>
#include <sstream>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <unistd.h>
#include <vector>

// FaxFolder.ETYPE
enum { SERVERS = 13, SERVER = 14, INBOX = 15, OUTBOX = 16, SENT = 17, ARCHIVE = 19, USERS = 28, CONFIG = 29 };
// The folder-change types FaxDllAPI.APIFolderChanged takes.
enum { ADDED = 2, DELETED = 3 };

typedef std::vector<std::string> Fields;

#pragma pack(push, 1)
struct Account { const char16_t* Host; int Port; const char16_t* UserName; const char16_t* Password; };
#pragma pack(pop)
struct DLLEVENTS { void (*FolderChanged)(int type, void* folder); };
struct SERVER_DATA { int Hardware, DiskUsage, PBXPort, IPPort, Plugin, Version; RESULT_STRING Ports, Status; };
struct CONFIG_DATA { const char16_t *tag, *name, *value; };
struct USER_DATA { int Type, UID, GID; const char16_t *Name, *Passwd, *Member, *Gecos, *EMail, *Extension, *Other; };

struct Server;
struct Folder
{
    int type;
    std::string caption;
    Folder* parent;
    Server* server;
};

struct Server : Folder
{
    std::string host, user;
    std::map<std::string, std::string> modems;  // port name -> state set by ServerControlModemW
    std::vector<Folder*> children;
};

static std::recursive_mutex g_lock;
static Folder g_root = { SERVERS, "servers", nullptr, nullptr };
static std::set<Folder*> g_folders = { &g_root };
static std::vector<Server*> g_servers;
static DLLEVENTS g_events;
static std::string g_error;

#define LOCK std::lock_guard<std::recursive_mutex> guard(g_lock)

static int fail(const std::string& text)
{
    g_error = text;
    return 0;
}

static Folder* folder(void* p, int type = 0)
{
    Folder* f = (Folder*)p;
    return g_folders.count(f) && (!type || f->type == type) ? f : nullptr;
}

static Server* server(void* p)
{
    return (Server*)folder(p, SERVER);
}

static std::string spool()
{
    return env_or("FDA_SPOOL", "spool");
}

static std::string dir(const Server* s)
{
    return spool() + "/" + s->host;
}

static bool is_dir(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0 && S_ISDIR(st.st_mode);
}

static long long file_size(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0 && S_ISREG(st.st_mode) ? st.st_size : -1;
}

static std::string base_name(const std::string& path)
{
    return path.substr(path.find_last_of('/') + 1);
}

static Fields split(const std::string& line, char by)
{
    Fields fields(1);
    for (char c : line)
    {
        if (c == by)
            fields.emplace_back();
        else if (c != '\r')
            fields.back() += c;
    }
    return fields;
}

static bool read_lines(const std::string& path, std::vector<Fields>& lines, char by = '\t')
{
    std::ifstream in(path);
    std::string line;
    if (!in || file_size(path) < 0)
        return false;
    while (std::getline(in, line))
    {
        if (!line.empty())
            lines.push_back(split(line, by));
    }
    return true;
}

static bool write_lines(const std::string& path, const std::vector<Fields>& lines)
{
    std::ofstream out(path);
    for (const Fields& f : lines)
    {
        for (size_t i = 0; i < f.size(); i++)
            out << (i ? "\t" : "") << f[i];
        out << "\n";
    }
    return out.good();
}

static bool copy_file(const std::string& from, const std::string& to)
{
    std::ifstream in(from, std::ios::binary);
    if (!in || file_size(from) < 0)
        return fail("Can't read " + from);
    std::ofstream out(to, std::ios::binary);
    if (file_size(from) > 0)
        out << in.rdbuf();
    return out.good() || fail("Can't write " + to);
}

// Runs a program, without a shell, and gives its exit status; out, where given, gets what it printed.
static int run(const Fields& args, std::string* out = nullptr)
{
    std::vector<char*> argv;
    for (const std::string& a : args)
        argv.push_back((char*)a.c_str());
    argv.push_back(nullptr);
    int fds[2];
    if (pipe(fds) < 0)
        return -1;
    pid_t pid = fork();
    if (pid == 0)
    {
        dup2(fds[1], 1);
        dup2(fds[1], 2);
        close(fds[0]);
        close(fds[1]);
        execvp(argv[0], argv.data());
        _exit(127);
    }
    close(fds[1]);
    std::string text;
    char buf[4096];
    ssize_t n;
    while ((n = read(fds[0], buf, sizeof buf)) > 0)
        text.append(buf, n);
    close(fds[0]);
    int status = -1;
    if (pid < 0 || waitpid(pid, &status, 0) < 0)
        return -1;
    if (out)
        *out = text;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

static void changed(int type, Folder* f)
{
    if (g_events.FolderChanged)
        g_events.FolderChanged(type, f);
}

static std::map<std::string, int> read_status(Server* s)
{
    std::vector<Fields> lines;
    std::map<std::string, int> status;
    if (read_lines(dir(s) + "/status", lines, ' '))
        status["read"] = 1;
    for (const Fields& f : lines)
        status[f[0]] = f.size() > 1 ? (int)strtol(f[1].c_str(), nullptr, 0) : 0;
    return status;
}

static Fields port_names(Server* s)
{
    std::map<std::string, int> status = read_status(s);
    Fields ports;
    for (int i = 0; i < status["pbxports"]; i++)
        ports.push_back("ttyM" + std::to_string(i));
    for (int i = 0; i < status["ipports"]; i++)
        ports.push_back("ttyx" + std::to_string(i));
    return ports;
}

extern "C" void* APIInitW(const char16_t* printer)
{
    return &g_root;
}

extern "C" void APISetCallBackW(DLLEVENTS events)
{
    LOCK;
    g_events = events;
}

extern "C" void* APIAddServerW(Account account)
{
    LOCK;
    std::string host = utf8(account.Host);
    if (host.empty() || host.find('/') != std::string::npos || !is_dir(spool() + "/" + host))
    {
        fail("Fax server " + host + " not found in " + spool());
        return nullptr;
    }
    Server* s = new Server();
    *(Folder*)s = { SERVER, host, &g_root, s };
    s->host = host;
    s->user = utf8(account.UserName);
    g_servers.push_back(s);
    g_folders.insert(s);
    changed(ADDED, s);
    static const std::pair<int, const char*> kinds[] = { { INBOX, "收件箱" }, { OUTBOX, "发件箱" }, { SENT, "已完成" },
        { ARCHIVE, "传真档案" }, { USERS, "用户管理" }, { CONFIG, "参数配置" } };
    for (const auto& kind : kinds)
    {
        Folder* f = new Folder{ kind.first, kind.second, s, s };
        s->children.push_back(f);
        g_folders.insert(f);
        changed(ADDED, f);
    }
    return s;
}

extern "C" void APIClearW()
{
    LOCK;
    for (Server* s : g_servers)
    {
        for (Folder* f : s->children)
            changed(DELETED, f);
        changed(DELETED, s);
        for (Folder* f : s->children)
        {
            g_folders.erase(f);
            delete f;
        }
        g_folders.erase(s);
        delete s;
    }
    g_servers.clear();
}

extern "C" void APIGetLastErrorW(RESULT_STRING* result)
{
    LOCK;
    put_result(result, g_error);
}

extern "C" int FolderGetTypeW(void* p)
{
    LOCK;
    Folder* f = folder(p);
    return f ? f->type : 0;
}

extern "C" void* FolderGetParentW(void* p)
{
    LOCK;
    Folder* f = folder(p);
    return f ? f->parent : nullptr;
}

extern "C" void FolderGetPropertyStrW(void* p, const char16_t* name, RESULT_STRING* value)
{
    LOCK;
    Folder* f = folder(p);
    put_result(value, f && utf8(name) == "caption" ? f->caption : "");
}

extern "C" int ServerGetStatusW(void* p, SERVER_DATA* data)
{
    LOCK;
    Server* s = server(p);
    if (!s)
        return fail("Not a fax server");
    std::map<std::string, int> status = read_status(s);
    if (!status["read"])
        return fail("Can't read the status of " + s->host);
    struct statvfs fs;
    int usage = 0;
    if (statvfs(dir(s).c_str(), &fs) == 0 && fs.f_blocks > fs.f_bfree - fs.f_bavail)
        usage = (int)((fs.f_blocks - fs.f_bfree) * 100 / (fs.f_blocks - fs.f_bfree + fs.f_bavail));
    data->Hardware = status["hardware"];
    data->DiskUsage = usage;
    data->PBXPort = status["pbxports"];
    data->IPPort = status["ipports"];
    data->Plugin = status["plugins"];
    data->Version = status["version"];
    std::string ports, states;
    for (const std::string& port : port_names(s))
    {
        ports += (ports.empty() ? "" : ":") + port;
        states += (states.empty() ? "" : "\n") + port + ":" + (s->modems.count(port) ? s->modems[port] : "READY");
    }
    put_result(&data->Ports, ports);
    put_result(&data->Status, states);
    return 1;
}

extern "C" int ServerControlModemW(void* p, const char16_t* modem, int action)
{
    LOCK;
    static const char* const states[] = { "READY", "DOWN", "BUSY" };  // ENABLE, DISABLE, ANSWER
    Server* s = server(p);
    std::string port = utf8(modem);
    if (!s)
        return fail("Not a fax server");
    Fields ports = port_names(s);
    if (std::find(ports.begin(), ports.end(), port) == ports.end())
        return fail("No modem " + port + " on " + s->host);
    if (action < 0 || action > 2)
        return fail("Unknown modem action " + std::to_string(action));
    s->modems[port] = states[action];
    return 1;
}

extern "C" int ServerSetAccountW(void* p, Account account)
{
    LOCK;
    Server* s = server(p);
    std::string host = utf8(account.Host);
    if (!s)
        return fail("Not a fax server");
    if (host.empty() || host.find('/') != std::string::npos || !is_dir(spool() + "/" + host))
        return fail("Fax server " + host + " not found in " + spool());
    s->host = s->caption = host;
    s->user = utf8(account.UserName);
    s->modems.clear();
    return 1;
}

extern "C" int ConfigListW(void* p, void (*callback)(CONFIG_DATA*))
{
    LOCK;
    Folder* f = folder(p, CONFIG);
    std::vector<Fields> lines;
    if (!f)
        return fail("Not a settings folder");
    if (!read_lines(dir(f->server) + "/config", lines))
        return fail("Can't read the settings of " + f->server->host);
    for (Fields& line : lines)
    {
        line.resize(3);
        ustr tag = utf16(line[0]), name = utf16(line[1]), value = utf16(line[2]);
        CONFIG_DATA data = { tag.c_str(), name.c_str(), value.c_str() };
        callback(&data);
    }
    return 1;
}

extern "C" int ConfigSaveW(void* p, const char16_t** scopes, const char16_t** names, const char16_t** values, int count)
{
    LOCK;
    Folder* f = folder(p, CONFIG);
    if (!f)
        return fail("Not a settings folder");
    std::vector<Fields> lines;
    for (int i = 0; i < count; i++)
        lines.push_back({ utf8(scopes[i]), utf8(names[i]), utf8(values[i]) });
    return write_lines(dir(f->server) + "/config", lines) || fail("Can't write the settings of " + f->server->host);
}

static bool read_users(Folder* f, std::vector<Fields>& users)
{
    if (!read_lines(dir(f->server) + "/users", users))
        return fail("Can't read the users of " + f->server->host);
    for (Fields& u : users)
        u.resize(10);
    return true;
}

static Fields user_fields(const USER_DATA* d, int uid)
{
    Fields u = { std::to_string(d->Type), std::to_string(uid), std::to_string(d->GID) };
    for (const char16_t* s : { d->Name, d->Passwd, d->Member, d->Gecos, d->EMail, d->Extension, d->Other })
        u.push_back(utf8(s));
    return u;
}

static int save_users(Folder* f, const std::vector<Fields>& users)
{
    return write_lines(dir(f->server) + "/users", users) || fail("Can't write the users of " + f->server->host);
}

extern "C" int UserListW(void* p, void (*callback)(USER_DATA*))
{
    LOCK;
    Folder* f = folder(p, USERS);
    std::vector<Fields> users;
    if (!f)
        return fail("Not a users folder");
    if (!read_users(f, users))
        return 0;
    for (const Fields& u : users)
    {
        ustr s[7];
        for (int i = 0; i < 7; i++)
            s[i] = utf16(u[3 + i]);
        USER_DATA data = { atoi(u[0].c_str()), atoi(u[1].c_str()), atoi(u[2].c_str()),
            s[0].c_str(), s[1].c_str(), s[2].c_str(), s[3].c_str(), s[4].c_str(), s[5].c_str(), s[6].c_str() };
        callback(&data);
    }
    return 1;
}

extern "C" int UserAddW(void* p, USER_DATA* data)
{
    LOCK;
    Folder* f = folder(p, USERS);
    std::vector<Fields> users;
    if (!f)
        return fail("Not a users folder");
    if (!read_users(f, users))
        return 0;
    std::set<int> uids;
    for (const Fields& u : users)
    {
        if (u[3] == utf8(data->Name))
            return fail("User " + u[3] + " already exists");
        uids.insert(atoi(u[1].c_str()));
    }
    int uid = data->UID;
    if (uid == 0)
    {
        for (uid = 640; uids.count(uid); uid++)
            ;
    }
    else if (uids.count(uid))
    {
        return fail("UID " + std::to_string(uid) + " is taken");
    }
    data->UID = uid;
    users.push_back(user_fields(data, uid));
    return save_users(f, users);
}

// Replaces (data) or removes (no data) the user with that UID.
static int change_user(void* p, int uid, const USER_DATA* data)
{
    LOCK;
    Folder* f = folder(p, USERS);
    std::vector<Fields> users;
    if (!f)
        return fail("Not a users folder");
    if (!read_users(f, users))
        return 0;
    for (size_t i = 0; i < users.size(); i++)
    {
        if (atoi(users[i][1].c_str()) != uid)
            continue;
        if (data)
            users[i] = user_fields(data, uid);
        else
            users.erase(users.begin() + i);
        return save_users(f, users);
    }
    return fail("No user with UID " + std::to_string(uid));
}

extern "C" int UserModifyW(void* p, USER_DATA* data)
{
    return change_user(p, data->UID, data);
}

extern "C" int UserDeleteW(void* p, int uid)
{
    return change_user(p, uid, nullptr);
}

static void write_result(const std::string& resultfile, const std::string& line)
{
    std::ofstream(resultfile) << line << "\n";
}

// EBACKUP: CONFIG, USER, DATA, LOG
extern "C" int ServerBackupW(void* p, int type, const char16_t* backupfile, const char16_t* resultfile)
{
    LOCK;
    static const char* const sources[] = { "config", "users", "", "log" };
    Server* s = server(p);
    std::string to = utf8(backupfile), result = utf8(resultfile);
    if (!s)
        return fail("Not a fax server");
    if (type < 0 || type > 3)
        return fail("Unknown backup type " + std::to_string(type));
    bool ok;
    if (type == 2)
    {
        Fields args = { "tar", "-cf", to, "-C", dir(s) };
        for (const char* d : { "recvq", "archive" })
        {
            if (is_dir(dir(s) + "/" + d))
                args.push_back(d);
        }
        std::string out;
        ok = args.size() > 5 ? run(args, &out) == 0 || fail("tar: " + out) : fail("No data on " + s->host);
    }
    else
    {
        ok = copy_file(dir(s) + "/" + sources[type], to);
    }
    write_result(result, ok ? "Backup of " + s->host + " written to " + to + ", " + std::to_string(file_size(to)) + " bytes" : g_error);
    return ok;
}

// Keeps a package as the file name in the server's folder: it installs nothing.
static bool keep(Server* s, const std::string& from, const std::string& name, std::string& result)
{
    if (!copy_file(from, dir(s) + "/" + name))
        return false;
    result += base_name(from) + " " + std::to_string(file_size(from)) + "\n";
    return true;
}

extern "C" int ServerUpgradeW(void* p, const char16_t* upgradefile, const char16_t* resultfile)
{
    LOCK;
    Server* s = server(p);
    std::string result;
    if (!s)
        return fail("Not a fax server");
    if (!keep(s, utf8(upgradefile), "upgrade", result))
        return 0;
    std::ofstream(utf8(resultfile)) << result;
    return 1;
}

extern "C" int ServerUpgradeVoiceW(void* p, const char16_t** voicefile, const int* voicetype, const char16_t** voiceport, int count, const char16_t* resultfile)
{
    LOCK;
    Server* s = server(p);
    std::string result;
    if (!s)
        return fail("Not a fax server");
    for (int i = 0; i < count; i++)
    {
        if (!keep(s, utf8(voicefile[i]), "voice_" + base_name(utf8(voiceport[i])) + "_" + std::to_string(voicetype[i]), result))
            return 0;
    }
    std::ofstream(utf8(resultfile)) << result;
    return 1;
}
