// Stand-in for FDALib.dll and the fax server behind it, which can't be had here. It keeps the
// functions RALDALIA declares, each written from its caller. A server is a folder: FDA_SPOOL
// (default ./spool) holds one folder per server, named by Account.Host, with the files `status`
// (lines `name value`), `config` (lines `tag<TAB>name<TAB>value`), `users` (the ten USER_DATA
// fields a line, TAB-separated) and, where there are any, `log`, `recvq/` and `archive/`.
#include "../common.h"
#include <ctime>
#include <dirent.h>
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
// FaxFile.EACTION
enum { CANCEL = 0x2, SUSPEND = 0x4, SUBMIT = 0x8, INTERRUPT = 0x10, SENDNOW = 0x20, RESEND = 0x40, CHOWN = 0x400,
    DELETE = 0x10000, EXTRACT = 0x400000 };
// FileSend.ESTATE
enum { SUSPENDED = 1, PENDING, SLEEPING, BLOCKED, READY, ACTIVE, DONE, FAILED };

typedef std::vector<std::string> Fields;
// A fax file's or job's properties under the names FaxFile and its kinds read; `path` is its TIFF.
typedef std::map<std::string, std::string> Props;

// Pack = 1 on the managed side.
#pragma pack(push, 1)
struct Account { const char16_t* Host; int Port; const char16_t* UserName; const char16_t* Password; };
struct SendDest { const char16_t *Number, *External, *Receiver; };
struct SendOption { int MaxDials, MaxTries, KillTime, Notify, PageChop, Resolution; const char16_t *Modem, *TTS; };
struct FONT_DATA { const char16_t* name; int size; };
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
    std::vector<Props> listing;  // what FolderListFileW found last
};

// A handle FolderGetFileW hands out: a snapshot of the item, freed by FileFreeW.
struct File
{
    Folder* folder;
    Props props;
};

struct Server : Folder
{
    std::string host, user;
    std::map<std::string, std::string> modems;  // port name -> state set by ServerControlModemW
    std::vector<Folder*> children;
    std::vector<Props> outbox, sent;                 // the jobs, kept in memory
    int next_job = 1;
    std::map<std::string, std::pair<std::string, std::string>> owners;  // received file -> owner, display
};

static std::recursive_mutex g_lock;
static Folder g_root = { SERVERS, "servers", nullptr, nullptr };
static std::set<Folder*> g_folders = { &g_root };
static std::set<File*> g_files;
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

// Whether FDA_SPOOL holds a server folder for host; the error says why not.
static bool known_host(const std::string& host)
{
    if (host.empty() || host.find('/') != std::string::npos || !is_dir(spool() + "/" + host))
        return fail("Fax server " + host + " not found in " + spool());
    return true;
}

