/*
 * Integration tests for FolderServer, FolderConfig and FolderUser, each run on a server from
 * Spool.Connect whose files the tests also read and write under Spool.Dir. They check the folder
 * tree a connection builds, the status text and modem control, switching accounts, reading and
 * saving settings, user edits and allowed actions, backup and upgrade results, and clearing every
 * folder. Failures are checked through the return value and FaxDllAPI.GetLastError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALDALIA;
using Xunit;

namespace Tests
{
    [Collection("FDALib")]
    public class ServerTests
    {
        [Fact]
        public void ConnectingBuildsTheServerTree()
        {
            List<FaxFolder> added = new List<FaxFolder>();
            // added collects folders as they are created: the server first, then its six child
            // folders in a fixed order.
            FolderServer server = Spool.Connect(added);
            Assert.Contains(server, FaxDllAPI.Instance.Children);
            Assert.Same(FaxDllAPI.Instance, server.Parent);
            Assert.Equal(new[] { "SERVER", "SERVER_INBOX", "SERVER_OUTBOX", "SERVER_SENT", "SERVER_ARCHIVE", "SERVER_USER", "SERVER_CONFIG" },
                added.Select(f => f.Type.ToString()));
            Assert.Equal(new[] { server.Caption, "收件箱", "发件箱", "已完成", "传真档案", "用户管理", "参数配置" }, added.Select(f => f.Caption));
            // The six children are the folders after the server, in the same order.
            Assert.Equal(added.Skip(1), server.Children);
            Assert.IsType<FolderInbox>(added[1]);
            Assert.IsType<FolderConfig>(added[6]);

            FolderServer.Account account = new FolderServer.Account();
            account.Host = "nohost";
            FaxDllAPI.Instance.NewServer(account);
            // NewServer reports a failed host only through the last error, which names the host.
            Assert.Contains("nohost", FaxDllAPI.GetLastError());
        }

        [Fact]
        public void StatusShowsTheServerAndFollowsControlModem()
        {
            FolderServer server = Spool.Connect();
            string status = server.GetStatus(false);
            Assert.StartsWith("硬件型号:企业\n磁盘空间:", status);
            // The status text ends with one line per port, in the order of Ports.
            Assert.EndsWith("\n软件版本:410\n安装插件:\n    安全插件\n    IP传真插件\n    WEB插件\n    事件监控插件\n电话端口0:READY\n电话端口1:READY\nIP端口0:READY", status);
            Assert.Equal(new[] { "ttyM0", "ttyM1", "ttyx0" }, server.Ports);
            Assert.Equal(FolderServer.EHARDWARE.HX86_1, server.Hardware);

            Assert.True(server.ControlModem("ttyM1", FolderServer.EMODEMACTION.DISABLE));
            Assert.True(server.ControlModem("ttyx0", FolderServer.EMODEMACTION.ANSWER));
            // DISABLE turns ttyM1 DOWN and ANSWER turns ttyx0 BUSY in the status read afterwards.
            Assert.Contains("电话端口1:DOWN\nIP端口0:BUSY", server.GetStatus(true));
            // An unknown port fails, and the error names the port.
            Assert.False(server.ControlModem("ttyM7", FolderServer.EMODEMACTION.ENABLE));
            Assert.Contains("ttyM7", FaxDllAPI.GetLastError());
        }

        [Fact]
        public void SetAccountMovesToAnotherServer()
        {
            FolderServer server = Spool.Connect();
            FolderServer other = Spool.Connect();
            // The other server's status file is rewritten first, so the switch shows in the
            // hardware line and in a single port.
            File.WriteAllText(Path.Combine(Spool.Dir(other), "status"), "hardware 7\npbxports 1\n");
            FolderServer.Account account = new FolderServer.Account();
            account.Host = other.Caption;
            account.UserName = "alice";
            Assert.True(server.SetAccount(account));
            // The caption becomes the host followed by the user in parentheses.
            Assert.Equal(other.Caption + "(alice)", server.Caption);
            Assert.StartsWith("硬件型号:SOHO", server.GetStatus(true));
            // Ports follows the new server's status: one port, ttyM0.
            Assert.Equal(new[] { "ttyM0" }, server.Ports);
            // A failed switch returns false with the host in the error.
            account.Host = "nohost";
            Assert.False(server.SetAccount(account));
            Assert.Contains("nohost", FaxDllAPI.GetLastError());
        }

        [Fact]
        public void SettingsListChangeSaveAndListAgain()
        {
            FolderConfig config = Spool.Folder<FolderConfig>(Spool.Connect());
            Assert.True(config.List());
            Assert.True(config.MailEnable);
            Assert.Equal(3, config.NotifyFaxMaster);
            Assert.Equal(25, config.TimeZone);
            Assert.Equal(0x1f, config.TriggerTracing);
            Assert.Equal(1, config.Lang);
            Assert.Equal(3, config.Ports.Count);
            // Ports is indexed both by a short port name and by position.
            Assert.Equal("+86 10 5550101", config.Ports["M1"].FaxNumber);
            Assert.True(config.Ports[0].ModemRate);
            Assert.True(config.Ports[0].AnswerVoicePassword);
            Assert.Equal(2, config.Ports[2].ModemNatType);
            // Each modem group prints as its two parts joined by a colon.
            Assert.Equal(new[] { "any:tty.*", "pbx:ttyM.*" }, config.ModemGroup.Select(g => g.ToString()));
            Assert.Equal("alice", config.Number2User.Single().user);
            Assert.Equal("ttyM1", config.User2Port.Single().port);
            Assert.Equal("8002", config.Number2Port.Single().number);
            Assert.Equal("1234", config.Number2Passwd.Single().password);
            Assert.Equal("alice", config.CIDNumber.Single().user);
            Assert.Equal("Zhang", config.CIDName.Single().cidname);
            Assert.Equal("+86 10 1234", config.CSID.Single().csid);
            Assert.Equal("advertising", config.Reject.Single().memo);
            Assert.Equal(new[] { "8003" }, config.PassCtrls.Cast<string>());
            Assert.Equal("127.0.0.1:4600", config.EventOutput.Single().address);

            config.MailEnable = false;
            config.TimeZone = 12;
            // Port edits go through either indexer and are saved with the rest.
            config.Ports["x0"].ModemNatType = 1;
            config.Ports[1].AnswerVoicePassword = true;
            config.Number2User = config.Number2User.Concat(new[] { new FolderConfig.NUMBER2USER_DATA("8009", "admin") }).ToList();
            config.CIDName = new List<FolderConfig.CIDNAME_DATA>();
            config.Reject = config.Reject.Concat(new[] { new FolderConfig.REJECT_DATA("110", "spam") }).ToList();
            config.EventOutput = new List<FolderConfig.EVENT_DATA> { new FolderConfig.EVENT_DATA("udp", "127.0.0.1:4601") };
            // Save writes every field; fields left alone, such as FaxNumber, CIDNumber and
            // ModemGroup, read back unchanged after List.
            Assert.True(config.Save());

            Assert.True(config.List());
            Assert.False(config.MailEnable);
            Assert.Equal(12, config.TimeZone);
            Assert.Equal(1, config.Ports["x0"].ModemNatType);
            Assert.True(config.Ports[1].AnswerVoicePassword);
            Assert.Equal("+86 10 5550101", config.Ports["M1"].FaxNumber);
            // The added pair follows the existing one, and ToString joins number and user with a
            // colon.
            Assert.Equal(new[] { "8001:alice", "8009:admin" }, config.Number2User.Select(n => n.ToString()));
            Assert.Empty(config.CIDName);
            Assert.Equal("alice", config.CIDNumber.Single().user);
            Assert.Equal(new[] { "13900000000:advertising", "110:spam" }, config.Reject.Select(r => r.ToString()));
            Assert.Equal("udp:127.0.0.1:4601", config.EventOutput.Single().ToString());
            Assert.Equal(2, config.ModemGroup.Count);

            Directory.Delete(Spool.Dir((FolderServer)config.Parent), true);
            // With the server's directory gone, Save fails with the error checked next.
            Assert.False(config.Save());
            Assert.Contains("Can't write the settings", FaxDllAPI.GetLastError());
        }

        static FolderUser.USER_DATA User(FolderUser.EUTYPE type, int uid, int gid, string name, string gecos)
        {
            FolderUser.USER_DATA user = new FolderUser.USER_DATA();
            user.Type = (int)type;
            user.UID = uid;
            user.GID = gid;
            user.Name = name;
            user.Gecos = gecos;
            // Every string field is set to empty, so none of them stays null.
            user.Passwd = user.Member = user.EMail = user.Extension = user.Other = "";
            return user;
        }

        [Fact]
        public void UsersListAddModifyDelete()
        {
            FolderUser users = Spool.Folder<FolderUser>(Spool.Connect());
            users.List();
            // Users keeps the order of the listing, not the order of the UIDs.
            Assert.Equal(new[] { 100, 650, 651, 500, 640 }, users.Users.Keys);
            Assert.Equal("alice@localhost", users.Users[640].EMail);
            Assert.Equal(650, users.Users[640].GID);

            // Save with true adds a user: UID 0 is left for the server to fill, and bob comes back
            // as 641.
            Assert.True(users.Save(User(FolderUser.EUTYPE.USER, 0, 651, "bob", "Bob"), true));
            // Adding a second alice fails, and the error names alice.
            Assert.False(users.Save(User(FolderUser.EUTYPE.USER, 0, 651, "alice", "Other"), true));
            Assert.Contains("alice", FaxDllAPI.GetLastError());
            // Save with false changes the entry with that UID; for UID 999, which isn't listed, it
            // fails.
            Assert.True(users.Save(User(FolderUser.EUTYPE.USER, 640, 651, "alice", "Alice Li"), false));
            Assert.False(users.Save(User(FolderUser.EUTYPE.USER, 999, 651, "carol", ""), false));
            Assert.True(users.Delete(500));
            // A second Delete of the same UID fails with the UID in the error.
            Assert.False(users.Delete(500));
            Assert.Contains("500", FaxDllAPI.GetLastError());

            users.List();
            // After listing again, 500 is gone and 641 comes last, and alice's changed Gecos and
            // GID were kept.
            Assert.Equal(new[] { 100, 650, 651, 640, 641 }, users.Users.Keys);
            Assert.Equal("Bob", users.Users[641].Gecos);
            Assert.Equal(new object[] { "Alice Li", 651 }, new object[] { users.Users[640].Gecos, users.Users[640].GID });
        }

        [Fact]
        public void UserActionsFollowTypeMembersAndUid()
        {
            FolderUser users = Spool.Folder<FolderUser>(Spool.Connect());
            users.List();
            // These three flags come back from every call below.
            int always = (int)(FolderUser.EUACTION.NEWGROUP | FolderUser.EUACTION.NEWROLE | FolderUser.EUACTION.MODIFY);
            int delete = (int)FolderUser.EUACTION.DELETE, newDepart = (int)FolderUser.EUACTION.NEWDEPART, newUser = (int)FolderUser.EUACTION.NEWUSER;
            // A first argument of true with UID 0 adds EDITNAME.
            Assert.Equal(always | (int)FolderUser.EUACTION.EDITNAME, users.Action(true, 0, FolderUser.EUTYPE.USER));
            Assert.Equal(always | newDepart | newUser, users.Action(false, 100, FolderUser.EUTYPE.COMPANY));
            // Companies, departments and users gain DELETE only for some UIDs: company 700 but not
            // 100, department 651 but not 650, which alice belongs to by GID, and user 640 but not
            // 500.
            Assert.Equal(always | newDepart | newUser | delete, users.Action(false, 700, FolderUser.EUTYPE.COMPANY));
            // Departments get NEWUSER without NEWDEPART, while companies get both.
            Assert.Equal(always | newUser, users.Action(false, 650, FolderUser.EUTYPE.DEPART));
            Assert.Equal(always | newUser | delete, users.Action(false, 651, FolderUser.EUTYPE.DEPART));
            Assert.Equal(always, users.Action(false, 500, FolderUser.EUTYPE.USER));
            Assert.Equal(always | delete, users.Action(false, 640, FolderUser.EUTYPE.USER));
        }

        [Fact]
        public void BackupAndUpgradeLeaveTheirFilesAndResults()
        {
            FolderServer server = Spool.Connect();
            string dir = Spool.Dir(server), work = Path.Combine(dir, "work");
            Directory.CreateDirectory(work);
            string result = Path.Combine(work, "result");
            // Indexed by the EBACKUP value: three types copy these spool files, and the null entry
            // writes a listing that names the archive file.
            string[] sources = { "config", "users", null, "log" };
            foreach (FolderServer.EBACKUP type in Enum.GetValues(typeof(FolderServer.EBACKUP)))
            {
                string to = Path.Combine(work, type.ToString());
                Assert.True(server.Backup(type, to, result), type.ToString());
                // Every backup writes its destination path into the result file.
                Assert.Contains(to, File.ReadAllText(result));
                if (sources[(int)type] != null)
                    Assert.Equal(File.ReadAllBytes(Path.Combine(dir, sources[(int)type])), File.ReadAllBytes(to));
                else
                    Assert.Contains("archive/fax000100.tif", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(to)));
            }
            File.Delete(Path.Combine(dir, "log"));
            // A missing source file or a missing destination directory makes Backup fail.
            Assert.False(server.Backup(FolderServer.EBACKUP.LOG, Path.Combine(work, "log2"), result));
            Assert.False(server.Backup(FolderServer.EBACKUP.CONFIG, Path.Combine(dir, "nodir", "config"), result));

            string package = Path.Combine(work, "fax-4.11.pkg");
            File.WriteAllText(package, "package");
            Assert.True(server.Upgrade(package, result));
            // The result file holds the package's file name and its size, 7 bytes for the text
            // package.
            Assert.Equal("fax-4.11.pkg 7\n", File.ReadAllText(result));
            Assert.Equal("package", File.ReadAllText(Path.Combine(dir, "upgrade")));
            Assert.True(server.Upgrade(new[] { package, result }, new[] { 1, 2 }, new[] { "ttyM0", "ttyM1" }, result));
            // Each upgraded file is stored as voice, port and number: ttyM0 with 1 gives
            // voice_ttyM0_1.
            Assert.Equal("package", File.ReadAllText(Path.Combine(dir, "voice_ttyM0_1")));
            // The second line is the result file itself, at the 15 bytes it held from the first
            // upgrade.
            Assert.Equal("fax-4.11.pkg 7\nresult 15\n", File.ReadAllText(result));
            // A missing package fails, and the error names it.
            Assert.False(server.Upgrade(Path.Combine(work, "missing"), result));
            Assert.Contains("missing", FaxDllAPI.GetLastError());
        }

        [Fact]
        public void ClearDeletesEveryFolder()
        {
            FolderServer server = Spool.Connect();
            List<FaxFolder> deleted = new List<FaxFolder>();
            EventHandler handler = (sender, e) => deleted.Add((FaxFolder)sender);
            FaxDllAPI.Instance.FolderDeleted += handler;
            // Clear removes every server and its folders, firing FolderDeleted for each.
            FaxDllAPI.Instance.Clear();
            FaxDllAPI.Instance.FolderDeleted -= handler;
            Assert.Empty(FaxDllAPI.Instance.Children);
            Assert.Empty(server.Children);
            Assert.Contains(server, deleted);
            // Each server brings seven folders, and servers from earlier tests may still be in the
            // shared instance, so only a multiple of 7 is checked.
            Assert.Equal(0, deleted.Count % 7);
        }
    }
}
