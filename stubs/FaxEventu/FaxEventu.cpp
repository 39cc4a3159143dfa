// Stand-in for FaxEventu.dll, the fax server's event library, which can't be had here. It keeps
// the functions FaxEvent (RALDALIA/src/FaxEvent.cs) declares and talks to this machine alone:
// every socket binds and sends to FAXEVENT_ADDR (default 127.0.0.1), never a broadcast. The fax
// server is whatever program connects there; it sends one record a line, TAB-separated: the ETYPE
// name, then the values of that type's struct in declared order, leaving out from and port.
#include "../common.h"
#include <arpa/inet.h>
#include <atomic>
#include <cerrno>
#include <chrono>
#include <fcntl.h>
#include <map>
#include <memory>
#include <mutex>
#include <netinet/in.h>
#include <poll.h>
#include <sys/socket.h>
#include <termios.h>
#include <thread>
#include <unistd.h>
#include <vector>

typedef void (*Callback)(int type, void* data);

enum { LISTENER, FD, MODEM, RECV, SEND, JOB, ACCOUNT, AUDIT, OS, FINDER, SETUP };
enum { TCP, UDP, SERIAL };
enum { SERVER_NOT_FOUND, UNSUPPORT_PROTOCOL, UNSUPPORT_FUNCTION };

// FaxEvent.SERIAL_PARAM and FaxEvent.SETUP_PARAM.
struct SERIAL_PARAM { int baud, data, stop, parity, flow; };
#pragma pack(push, 1)
struct SETUP_PARAM { const char16_t *ipaddr, *maskaddr, *broadcast, *gatewayaddr, *dns1, *dns2; };
#pragma pack(pop)

// The fields of each ETYPE's struct: i an int, s a string, F the sender's address, P the port.
static const char* const kinds[] = { "LISTENER", "FD", "MODEM", "RECV", "SEND", "JOB", "ACCOUNT", "AUDIT", "OS" };
static const char* const layouts[] = {
    "iii", "iFP", "iFPsssiiiiiisssssssss", "iFPsssiiiiiisssssssss", "iFPsssssiiis", "iFPsssssiiis",
    "FPsssssssssssssssssss", "FPssssss", "FPss", "FPsi", "FPis" };

struct Peer
{
    int fd;
    sockaddr_in addr;
    std::string buf;
};

struct Listener
{
    int proto, port, fd;
    Callback cb;
    std::string device;
    Peer line;                  // SERIAL: the device's own line buffer
    std::vector<Peer> peers;    // TCP: the connected peers; UDP: each address that has sent a line
    std::mutex lock;
    std::atomic<bool> stop{false};
    std::thread thread;
};

static std::mutex g_lock;
static std::map<std::pair<int, int>, std::shared_ptr<Listener>> g_listeners;
static std::string g_error;
static std::string g_resources[3];
static std::atomic<bool> g_finding{false};

static int fail(const std::string& text)
{
    std::lock_guard<std::mutex> g(g_lock);
    g_error = text;
    return 0;
}

static sockaddr_in address(int port)
{
    sockaddr_in a{};
    a.sin_family = AF_INET;
    a.sin_port = htons(port);
    if (inet_pton(AF_INET, env_or("FAXEVENT_ADDR", "127.0.0.1").c_str(), &a.sin_addr) != 1)
        inet_pton(AF_INET, "127.0.0.1", &a.sin_addr);
    return a;
}

static std::string ip(const sockaddr_in& a)
{
    char text[INET_ADDRSTRLEN] = "";
    inet_ntop(AF_INET, &a.sin_addr, text, sizeof text);
    return text;
}

// Lays out a record as FaxEvent declares it (Pack = 1, UTF-16 strings) and hands it to cb; the
// record and its strings live until cb returns.
static void emit(Callback cb, int type, const std::vector<std::string>& values, const std::string& from, int port)
{
    const char* layout = layouts[type];
    std::vector<ustr> texts;
    texts.reserve(strlen(layout));
    std::string record;
    size_t v = 0;
    for (const char* f = layout; *f; f++)
    {
        std::string value = *f == 'F' ? from : *f == 'P' ? std::to_string(port) : v < values.size() ? values[v++] : "";
        if (*f == 'i' || *f == 'P')
        {
            int n = atoi(value.c_str());
            record.append((const char*)&n, sizeof n);
        }
        else
        {
            texts.push_back(utf16(value));
            const char16_t* p = texts.back().c_str();
            record.append((const char*)&p, sizeof p);
        }
    }
    cb(type, &record[0]);
}