extern "C" void* APIAddServerW(Account account)
{
    LOCK;
    std::string host = utf8(account.Host);
    if (!known_host(host))
        return nullptr;
    Server* s = new Server();
    *(Folder*)s = { SERVER, host, &g_root, s };
    s->host = host;
    s->user = utf8(account.UserName);
    g_servers.push_back(s);
    g_folders.insert(s);
    changed(ADDED, s);
    for (int kind : { INBOX, OUTBOX, SENT, ARCHIVE, USERS, CONFIG })
    {
        Folder* f = new Folder{ kind, "", s, s };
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
    if (!known_host(host))
        return 0;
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

// The users folder p with its users; null, and the error set, when either can't be had.
static Folder* read_users(void* p, std::vector<Fields>& users)
{
    Folder* f = folder(p, USERS);
    if (!f)
        return fail("Not a users folder"), nullptr;
    if (!read_lines(dir(f->server) + "/users", users))
        return fail("Can't read the users of " + f->server->host), nullptr;
    for (Fields& u : users)
        u.resize(10);
    return f;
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
    std::vector<Fields> users;
    Folder* f = read_users(p, users);
    if (!f)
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
    std::vector<Fields> users;
    Folder* f = read_users(p, users);
    if (!f)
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
    std::vector<Fields> users;
    Folder* f = read_users(p, users);
    if (!f)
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

static std::string temp_dir()
{
    return env_or("TMPDIR", "/tmp");
}

static std::string when(time_t t)
{
    char text[32];
    strftime(text, sizeof text, "%Y-%m-%d %H:%M:%S", localtime(&t));
    return text;
}

// The page count of a TIFF, by Debian's tiffinfo; 0 when it is not a TIFF that can be read.
static int tiff_pages(const std::string& path)
{
    std::string out;
    if (file_size(path) < 0 || run({ "tiffinfo", path }, &out) != 0)
        return 0;
    int pages = 0;
    for (size_t at = 0; (at = out.find("TIFF Directory", at)) != std::string::npos; at++)
        pages++;
    return pages;
}

static Fields file_names(const std::string& path)
{
    Fields names;
    if (DIR* d = opendir(path.c_str()))
    {
        while (dirent* e = readdir(d))
        {
            if (file_size(path + "/" + e->d_name) >= 0)
                names.push_back(e->d_name);
        }
        closedir(d);
    }
    std::sort(names.begin(), names.end());
    return names;
}

// A user's Gecos from `users`, or the name where there is none.
static std::string display(Server* s, const std::string& name)
{
    std::vector<Fields> users;
    read_lines(dir(s) + "/users", users);
    for (Fields& u : users)
    {
        u.resize(10);
        if (u[3] == name && !u[6].empty())
            return u[6];
    }
    return name;
}

static int action_of(int type, const Props& item)
{
    if (type == INBOX)
        return CHOWN | EXTRACT | DELETE;
    if (type == ARCHIVE)
        return EXTRACT | DELETE;
    if (type == SENT)
        return RESEND | EXTRACT | DELETE;
    int state = atoi(item.at("state").c_str());
    if (state == SUSPENDED)
        return SUBMIT | CANCEL | DELETE | EXTRACT;
    if (state == ACTIVE)
        return INTERRUPT | EXTRACT;
    return SUSPEND | SENDNOW | CANCEL | EXTRACT;
}

// The folder's items as they are now: the TIFFs in recvq/, the files in archive/, or the jobs.
static std::vector<Props> items(Folder* f)
{
    Server* s = f->server;
    std::vector<Props> list = f->type == OUTBOX ? s->outbox : f->type == SENT ? s->sent : std::vector<Props>();
    std::string from = dir(s) + (f->type == INBOX ? "/recvq/" : "/archive/");
    for (const std::string& name : f->type == INBOX || f->type == ARCHIVE ? file_names(from) : Fields())
    {
        std::string ext = name.substr(name.find_last_of('.') + 1);
        if (f->type == INBOX && ext != "tif" && ext != "tiff")
            continue;
        struct stat st;
        stat((from + name).c_str(), &st);
        Props item = { { "id", name }, { "filename", name }, { "filesize", std::to_string(st.st_size) }, { "path", from + name } };
        if (f->type == ARCHIVE)
            item["modifytime"] = when(st.st_mtime);
        else
            item.insert({ { "pages", std::to_string(tiff_pages(from + name)) }, { "recvtime", when(st.st_mtime) },
                { "owner", s->owners[name].first }, { "ownerdisplay", s->owners[name].second } });
        list.push_back(item);
    }
    for (Props& item : list)
        item["action"] = std::to_string(action_of(f->type, item));
    return list;
}

// Finds the items that the handles name in folder f, as they are now, and checks that each
// allows the action need.
static bool resolve(Folder* f, void** files, int count, int need, std::vector<Props>& found)
{
    std::vector<Props> now = items(f);
    for (int i = 0; i < count; i++)
    {
        File* file = (File*)files[i];
        if (!g_files.count(file) || file->folder != f)
            return fail("Not a file of this folder");
        std::string id = file->props["id"];
        auto it = std::find_if(now.begin(), now.end(), [&](const Props& p) { return p.at("id") == id; });
        if (it == now.end())
            return fail("File " + id + " is gone");
        if (!(atoi((*it)["action"].c_str()) & need))
            return fail("File " + id + " does not allow that in its state");
        found.push_back(*it);
    }
    return true;
}

static Props* find_job(std::vector<Props>& jobs, const std::string& id)
{
    for (Props& job : jobs)
    {
        if (job["id"] == id)
            return &job;
    }
    return nullptr;
}

// Puts a new READY job for the destination and options in job into the outbox; gives its id.
static std::string new_job(Server* s, Props job)
{
    std::string id = std::to_string(s->next_job++);
    time_t now = time(nullptr);
    job["id"] = job["jobid"] = id;
    job["state"] = std::to_string(READY);
    job["status"] = "Waiting to send";
    job["sendtime"] = std::to_string(job["tts"].empty() ? now : atoll(job["tts"].c_str()));
    job["killtime"] = std::to_string(now + atoi(job["lifetime"].c_str()));
    job["owner"] = job["sender"] = s->user;
    job["ownerdisplay"] = display(s, s->user);
    job["npages"] = job["ndials"] = job["ntries"] = job["totdials"] = job["tottries"] = "0";
    s->outbox.push_back(job);
    return id;
}

// Gives the job its final state and moves it from the outbox to sent.
static void finish(Server* s, const std::string& id, int state, const std::string& status)
{
    for (size_t i = 0; i < s->outbox.size(); i++)
    {
        if (s->outbox[i]["id"] != id)
            continue;
        s->outbox[i]["state"] = std::to_string(state);
        s->outbox[i]["status"] = status;
        s->sent.push_back(s->outbox[i]);
        s->outbox.erase(s->outbox.begin() + i);
        return;
    }
}

extern "C" void FolderListFileW(void* p, void** files)
{
    LOCK;
    Folder* f = folder(p);
    *files = nullptr;
    if (f && f->server)
    {
        f->listing = items(f);
        *files = &f->listing;
    }
}

extern "C" int FolderGetFileCountW(void* p, void* files)
{
    LOCK;
    Folder* f = folder(p);
    return f && files == &f->listing ? (int)f->listing.size() : 0;
}

extern "C" void FolderGetFileW(void* p, void* files, int idx, void** file)
{
    LOCK;
    Folder* f = folder(p);
    *file = nullptr;
    if (f && files == &f->listing && idx >= 0 && idx < (int)f->listing.size())
    {
        File* handle = new File{ f, f->listing[idx] };
        g_files.insert(handle);
        *file = handle;
    }
}

extern "C" void FileFreeW(void* p)
{
    LOCK;
    if (g_files.erase((File*)p))
        delete (File*)p;
}

static std::string property(void* p, const char16_t* name)
{
    File* file = (File*)p;
    if (!g_files.count(file))
        return "";
    auto it = file->props.find(utf8(name));
    return it == file->props.end() ? "" : it->second;
}

extern "C" void FileGetPropertyStrW(void* p, const char16_t* name, RESULT_STRING* result)
{
    LOCK;
    put_result(result, property(p, name));
}

extern "C" void FileGetPropertyIntW(void* p, const char16_t* name, int* value)
{
    LOCK;
    *value = atoi(property(p, name).c_str());
}

extern "C" void FileGetPropertyDoubleW(void* p, const char16_t* name, double* value)
{
    LOCK;
    *value = atof(property(p, name).c_str());
}

// Checks the files of folder p against the action need, then hands each to apply.
template <class Apply>
static int for_files(void* p, int type, void** files, int count, int need, Apply apply)
{
    LOCK;
    Folder* f = folder(p, type);
    std::vector<Props> found;
    if (!f || !f->server || f->type == SERVER || f->type == USERS || f->type == CONFIG)
        return fail("Not a folder of fax files");
    if (!resolve(f, files, count, need, found))
        return 0;
    for (Props& item : found)
    {
        if (!apply(f->server, f, item))
            return 0;
    }
    return 1;
}

static int set_state(void* p, void** files, int count, int need, int state, const std::string& status)
{
    return for_files(p, OUTBOX, files, count, need, [&](Server* s, Folder*, Props& item) {
        Props* job = find_job(s->outbox, item["id"]);
        (*job)["state"] = std::to_string(state);
        (*job)["status"] = status;
        return true;
    });
}

extern "C" int FolderSuspendFilesW(void* p, void** files, int count)
{
    return set_state(p, files, count, SUSPEND, SUSPENDED, "Suspended");
}

extern "C" int FolderResubmitFilesW(void* p, void** files, int count)
{
    return set_state(p, files, count, SUBMIT, READY, "Waiting to send");
}

// A modem takes the job; since nobody is dialled, it stays ACTIVE until interrupted or sent.
extern "C" int FolderSendnowFilesW(void* p, void** files, int count)
{
    return set_state(p, files, count, SENDNOW, ACTIVE, "Sending");
}

extern "C" int FolderInterruptFilesW(void* p, void** files, int count)
{
    return set_state(p, files, count, INTERRUPT, SUSPENDED, "Interrupted");
}

extern "C" int FolderCancelFilesW(void* p, void** files, int count)
{
    return for_files(p, OUTBOX, files, count, CANCEL, [](Server* s, Folder*, Props& item) {
        finish(s, item["id"], FAILED, "Cancelled by " + s->user);
        return true;
    });
}

extern "C" int ServerManulSendJobW(void* p, const char16_t* id)
{
    LOCK;
    Server* s = server(p);
    Props* job = s ? find_job(s->outbox, utf8(id)) : nullptr;
    if (!job)
        return fail("No job " + utf8(id) + " in the outbox");
    Props& j = *job;
    j["npages"] = j["totpages"];
    j["ndials"] = j["totdials"] = std::to_string(atoi(j["ndials"].c_str()) + 1);
    j["ntries"] = j["tottries"] = std::to_string(atoi(j["ntries"].c_str()) + 1);
    finish(s, j["id"], DONE, "Sent");
    return 1;
}

extern "C" int FolderDeleteFilesW(void* p, void** files, int count)
{
    return for_files(p, 0, files, count, DELETE, [](Server* s, Folder* f, Props& item) {
        std::vector<Props>& jobs = f->type == OUTBOX ? s->outbox : s->sent;
        if (f->type == INBOX || f->type == ARCHIVE)
            return unlink(item["path"].c_str()) == 0 || fail("Can't delete " + item["path"]);
        jobs.erase(jobs.begin() + (find_job(jobs, item["id"]) - &jobs[0]));
        return true;
    });
}

extern "C" int FolderSaveFilesW(void* p, void** files, int count, RESULT_STRING* result)
{
    std::string saved;
    int ok = for_files(p, 0, files, count, EXTRACT, [&](Server*, Folder*, Props& item) {
        std::string id = item["id"], to = env_or("FDA_SAVE", temp_dir().c_str()) + "/" + id;
        if (id.size() < 4 || id.compare(id.size() - 4, 4, ".tif"))
            to += ".tif";
        saved += (saved.empty() ? "" : "\n") + to;
        return copy_file(item["path"], to);
    });
    if (ok)
        put_result(result, saved);
    return ok;
}

extern "C" int FolderChownFilesW(void* p, void** files, int count, const char16_t** users, int usercount)
{
    return for_files(p, INBOX, files, count, CHOWN, [&](Server* s, Folder*, Props& item) {
        std::string owner, shown;
        for (int i = 0; i < usercount; i++)
        {
            owner += (i ? "," : "") + utf8(users[i]);
            shown += (i ? "," : "") + display(s, utf8(users[i]));
        }
        s->owners[item["id"]] = { owner, shown };
        return true;
    });
}

extern "C" int FolderResendFilesW(void* p, void** files, int count, RESULT_STRING* result)
{
    std::string ids;
    int ok = for_files(p, SENT, files, count, RESEND, [&](Server* s, Folder*, Props& item) {
        item.erase("tts");
        ids += (ids.empty() ? "" : "\n") + new_job(s, item);
        return true;
    });
    if (ok)
        put_result(result, ids);
    return ok;
}

// TTS, when given, is the time to send as seconds since 1970 UTC.
extern "C" int ServerSendFaxW(void* p, const char16_t* tiff, const SendDest* dests, int count, SendOption option, RESULT_STRING* result)
{
    LOCK;
    Server* s = server(p);
    std::string path = utf8(tiff), ids;
    int pages = tiff_pages(path);
    if (!s)
        return fail("Not a fax server");
    if (pages == 0)
        return fail("Can't read the TIFF " + path);
    if (count <= 0)
        return fail("No destination");
    for (int i = 0; i < count; i++)
    {
        Props job = { { "number", utf8(dests[i].Number) }, { "external", utf8(dests[i].External) },
            { "receiver", utf8(dests[i].Receiver) }, { "maxdials", std::to_string(option.MaxDials) },
            { "maxtries", std::to_string(option.MaxTries) }, { "notify", std::to_string(option.Notify) },
            { "pageChop", std::to_string(option.PageChop) }, { "modem", utf8(option.Modem) }, { "tts", utf8(option.TTS) },
            { "lifetime", std::to_string(option.KillTime) }, { "totpages", std::to_string(pages) }, { "path", path } };
        ids += (i ? "\n" : "") + new_job(s, job);
    }
    put_result(result, ids);
    return 1;
}

// Stands in for the fax printer, a renderer: it takes TIFF attachments only and joins their pages,
// in order, into one new TIFF. is196 (fine resolution) and isrotate are taken and not applied.
extern "C" int PrintAttachW(const char16_t** files, int count, int is196, int isrotate, RESULT_STRING* result, int* pages)
{
    LOCK;
    std::string out = temp_dir() + "/attachXXXXXX.tif", text;
    Fields args = { "tiffcp" };
    for (int i = 0; i < count; i++)
    {
        args.push_back(utf8(files[i]));
        if (!tiff_pages(args.back()))
            return fail("Not a TIFF that can be read: " + args.back());
    }
    int fd = mkstemps(&out[0], 4);
    if (fd < 0)
        return fail("Can't make " + out);
    close(fd);
    args.push_back(out);
    if (run(args, &text) != 0)
        return fail("tiffcp: " + text);
    *pages = tiff_pages(out);
    put_result(result, out);
    return 1;
}

// Stands in for stamping, a renderer: it draws nothing, and keeps the text with its position and
// font in the ImageDescription tag of that page (counted from 0).
extern "C" int TIFWriteTextW(const char16_t* tiff, const char16_t* text, int page, int posx, int posy, FONT_DATA font)
{
    LOCK;
    std::string path = utf8(tiff), out;
    int pages = tiff_pages(path);
    if (pages == 0)
        return fail("Can't read the TIFF " + path);
    if (page < 0 || page >= pages)
        return fail("No page " + std::to_string(page) + " in " + path);
    std::string stamp = std::to_string(posx) + "," + std::to_string(posy) + " " + utf8(font.name) + " " + std::to_string(font.size) + ": " + utf8(text);
    return run({ "tiffset", "-d", std::to_string(page), "-s", "ImageDescription", stamp, path }, &out) == 0 || fail("tiffset: " + out);
}
