/*
 * Integration tests for the FaxEvent singleton over the loopback address. Each test subscribes
 * through Watch, which queues every record the event delivers, and reads the records in order with
 * Next, which fails after ten seconds of waiting or on the wrong record type. The TCP and UDP
 * tests start a listener, connect to it, send tab-separated record lines built by Line, check the
 * fields with AssertFields and then send commands back. The finder and setup tests answer
 * FaxEvent's UDP requests from a local socket.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using RALDALIA;
using Xunit;

namespace Tests
{
    // The test plays the fax server on 127.0.0.1 and drives FaxEvent as a client program does.
    public class FaxEventTests
    {
        /// <summary>
        /// A single shared instance, so each test must remove its handler when done; Watch does
        /// that.
        /// </summary>
        static readonly FaxEvent events = FaxEvent.Instance;

        static int FreePort()
        {
            // Port 0 makes the system pick a free port; the probe is stopped at once so that the
            // test can start its own listener on that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Runs test with the records that event gets while it runs.
        static void Watch(Action<FaxEvent.FaxEventHandler> add, Action<FaxEvent.FaxEventHandler> remove, Action<BlockingCollection<FaxEvent.FaxEventArgs>> test)
        {
            BlockingCollection<FaxEvent.FaxEventArgs> queue = new BlockingCollection<FaxEvent.FaxEventArgs>();
            FaxEvent.FaxEventHandler handler = (s, e) => queue.Add(e);
            add(handler);
            try
            {
                test(queue);
            }
            finally
            {
                // Removed in finally, so a failing test doesn't leave its handler on the shared
                // instance.
                remove(handler);
            }
        }

        static T Next<T>(BlockingCollection<FaxEvent.FaxEventArgs> queue, FaxEvent.ETYPE type)
        {
            FaxEvent.FaxEventArgs e;
            // TryTake waits up to 10000 ms; if the queue is still empty after that, the test fails
            // with the expected type in the message.
            Assert.True(queue.TryTake(out e, 10000), "no " + type + " record");
            Assert.Equal(type, e.EventType);
            // EventData is cast to the struct the caller names, so that struct must match the
            // record kind.
            return (T)e.EventData;
        }

        // A wire line for struct T: each field but from and port in declared order, strings named
        // after their field and ints numbered, and the fields it should arrive as.
        static string Line<T>(string kind)
        {
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Indexes count only the kept fields: for fields from, port, name and count, the line
            // is the kind, then a tab and vname, then a tab and 2, then a newline.
            return kind + string.Concat(fields.Where(f => f.Name != "from" && f.Name != "port")
                .Select((f, i) => "\t" + (f.FieldType == typeof(string) ? "v" + f.Name : (i + 1).ToString()))) + "\n";
        }

        static void AssertFields<T>(object record, int port)
        {
            // Uses the same field list as Line, so both walk the fields in one order.
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            int i = 0;
            foreach (FieldInfo f in fields)
            {
                // from must be the loopback sender and port the listener's port; strings expect v
                // plus the field name, bool fields expect true because Line sent them a nonzero
                // number, and ints expect their position among the sent fields.
                object expected = f.Name == "from" ? "127.0.0.1" : f.Name == "port" ? (object)port
                    : f.FieldType == typeof(string) ? "v" + f.Name : f.FieldType == typeof(bool) ? (object)true : (object)(i + 1);
                if (f.Name != "from" && f.Name != "port")
                    i++;
                Assert.Equal(expected, f.GetValue(record));
            }
        }

        [Fact]
        public void TcpListenerDeliversRecordsAndTakesCommands()
        {
            Watch(h => events.Received += h, h => events.Received -= h, queue =>
            {
                int port = FreePort();
                FaxEvent.SERIAL_PARAM param = new FaxEvent.SERIAL_PARAM();
                // A successful Start is followed by a LISTENER record that carries START, the
                // protocol and the port.
                Assert.True(events.Start(FaxEvent.EMETHOD.TCP, port, ref param));
                FaxEvent.LISTENERMG_DATA start = Next<FaxEvent.LISTENERMG_DATA>(queue, FaxEvent.ETYPE.LISTENER);
                Assert.Equal(new[] { (int)FaxEvent.ELISTENER.START, (int)FaxEvent.EMETHOD.TCP, port }, new[] { start.itype, start.proto, start.port });
                // A second Start with the same method and port fails.
                Assert.False(events.Start(FaxEvent.EMETHOD.TCP, port, ref param));

                using (TcpClient server = new TcpClient("127.0.0.1", port))
                {
                    // An accepted connection yields an FD record of kind CONNECT with the peer's
                    // address in from.
                    FaxEvent.FDMG_DATA connect = Next<FaxEvent.FDMG_DATA>(queue, FaxEvent.ETYPE.FD);
                    Assert.Equal((int)FaxEvent.EFD.CONNECT, connect.itype);
                    Assert.Equal("127.0.0.1", connect.from);

                    NetworkStream stream = server.GetStream();
                    // BOGUS is an unknown kind: it yields no record, because the Next call after
                    // MODEM asserts SEND.
                    byte[] lines = Encoding.UTF8.GetBytes(Line<FaxEvent.MODEMMG_DATA>("MODEM") + "BOGUS\t1\n"
                        + Line<FaxEvent.JOBMG_DATA>("SEND") + Line<FaxEvent.ACCOUNTMG_DATA>("ACCOUNT"));
                    stream.Write(lines, 0, lines.Length);
                    AssertFields<FaxEvent.MODEMMG_DATA>(Next<FaxEvent.MODEMMG_DATA>(queue, FaxEvent.ETYPE.MODEM), port);
                    AssertFields<FaxEvent.JOBMG_DATA>(Next<FaxEvent.JOBMG_DATA>(queue, FaxEvent.ETYPE.SEND), port);
                    AssertFields<FaxEvent.ACCOUNTMG_DATA>(Next<FaxEvent.ACCOUNTMG_DATA>(queue, FaxEvent.ETYPE.ACCOUNT), port);

                    Assert.True(events.EnableNetwork(FaxEvent.EMETHOD.TCP, port));
                    Assert.True(events.DisableNetwork(FaxEvent.EMETHOD.TCP, port));
                    // The ping argument contains CR and LF, which are removed, so it arrives as
                    // one line, the third one read below.
                    Assert.True(events.PingNetwork(FaxEvent.EMETHOD.TCP, port, "127.0.0.1\r\nos stat"));
                    Assert.True(events.StatOS(FaxEvent.EMETHOD.TCP, port));
                    StreamReader reader = new StreamReader(stream);
                    Assert.Equal(new[] { "net enable", "net disable", "net ping 127.0.0.1os stat", "os stat" },
                        new[] { reader.ReadLine(), reader.ReadLine(), reader.ReadLine(), reader.ReadLine() });

                    // A port with no listener fails and sets the error text checked below.
                    Assert.False(events.StatOS(FaxEvent.EMETHOD.TCP, FreePort()));
                    Assert.Equal("网络服务为找到，可能未启动或者已经停止服务", events.LastError());
                }
                // Closing the client's socket yields an FD record of kind CLOSE.
                Assert.Equal((int)FaxEvent.EFD.CLOSE, Next<FaxEvent.FDMG_DATA>(queue, FaxEvent.ETYPE.FD).itype);
                // The listener is still up but no connection remains, so a command on it fails.
                Assert.False(events.StatOS(FaxEvent.EMETHOD.TCP, port));

                Assert.True(events.Stop(FaxEvent.EMETHOD.TCP, port));
                Assert.Equal((int)FaxEvent.ELISTENER.STOP, Next<FaxEvent.LISTENERMG_DATA>(queue, FaxEvent.ETYPE.LISTENER).itype);
                // Stop on a listener that is already stopped fails.
                Assert.False(events.Stop(FaxEvent.EMETHOD.TCP, port));
                // Start with method 7 fails with the error checked below.
                Assert.False(events.Start((FaxEvent.EMETHOD)7, port, ref param));
                Assert.Equal("不支持的网络协议", events.LastError());
            });
        }

        [Fact]
        public void UdpListenerReceivesDatagramsAndAnswersTheirSender()
        {
            Watch(h => events.Received += h, h => events.Received -= h, queue =>
            {
                int port = FreePort();
                FaxEvent.SERIAL_PARAM param = new FaxEvent.SERIAL_PARAM();
                // A UDP start also posts a LISTENER record, which is read and dropped here.
                Assert.True(events.Start(FaxEvent.EMETHOD.UDP, port, ref param));
                Next<FaxEvent.LISTENERMG_DATA>(queue, FaxEvent.ETYPE.LISTENER);
                using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // Before any datagram arrives StatOS fails; after one has arrived it succeeds,
                    // and the command goes to that datagram's sender.
                    Assert.False(events.StatOS(FaxEvent.EMETHOD.UDP, port));
                    byte[] line = Encoding.UTF8.GetBytes("OS\tdisk\t剩余 10%\n");
                    server.Send(line, line.Length, "127.0.0.1", port);
                    FaxEvent.OSMG_DATA os = Next<FaxEvent.OSMG_DATA>(queue, FaxEvent.ETYPE.OS);
                    // An OS record splits into ievent and memo at the tab, and memo keeps its
                    // UTF-8 text intact.
                    Assert.Equal(new[] { "127.0.0.1", "disk", "剩余 10%" }, new[] { os.from, os.ievent, os.memo });
                    Assert.True(events.StatOS(FaxEvent.EMETHOD.UDP, port));
                    IPEndPoint from = null;
                    // UDP commands end with a newline, and the reply reaches the socket the record
                    // came from.
                    Assert.Equal("os stat\n", Encoding.UTF8.GetString(server.Receive(ref from)));
                }
                Assert.True(events.Stop(FaxEvent.EMETHOD.UDP, port));
            });
        }

        [Fact]
        public void FinderReportsEachServerThatAnswers()
        {
            Watch(h => events.FaxFinder += h, h => events.FaxFinder -= h, queue =>
            {
                using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                    // The finder asks on the test socket's own port, so the test receives its FIND
                    // request.
                    Assert.True(events.StartFinder(port, 2));
                    // A second StartFinder on a port already in use fails.
                    Assert.False(events.StartFinder(port, 2));
                    Assert.Equal((int)FaxEvent.EFINDER.START, Next<FaxEvent.LISTENERMG_DATA>(queue, FaxEvent.ETYPE.LISTENER).itype);
                    IPEndPoint asker = null;
                    Assert.Equal("FIND\n", Encoding.UTF8.GetString(server.Receive(ref asker)));
                    byte[] answer = Encoding.UTF8.GetBytes("faxhost\t4557");
                    // The answer is a host and a port separated by a tab; no newline is needed.
                    server.Send(answer, answer.Length, asker);
                    FaxEvent.FFINDER_DATA found = Next<FaxEvent.FFINDER_DATA>(queue, FaxEvent.ETYPE.FINDER);
                    // from and port tell where the answer came from, and findhost and findport
                    // what it said.
                    Assert.Equal(new object[] { "127.0.0.1", port, "faxhost", 4557 }, new object[] { found.from, found.port, found.findhost, found.findport });
                    // The finder then reports STOP without being told to.
                    Assert.Equal((int)FaxEvent.EFINDER.STOP, Next<FaxEvent.LISTENERMG_DATA>(queue, FaxEvent.ETYPE.LISTENER).itype);
                }
            });
        }

        [Fact]
        public void SetupReportsTheServersAnswerOrItsSilence()
        {
            Watch(h => events.FaxSetup += h, h => events.FaxSetup -= h, queue =>
            {
                using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                    // Seven text fields follow the port; the request sends them in order after
                    // SETUP, tab-separated and ending in a newline, even when the last one is
                    // empty.
                    Assert.True(events.Setup(port, "fax1", "127.0.0.2", "255.0.0.0", "127.255.255.255", "127.0.0.1", "127.0.0.3", ""));
                    IPEndPoint asker = null;
                    Assert.Equal("SETUP\tfax1\t127.0.0.2\t255.0.0.0\t127.255.255.255\t127.0.0.1\t127.0.0.3\t\n", Encoding.UTF8.GetString(server.Receive(ref asker)));
                    byte[] answer = Encoding.UTF8.GetBytes("OK\tfaxhost\n");
                    server.Send(answer, answer.Length, asker);
                    // A good answer gives four SETUP records: START, then FIND with the server
                    // name and its address, then SUCCESS, then STOP.
                    Assert.Equal(FaxEvent.ESETUP.START, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);
                    FaxEvent.SETUP_DATA find = Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP);
                    Assert.Equal(new object[] { FaxEvent.ESETUP.FIND, "faxhost", "127.0.0.1" }, new object[] { find.istate, find.findserver, find.from });
                    Assert.Equal(FaxEvent.ESETUP.SUCCESS, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);
                    Assert.Equal(FaxEvent.ESETUP.STOP, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);

                    // No answer is sent this time, so START is followed by FAILED and STOP.
                    Assert.True(events.Setup(port, "fax1", "", "", "", "", "", ""));
                    Assert.Equal(FaxEvent.ESETUP.START, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);
                    Assert.Equal(FaxEvent.ESETUP.FAILED, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);
                    Assert.Equal(FaxEvent.ESETUP.STOP, Next<FaxEvent.SETUP_DATA>(queue, FaxEvent.ETYPE.SETUP).istate);
                }
            });
        }
    }
}