static void deliver(Listener* l, const std::string& line, const std::string& from)
{
    std::vector<std::string> fields = split(line);
    for (int type = MODEM; type <= OS; type++)
    {
        if (fields[0] == kinds[type])
        {
            emit(l->cb, type, std::vector<std::string>(fields.begin() + 1, fields.end()), from, l->port);
            return;
        }
    }
}

static void feed(Listener* l, Peer& peer, const char* data, size_t n, const std::string& from)
{
    peer.buf.append(data, n);
    size_t end;
    while ((end = peer.buf.find('\n')) != std::string::npos)
    {
        std::string line = peer.buf.substr(0, end);
        peer.buf.erase(0, end + 1);
        deliver(l, line, from);
    }
}

static void serve(std::shared_ptr<Listener> l)
{
    char data[4096];
    while (!l->stop)
    {
        std::vector<pollfd> fds{ { l->fd, POLLIN, 0 } };
        if (l->proto == TCP)
        {
            for (Peer& p : l->peers)
                fds.push_back({ p.fd, POLLIN, 0 });
        }
        if (poll(fds.data(), fds.size(), 100) <= 0)
            continue;
        if (fds[0].revents && l->proto == TCP)
        {
            Peer p{};
            socklen_t n = sizeof p.addr;
            p.fd = accept(l->fd, (sockaddr*)&p.addr, &n);
            if (p.fd < 0)
                continue;
            {
                std::lock_guard<std::mutex> g(l->lock);
                l->peers.push_back(p);
            }
            emit(l->cb, FD, { "0" }, ip(p.addr), l->port);
        }
        else if (fds[0].revents && l->proto == UDP)
        {
            sockaddr_in a{};
            socklen_t n = sizeof a;
            ssize_t r = recvfrom(l->fd, data, sizeof data, 0, (sockaddr*)&a, &n);
            if (r <= 0)
                continue;
            {
                std::lock_guard<std::mutex> g(l->lock);
                bool known = false;
                for (Peer& p : l->peers)
                    known |= p.addr.sin_addr.s_addr == a.sin_addr.s_addr && p.addr.sin_port == a.sin_port;
                if (!known)
                    l->peers.push_back({ -1, a, "" });
            }
            deliver(l.get(), std::string(data, r), ip(a));
        }
        else if (fds[0].revents)
        {
            ssize_t r = read(l->fd, data, sizeof data);
            if (r > 0)
                feed(l.get(), l->line, data, r, l->device);
        }
        for (size_t i = 1; i < fds.size(); i++)
        {
            if (!fds[i].revents)
                continue;
            Peer& p = l->peers[i - 1];
            ssize_t r = read(p.fd, data, sizeof data);
            if (r > 0)
            {
                feed(l.get(), p, data, r, ip(p.addr));
                continue;
            }
            std::string from = ip(p.addr);
            close(p.fd);
            {
                std::lock_guard<std::mutex> g(l->lock);
                p.fd = -1;
            }
            emit(l->cb, FD, { "1" }, from, l->port);
        }
        std::lock_guard<std::mutex> g(l->lock);
        for (size_t i = l->peers.size(); i-- > 0;)
        {
            if (l->proto == TCP && l->peers[i].fd < 0)
                l->peers.erase(l->peers.begin() + i);
        }
    }
}

static int configure(int fd, const SERIAL_PARAM* p)
{
    static const std::map<int, speed_t> speeds = { { 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 },
        { 9600, B9600 }, { 19200, B19200 }, { 38400, B38400 }, { 57600, B57600 }, { 115200, B115200 } };
    static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
    termios t;
    if (tcgetattr(fd, &t) < 0)
        return fail(strerror(errno));
    if (!speeds.count(p->baud) || p->data < 5 || p->data > 8)
        return fail(g_resources[UNSUPPORT_FUNCTION]);
    cfmakeraw(&t);
    cfsetspeed(&t, speeds.at(p->baud));
    t.c_cflag &= ~(CSIZE | CSTOPB | PARENB | PARODD | CRTSCTS);
    t.c_cflag |= CLOCAL | CREAD | sizes[p->data - 5] | (p->stop == 2 ? CSTOPB : 0);
    t.c_cflag |= p->parity == 1 ? PARENB | PARODD : p->parity == 2 ? PARENB : 0;
    t.c_cflag |= p->flow == 1 ? CRTSCTS : 0;
    t.c_iflag |= p->flow == 2 ? IXON | IXOFF : 0;
    if (tcsetattr(fd, TCSANOW, &t) < 0)
        return fail(strerror(errno));
    return 1;
}

