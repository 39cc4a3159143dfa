/*
 * Wraps a server node of the native fax library. Backup, upgrade, account, send-fax, modem and
 * manual-job requests go through the stored folder pointer (PtrFolder) to exported native
 * functions, and their bool results are passed back unchanged. List fetches a SERVER_DATA snapshot
 * through ServerGetStatusW, caches the hardware, port counts, plugin bits and version, splits the
 * port and status text, and rebuilds a multi-line status string. The public accessors and
 * GetStatus(false) read only that cache, so they keep their initial values until List succeeds.
 * AddChild turns a native child folder into the matching managed folder class and registers it in
 * Children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FolderServer : FolderData
    {
        /// <summary>
        /// Set only by List; before that it holds 0, which is not an EHARDWARE member.
        /// </summary>
        private EHARDWARE m_Hardware;

        /// <summary>
        /// Numbering starts at 1 because List uses the value minus one as an index into its label
        /// table, so H9312_1 picks the first label.
        /// </summary>
        public enum EHARDWARE
        {
            H9312_1 = 1,
            H9301_1 = 2,	// 9301-1
            HX86_1 = 3,	// x86-1
            H9312_2 = 4,
            H9301_2 = 5,	// 9301-2
            HX86_2 = 6,	// x86-2
            H9301_3 = 7,
        }

        /// <summary>
        /// Passed to ServerControlModemW as a plain int, so these values must match what the native
        /// side expects.
        /// </summary>
        public enum EMODEMACTION
        {
            ENABLE = 0,
            DISABLE = 1,
            ANSWER = 2,
        }

        /// <summary>
        /// These cached values are filled only by a successful List call.
        /// </summary>
        private int m_DiskUsage;
        private int m_PBXPort;
        private int m_IPPort;
        private int m_Plugin;
        private int m_Version;

        /// <summary>
        /// Each member is a separate bit, so m_Plugin can hold several at once. For example,
        /// m_Plugin 0x05 means SECURITY and ACCOUNT are installed.
        /// </summary>
        public enum EPLUGIN
        {
            SECURITY = 0x00000001,
            IPFAX = 0x00000002,
            ACCOUNT = 0x00000004,
            WEB = 0x00000008,
            PRINT = 0x00000010,
            SCAN = 0x00000020,
            AUTH = 0x00000040,
            EVENT = 0x00000080,
        }

        /// <summary>
        /// Marshalled by value to ServerSetAccountW with Unicode strings and 1-byte packing, so the
        /// field order must match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct Account
        {
            public string Host;
            public int Port;
            public string UserName;
            public string Password;
        }

        /// <summary>
        /// An array of these goes to ServerSendFaxW together with its length as the count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct SendDest
        {
            public string Number;
            public string External;
            public string Receiver;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct SendOption
        {
            public int MaxDials;
            public int MaxTries;
            public int KillTime;
            public int Notify;
            public int PageChop;
            public int Resolution;
            public string Modem;
            public string TTS;
        }

        /// <summary>
        /// Filled in place by ServerGetStatusW. The Ports and Status buffers must be allocated
        /// before the call, which List does with MAX_RESULT capacity.
        /// </summary>
        private struct SERVER_DATA
        {
            public int Hardware;
            public int DiskUsage;
            public int PBXPort;
            public int IPPort;
            public int Plugin;
            public int Version;
            public RESULT_STRING Ports;
            public RESULT_STRING Status;
        }

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerSetAccountW(IntPtr pServer, Account account);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerSendFaxW(IntPtr pServer, string tiffile, SendDest[] dests, int count, SendOption option, ref RESULT_STRING result);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerGetStatusW(IntPtr ptrServer, ref SERVER_DATA status);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerControlModemW(IntPtr ptrServer, string modem, int action);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerManulSendJobW(IntPtr ptrServer, string job);

        public enum EBACKUP
        {
            CONFIG,
            USER,
            DATA,
            LOG,
        }

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerBackupW(IntPtr pconfig, EBACKUP backuptype, string backupfile, string backupresult);

        public bool Backup(EBACKUP backuptype, string backupfile, string resultfile)
        {
            return ServerBackupW(PtrFolder, backuptype, backupfile, resultfile);
        }

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerUpgradeW(IntPtr pconfig, string upgradefile, string upgraderesult);

        public bool Upgrade(string upgradefile, string resultfile)
        {
            return ServerUpgradeW(PtrFolder, upgradefile, resultfile);
        }

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool ServerUpgradeVoiceW(IntPtr pconfig, string[] voicefile, int[] voicetype, string[] voiceport, int count, string upgraderesult);

        /// <summary>
        /// The native call gets a single count, taken from voicefile.Length, for all three arrays,
        /// so voicetype and voiceport are read as parallel arrays of that length.
        /// </summary>
        public bool Upgrade(string[] voicefile, int[] voicetype, string[] voiceport, string resulfile)
        {
            return ServerUpgradeVoiceW(PtrFolder, voicefile, voicetype, voiceport, voicefile.Length, resulfile);
        }

        public EHARDWARE Hardware
        {
            get { return m_Hardware; }
        }

        public int PBXPort
        {
            get { return m_PBXPort; }
        }

        public int IPPort
        {
            get { return m_IPPort; }
        }

        /// <summary>
        /// Tests one EPLUGIN bit against the mask cached by the last successful List.
        /// </summary>
        public bool HasPlugin(EPLUGIN plugin)
        {
            return (m_Plugin & (int)plugin) != 0;
        }

        public int Version
        {
            get { return m_Version; }
        }

        /// <summary>
        /// Empty until List succeeds. After that it holds the colon-separated pieces of the native
        /// port text.
        /// </summary>
        public string[] Ports
        {
            get { return m_Ports; }
        }

        /// <summary>
        /// Sized from the port counts in List. An entry stays null when no status line matched that
        /// port.
        /// </summary>
        private string[] m_PBXStatuses;
        private string[] m_IPStatuses;
        private string[] m_Ports;

        /// <summary>
        /// Reads the caption from the native folder first. m_Ports starts as an empty array so
        /// Ports is never null before List.
        /// </summary>
        public FolderServer(FaxDllAPI parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER, "")
        {
            string value;
            GetProperty("caption", out value);
            Caption = value;
            m_Ports = new string[] { };
        }

        /// <summary>
        /// GetType(pfolder) gives the native type code. SERVER_FLOW and unknown types produce no
        /// folder, return null and are not added to Children.
        /// </summary>
        public override FaxFolder AddChild(IntPtr pfolder)
        {
            FaxFolder folder = null;
            switch ((ETYPE)GetType(pfolder))
            {
                case ETYPE.SERVER_INBOX:
                    folder = new FolderInbox(this, pfolder);
                    break;
                case ETYPE.SERVER_OUTBOX:
                    folder = new FolderOutbox(this, pfolder);
                    break;
                case ETYPE.SERVER_SENT:
                    folder = new FolderSent(this, pfolder);
                    break;
                case ETYPE.SERVER_ARCHIVE:
                    folder = new FolderArchive(this, pfolder);
                    break;
                case ETYPE.SERVER_USER:
                    folder = new FolderUser(this, pfolder);
                    break;
                case ETYPE.SERVER_CONFIG:
                    folder = new FolderConfig(this, pfolder);
                    break;
                case ETYPE.SERVER_FLOW:
                    break;
                default:
                    break;
            }

            if (folder != null)
            {
                Children.Add(folder);
            }
            return folder;
        }

        /// <summary>
        /// If ServerGetStatusW fails, every cached value and m_status keeps its previous content.
        /// </summary>
        public void List()
        {
            SERVER_DATA data;
            data = new SERVER_DATA();
            data.Ports = new RESULT_STRING(MAX_RESULT);
            data.Status = new RESULT_STRING(MAX_RESULT);

            if (ServerGetStatusW(PtrFolder, ref data))
            {
                m_Hardware = (EHARDWARE)data.Hardware;
                m_DiskUsage = data.DiskUsage;
                m_PBXPort = data.PBXPort;
                m_IPPort = data.IPPort;
                m_Plugin = data.Plugin;
                m_Version = data.Version;
                // The status arrays are recreated on every call, so statuses from an earlier call
                // are dropped.
                m_PBXStatuses = new string[m_PBXPort];
                m_IPStatuses = new string[m_IPPort];

                m_Ports = data.Ports.buffer.Split(new char[] { ':' });

                // Each status line is matched as "<port>:<text>". For example, "ttyx1:idle" has
                // 'x' at index 3, so it takes the IP branch; at i=1 the prefix "ttyx1:" matches
                // and "idle" is stored in m_IPStatuses[1].
                foreach (string status in data.Status.buffer.Split(new char[] { '\n' }))
                {
                    // Index 3 is the character after "tty". Lines of three characters or fewer, or
                    // with any other character there, go to the PBX branch, where only "ttyM<i>:"
                    // prefixes match. Lines that match nothing are ignored.
                    if (status.Length > 3 && status[3] == 'x')
                    {
                        for (int i = 0; i < m_IPStatuses.Length; i++)
                        {
                            string port = "ttyx" + i;
                            // The colon is part of the prefix so that port 1 does not match a line
                            // such as "ttyx10:busy".
                            if (status.StartsWith(port + ":"))
                            {
                                m_IPStatuses[i] = status.Substring(port.Length + 1);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < m_PBXStatuses.Length; i++)
                        {
                            string port = "ttyM" + i;
                            if (status.StartsWith(port + ":"))
                            {
                                m_PBXStatuses[i] = status.Substring(port.Length + 1);
                                break;
                            }
                        }
                    }
                }

                // The label table is indexed by the hardware value minus one.
                string[] hardwares = new string[] { "部门", "工作组", "企业", "部门", "工作组", "企业", "SOHO", "FG控制器" };
                // m_status is rebuilt from scratch here, replacing the text from any earlier call.
                m_status = "硬件型号:" + hardwares[(int)m_Hardware - 1];
                m_status += "\n磁盘空间:" + m_DiskUsage + "%";
                m_status += "\n软件版本:" + m_Version;
                m_status += "\n安装插件:";
                // Plugin lines are appended in this fixed order, not in bit order.
                if ((m_Plugin & (int)EPLUGIN.SECURITY) != 0)
                    m_status += "\n    安全插件";
                if ((m_Plugin & (int)EPLUGIN.ACCOUNT) != 0)
                    m_status += "\n    计费插件";
                if ((m_Plugin & (int)EPLUGIN.IPFAX) != 0)
                    m_status += "\n    IP传真插件";
                if ((m_Plugin & (int)EPLUGIN.WEB) != 0)
                    m_status += "\n    WEB插件";
                if ((m_Plugin & (int)EPLUGIN.SCAN) != 0)
                    m_status += "\n    扫描插件";
                if ((m_Plugin & (int)EPLUGIN.PRINT) != 0)
                    m_status += "\n    打印插件";
                if ((m_Plugin & (int)EPLUGIN.AUTH) != 0)
                    m_status += "\n    认证插件";
                if ((m_Plugin & (int)EPLUGIN.EVENT) != 0)
                    m_status += "\n    事件监控插件";

                // Adds one line per port. A null status adds empty text after the colon.
                for (int i = 0; i < m_PBXStatuses.Length; i++)
                    m_status += ("\n电话端口" + i + ":" + m_PBXStatuses[i]);

                for (int i = 0; i < m_IPStatuses.Length; i++)
                    m_status += ("\nIP端口" + i + ":" + m_IPStatuses[i]);
            }
        }

        private string m_status;
        /// <summary>
        /// With reload false this returns the cached text, which is null if List has never
        /// succeeded.
        /// </summary>
        public string GetStatus(bool reload)
        {
            if (reload)
                List();
            return m_status;
        }

        /// <summary>
        /// Caption is changed before the native call, so it changes even when the call returns
        /// false. For example, Host "srv" and UserName "bob" give "srv(bob)".
        /// </summary>
        public bool SetAccount(Account account)
        {
            Caption = account.Host + "(" + account.UserName + ")";
            return ServerSetAccountW(PtrFolder, account);
        }

        /// <summary>
        /// result starts as nulls, one slot per destination. On success it is replaced by the lines
        /// of the native result text, so its length then follows that text rather than
        /// dests.Length.
        /// </summary>
        public bool sendFax(string tiffile, SendDest[] dests, SendOption option, out string[] result)
        {
            result = new string[dests.Length];
            RESULT_STRING rs = new RESULT_STRING(MAX_RESULT);
            bool ret = ServerSendFaxW(PtrFolder, tiffile, dests, dests.Length, option, ref rs);
            if (ret)
                result = rs.buffer.Split(new char[] { '\n' });
            return ret;
        }

        public bool ControlModem(string modem, EMODEMACTION action)
        {
            return ServerControlModemW(PtrFolder, modem, (int)action);
        }

        public bool ManualSendJob(string job)
        {
            return ServerManulSendJobW(PtrFolder, job);
        }
    }
}