static int open_listener(Listener* l, const SERIAL_PARAM* param)
{
    if (l->proto == SERIAL)
    {
        l->device = env_or("FAXEVENT_SERIAL", ("/dev/ttyS" + std::to_string(l->port)).c_str());
        l->fd = open(l->device.c_str(), O_RDWR | O_NOCTTY);
        if (l->fd < 0)
            return fail(strerror(errno));
        return configure(l->fd, param);
    }
    l->fd = socket(AF_INET, l->proto == TCP ? SOCK_STREAM : SOCK_DGRAM, 0);
    int one = 1;
    if (l->proto == TCP)
        setsockopt(l->fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    sockaddr_in a = address(l->port);
    if (l->fd < 0 || bind(l->fd, (sockaddr*)&a, sizeof a) < 0 || (l->proto == TCP && listen(l->fd, 8) < 0))
        return fail(strerror(errno));
    return 1;
}

static std::shared_ptr<Listener> find(int proto, int port, bool remove)
{
    std::lock_guard<std::mutex> g(g_lock);
    auto it = g_listeners.find({ proto, port });
    if (it == g_listeners.end())
        return nullptr;
    std::shared_ptr<Listener> l = it->second;
    if (remove)
        g_listeners.erase(it);
    return l;
}

static void shut(std::shared_ptr<Listener> l)
{
    l->stop = true;
    if (l->thread.get_id() == std::this_thread::get_id())
        l->thread.detach();
    else
        l->thread.join();
    for (Peer& p : l->peers)
    {
        if (p.fd >= 0)
            close(p.fd);
    }
    close(l->fd);
    emit(l->cb, LISTENER, { "1", std::to_string(l->proto), std::to_string(l->port) }, "", 0);
}

static int udp_socket()
{
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    sockaddr_in a = address(0);
    if (fd >= 0 && bind(fd, (sockaddr*)&a, sizeof a) < 0)
    {
        close(fd);
        fd = -1;
    }
    if (fd < 0)
        fail(strerror(errno));
    return fd;
}

// Waits until end for one datagram on fd; false when the time is up.
static bool wait_line(int fd, std::chrono::steady_clock::time_point end, std::string& line, sockaddr_in& from)
{
    char data[1024];
    int left = std::chrono::duration_cast<std::chrono::milliseconds>(end - std::chrono::steady_clock::now()).count();
    pollfd p{ fd, POLLIN, 0 };
    if (left <= 0 || poll(&p, 1, left) <= 0)
        return false;
    socklen_t n = sizeof from;
    ssize_t r = recvfrom(fd, data, sizeof data, 0, (sockaddr*)&from, &n);
    line.assign(data, r > 0 ? r : 0);
    return true;
}

extern "C" int StartEventW(int proto, int port, const SERIAL_PARAM* param, Callback callback)
{
    if (proto < TCP || proto > SERIAL)
        return fail(g_resources[UNSUPPORT_PROTOCOL]);
    std::shared_ptr<Listener> l = std::make_shared<Listener>();
    l->proto = proto;
    l->port = port;
    l->cb = callback;
    {
        std::lock_guard<std::mutex> g(g_lock);
        if (g_listeners.count({ proto, port }))
        {
            g_error = strerror(EADDRINUSE);
            return 0;
        }
    }
    if (!open_listener(l.get(), param))
    {
        if (l->fd >= 0)
            close(l->fd);
        return 0;
    }
    {
        std::lock_guard<std::mutex> g(g_lock);
        g_listeners[{ proto, port }] = l;
    }
    emit(callback, LISTENER, { "0", std::to_string(proto), std::to_string(port) }, "", 0);
    l->thread = std::thread(serve, l);
    return 1;
}

extern "C" int StopEventW(int proto, int port)
{
    if (proto < TCP || proto > SERIAL)
        return fail(g_resources[UNSUPPORT_PROTOCOL]);
    std::shared_ptr<Listener> l = find(proto, port, true);
    if (!l)
        return fail(g_resources[SERVER_NOT_FOUND]);
    shut(l);
    return 1;
}

extern "C" int StopAllW()
{
    std::map<std::pair<int, int>, std::shared_ptr<Listener>> all;
    {
        std::lock_guard<std::mutex> g(g_lock);
        all.swap(g_listeners);
    }
    for (auto& it : all)
        shut(it.second);
    return 1;
}

extern "C" int ControlEventW(int proto, int port, const char16_t* text)
{
    if (proto < TCP || proto > SERIAL)
        return fail(g_resources[UNSUPPORT_PROTOCOL]);
    std::shared_ptr<Listener> l = find(proto, port, false);
    if (!l)
        return fail(g_resources[SERVER_NOT_FOUND]);
    std::string data = utf8(text);
    int sent = 0;
    {
        std::lock_guard<std::mutex> g(l->lock);
        if (proto == SERIAL)
            sent = write(l->fd, data.data(), data.size()) == (ssize_t)data.size();
        for (Peer& p : l->peers)
        {
            ssize_t n = proto == TCP ? send(p.fd, data.data(), data.size(), MSG_NOSIGNAL)
                                     : sendto(l->fd, data.data(), data.size(), 0, (sockaddr*)&p.addr, sizeof p.addr);
            sent += n == (ssize_t)data.size();
        }
    }
    return sent > 0 ? 1 : fail(g_resources[SERVER_NOT_FOUND]);
}

extern "C" int StartFinderW(int port, int timer, Callback callback)
{
    if (g_finding.exchange(true))
        return fail(strerror(EBUSY));
    int fd = udp_socket();
    if (fd < 0)
    {
        g_finding = false;
        return 0;
    }
    emit(callback, LISTENER, { "0", std::to_string(UDP), std::to_string(port) }, "", 0);
    sockaddr_in to = address(port);
    sendto(fd, "FIND\n", 5, 0, (sockaddr*)&to, sizeof to);
    std::thread([=] {
        auto end = std::chrono::steady_clock::now() + std::chrono::seconds(timer);
        std::string line;
        sockaddr_in from{};
        while (wait_line(fd, end, line, from))
        {
            std::vector<std::string> fields = split(line);
            if (fields.size() >= 2)
                emit(callback, FINDER, fields, ip(from), ntohs(from.sin_port));
        }
        close(fd);
        emit(callback, LISTENER, { "2", std::to_string(UDP), std::to_string(port) }, "", 0);
        g_finding = false;
    }).detach();
    return 1;
}

extern "C" void GetLastEventErrorW(RESULT_STRING* error)
{
    std::lock_guard<std::mutex> g(g_lock);
    put_result(error, g_error);
}

extern "C" void SetNetworkResourceW(int idx, const char16_t* text)
{
    if (idx >= SERVER_NOT_FOUND && idx <= UNSUPPORT_FUNCTION)
        g_resources[idx] = utf8(text);
}

extern "C" int StartSetupW(int port, const char16_t* localid, const SETUP_PARAM* param, Callback callback)
{
    int fd = udp_socket();
    if (fd < 0)
        return 0;
    std::string message = "SETUP\t" + utf8(localid);
    for (const char16_t* field : { param->ipaddr, param->maskaddr, param->broadcast, param->gatewayaddr, param->dns1, param->dns2 })
        message += "\t" + utf8(field);
    message += "\n";
    sockaddr_in to = address(port);
    if (sendto(fd, message.data(), message.size(), 0, (sockaddr*)&to, sizeof to) < 0)
    {
        close(fd);
        return fail(strerror(errno));
    }
    emit(callback, SETUP, { "0" }, ip(to), port);
    std::thread([=] {
        auto end = std::chrono::steady_clock::now() + std::chrono::seconds(5);
        std::string line, state = "3";
        sockaddr_in from = to;
        while (wait_line(fd, end, line, from))
        {
            std::vector<std::string> fields = split(line);
            if (fields.size() >= 2 && (fields[0] == "OK" || fields[0] == "FAIL"))
            {
                emit(callback, SETUP, { "1", fields[1] }, ip(from), port);
                state = fields[0] == "OK" ? "2" : "3";
                break;
            }
        }
        close(fd);
        emit(callback, SETUP, { state }, ip(from), port);
        emit(callback, SETUP, { "4" }, ip(from), port);
    }).detach();
    return 1;
}
