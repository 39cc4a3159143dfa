/*
 * Keeps a server's configuration as tag, name and value strings and exposes them as typed
 * properties. List clears two in-memory tables and calls the native ConfigListW, which hands
 * entries one at a time to CBConfigData. Names that start with one of the multikeys prefixes are
 * collected into per-key lists; every other entry goes into a single-value table keyed "tag_name".
 * Global properties under tag "g" and the per-port properties in FolderConfigPort read and write
 * those tables through GetParam and SetParam. Nothing reaches the server until Save flattens both
 * tables into parallel arrays for ConfigSaveW, so call List first and Save after editing.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace RALDALIA
{
    /// <summary>
    /// Configuration folder of a FolderServer. Its state is the two tables below, filled by List
    /// and written back by Save.
    /// </summary>
    public class FolderConfig : FolderData
    {
        /// <summary>
        /// Scalar entries keyed "tag_name", for example "g_MAILENABLE" or "M0_FAXNumber". Each key
        /// holds exactly one string.
        /// </summary>
        Dictionary<string, string> m_singleparams;
        /// <summary>
        /// List-valued entries keyed "tag_name". The list order is the order the entries arrived
        /// in. The numeric suffix from the native name is not kept and is regenerated by Save.
        /// </summary>
        Dictionary<string, ArrayList> m_multiparams;
        /// <summary>
        /// Per-port view created by List after a successful load. It stays null until then.
        /// </summary>
        public FolderConfigPorts Ports;

        /// <summary>
        /// Enumerates the configuration behind pconfig and calls cbfn once per entry with a pointer
        /// to a CONFIG_DATA. The return value is the success flag that List passes on.
        /// </summary>
        [DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ConfigListW(IntPtr pconfig, CBConfigDataW cbfn);

        /// <summary>
        /// Starts with empty tables. Properties return defaults ("" , 0 or false) until List has
        /// loaded data.
        /// </summary>
        public FolderConfig(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, FaxFolder.ETYPE.SERVER_CONFIG, "参数配置")
        {
            m_singleparams = new Dictionary<string, string>();
            m_multiparams = new Dictionary<string, ArrayList>();
        }

        /// <summary>
        /// Second field of a recvctrls value. It selects which list ("g_cidnumber", "g_csid" and so
        /// on) the entry is filed under.
        /// </summary>
        static string[] recvctrlssub = { "cidnumber", "cidname", "csid", "reject" };
        /// <summary>
        /// First field of a destctrls value. It selects which list ("g_number-user" and so on) the
        /// entry is filed under.
        /// </summary>
        static string[] destctrlssub = { "number-user", "number-port", "user-port", "number-passwd" };
        /// <summary>
        /// Name prefixes that mark list-valued entries. None is a prefix of another, so the
        /// matching order in CBConfigData does not matter.
        /// </summary>
        static string[] multikeys = { "ModemGroup", "destctrls", "recvctrls", "passctrls", "EventOutput" };
        /// <summary>
        /// Files one list-valued entry. destctrls and recvctrls values are split by their sub-kind
        /// into separate lists. Any other name is appended under "tag_name". Save reverses each of
        /// these encodings.
        /// </summary>
        void SetMultiValue(string tag, string name, string value)
        {
            string[] words;
            int i;
            ArrayList array;
            string key;
            if (name == "destctrls")
            {
                words = new string[2];
                // Splits at the first ':' only. "number-user:123:alice" gives sub-kind
                // "number-user" and payload "123:alice". A value with no ':' makes ParseLine
                // throw.
                ParseLine(value, ':', out words[0], out words[1]);
                // A sub-kind not listed in destctrlssub matches nothing, and the entry is silently
                // dropped.
                for (i = 0; i < destctrlssub.Length; i++)
                {
                    if (words[0] == destctrlssub[i])
                    {
                        // Key is built from the sub-kind rather than from "destctrls", e.g.
                        // "g_number-user". The typed properties such as Number2User read that key.
                        key = tag + "_" + words[0];
                        // The first value for a key creates its list. Later values append, so
                        // their order follows the order the native side reported them.
                        if (!m_multiparams.TryGetValue(key, out array))
                        {
                            array = new ArrayList();
                            array.Add(words[1]);
                            m_multiparams.Add(key, array);
                        }
                        else
                        {
                            array.Add(words[1]);
                        }
                        break;
                    }
                }
            }
            else if (name == "recvctrls")
            {
                // Split into at most three parts, so any further ':' stays in the third field.
                // "123:cidnumber:alice" gives "123", "cidnumber" and "alice". Fewer than two
                // colons makes the later indexing throw IndexOutOfRangeException.
                words = value.Split(new char[] { ':' }, 3);
                for (i = 0; i < recvctrlssub.Length; i++)
                {
                    // Here the sub-kind is the middle field. Values whose middle field is not in
                    // recvctrlssub are dropped.
                    if (words[1] == recvctrlssub[i])
                    {
                        key = tag + "_" + words[1];
                        if (!m_multiparams.TryGetValue(key, out array))
                        {
                            array = new ArrayList();
                            // Stores the outer fields without the sub-kind, e.g. "123:alice". This
                            // is the number:user shape that CIDNUMBER_DATA and the similar structs
                            // parse.
                            array.Add(words[0] + ":" + words[2]);
                            m_multiparams.Add(key, array);
                        }
                        else
                        {
                            array.Add(words[0] + ":" + words[2]);
                        }
                        break;
                    }
                }
            }
            else
            {
                // ModemGroup, passctrls and EventOutput are stored unchanged under "tag_" plus the
                // bare prefix, e.g. "g_ModemGroup".
                key = tag + "_" + name;
                if (!m_multiparams.TryGetValue(key, out array))
                {
                    array = new ArrayList();
                    array.Add(value);
                    m_multiparams.Add(key, array);
                }
                else
                {
                    array.Add(value);
                }
            }
        }

        /// <summary>
        /// Native layout of one entry: three pointers to UTF-16 strings in this order. Marshalling
        /// copies them into managed strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CONFIG_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string tag;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string value;
        }
        /// <summary>
        /// Callback signature matching what ConfigListW invokes. It receives a pointer to a
        /// CONFIG_DATA.
        /// </summary>
        private delegate void CBConfigDataW(IntPtr data);
        /// <summary>
        /// Receives one native entry and routes it to the list table or the scalar table.
        /// </summary>
        private void CBConfigData(IntPtr pdata)
        {
            // Copies the native struct into managed strings. pdata is only read here and is not
            // kept.
            CONFIG_DATA data = (CONFIG_DATA)Marshal.PtrToStructure(pdata, typeof(CONFIG_DATA));
            int i;
            for (i = 0; i < multikeys.Length; i++)
            {
                // The underscore in the prefix is required, so a name exactly equal to
                // "ModemGroup" does not count as list-valued. "ModemGroup_3" does.
                if (data.name.StartsWith(multikeys[i] + "_"))
                {
                    // Passes the bare prefix, not the full name, so the numeric suffix such as
                    // "_3" is discarded here.
                    SetMultiValue(data.tag, multikeys[i], data.value);
                    break;
                }
            }
            // The loop ran to the end without a break, meaning no list prefix matched.
            if (i == multikeys.Length)
            {
                string key = data.tag + "_" + data.name;
                string value = data.value;
                // Dictionary.Add throws ArgumentException if the same tag and name arrive twice
                // within one List call.
                m_singleparams.Add(key, value);
            }
        }

        /// <summary>
        /// Writes count entries, where entry k is made of scopes[k], names[k] and values[k]. The
        /// three arrays must be parallel and equally long.
        /// </summary>
        [DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ConfigSaveW(IntPtr pconfig, string[] scopes, string[] names, string[] values, int count);
        /// <summary>
        /// Reloads the tables from the server and rebuilds Ports. Any unsaved edits made through
        /// the properties are lost.
        /// </summary>
        public bool List()
        {
            // Clearing first is needed because CBConfigData uses Add, which would fail on keys
            // left over from an earlier load.
            m_singleparams.Clear();
            m_multiparams.Clear();
            // The delegate is passed straight to native code. Entries arrive through CBConfigData
            // while this call runs.
            bool rc = ConfigListW(this.PtrFolder, new FolderConfig.CBConfigDataW(this.CBConfigData));
            // On failure Ports keeps its previous value, and the tables may hold whatever entries
            // arrived before the failure.
            if (rc)
            {
                Ports = new FolderConfigPorts(this);
            }
            return rc;
        }
        /// <summary>
        /// Flattens both tables into three parallel arrays and sends them with ConfigSaveW.
        /// List-valued entries are renumbered from zero on each save. The return value is the
        /// native result.
        /// </summary>
        public bool Save()
        {
            int i, j, k;
            int keycnt;
            string[] keys;
            string[] names;
            string[] values;
            // Array size is the number of scalars plus the total item count of every list. Each
            // item becomes exactly one output entry, so k ends at keycnt.
            keycnt = m_singleparams.Count;
            foreach (KeyValuePair<string, ArrayList> kv in m_multiparams)
            {
                ArrayList array = kv.Value;
                keycnt += array.Count;
            }
            keys = new string[keycnt];
            names = new string[keycnt];
            values = new string[keycnt];
            k = 0;
            foreach (KeyValuePair<string, string> kv in m_singleparams)
            {
                // Splits "g_MAILENABLE" into scope "g" and name "MAILENABLE". The name keeps any
                // further underscores, as ParseLine rejoins them.
                ParseLine(kv.Key, '_', out keys[k], out names[k]);
                values[k] = kv.Value;
                k++;
            }
            // i numbers destctrls entries and j numbers recvctrls entries. Both run across all
            // sub-kinds, so two "g_number-user" items and one "g_user-port" item become
            // destctrls_0, destctrls_1 and destctrls_2, in dictionary order.
            i = 0;
            j = 0;
            foreach (KeyValuePair<string, ArrayList> kv in m_multiparams)
            {
                ArrayList array = kv.Value;
                Boolean bDone = false;
                for (int t = 0; t < destctrlssub.Length; t++)
                {
                    // Only tag "g" is reassembled into destctrls form. A key such as
                    // "x0_number-user" falls through to the generic path below.
                    if (kv.Key == ("g_" + destctrlssub[t]))
                    {
                        for (int u = 0; u < array.Count; u++)
                        {
                            keys[k] = "g";
                            names[k] = "destctrls_" + i;
                            // Rebuilds the original shape: "123:alice" under "g_number-user"
                            // becomes destctrls_N = "number-user:123:alice".
                            values[k] = destctrlssub[t] + ":" + array[u];
                            k++;
                            i++;
                        }
                        bDone = true;
                        break;
                    }
                }
                // Skips the recvctrls test and the generic path once the key has been written as
                // destctrls.
                if (bDone == true)
                {
                    continue;
                }
                for (int t = 0; t < recvctrlssub.Length; t++)
                {
                    if (kv.Key == ("g_" + recvctrlssub[t]))
                    {
                        for (int u = 0; u < array.Count; u++)
                        {
                            keys[k] = "g";
                            names[k] = "recvctrls_" + j;
                            // Split into two parts at the first ':', so "123:alice" gives "123"
                            // and "alice", and any later ':' stays in the second part. An item
                            // without ':' would throw here.
                            string[] words = ((string)array[u]).Split(new char[] { ':' }, 2);
                            // Puts the sub-kind back in the middle. "123:alice" under
                            // "g_cidnumber" becomes recvctrls_N = "123:cidnumber:alice", the form
                            // SetMultiValue split.
                            values[k] = words[0] + ":" + recvctrlssub[t] + ":" + words[1];
                            k++;
                            j++;
                        }
                        bDone = true;
                        break;
                    }
                }
                if (bDone == true)
                {
                    continue;
                }
                string key = kv.Key;
                string scope;
                // "g_ModemGroup" becomes scope "g" and name "ModemGroup". The items are then
                // written as ModemGroup_0, ModemGroup_1 and so on.
                ParseLine(key, '_', out scope, out key);
                for (int t = 0; t < array.Count; t++)
                {
                    keys[k] = scope;
                    // The suffix restarts at 0 for each key. It follows list order, not the
                    // suffixes read by List.
                    names[k] = key + "_" + t;
                    values[k] = (string)array[t];
                    k++;
                }
            }
            // Every slot up to keycnt has been filled at this point, so keys.Length equals the
            // number of entries built.
            return ConfigSaveW(this.PtrFolder, keys, names, values, keys.Length);
        }

        /// <summary>
        /// Splits at the first occurrence of split. key gets the text before it and value gets
        /// everything after it, including later separators. At least one separator is required,
        /// otherwise ar[1] throws IndexOutOfRangeException.
        /// </summary>
        internal static void ParseLine(string line, char split, out string key, out string value)
        {
            int i;
            string[] ar = line.Split(split);
            key = ar[0];
            value = ar[1];
            // Rejoins the remaining pieces with the same separator. "g_a_b" with '_' gives key "g"
            // and value "a_b".
            for (i = 2; i < ar.Length; i++)
            {
                value += split + ar[i];
            }
        }
        /// <summary>
        /// A missing scalar is reported as "". A caller cannot tell it apart from a stored empty
        /// string.
        /// </summary>
        void GetParam(string tag, string name, out string value)
        {
            string key = tag + "_" + name;
            if (!m_singleparams.TryGetValue(key, out value))
            {
                value = "";
            }
        }
        /// <summary>
        /// A missing list comes back as a new empty ArrayList that is not stored in the table. A
        /// present list is the stored instance itself, so changing it changes the table.
        /// </summary>
        void GetParam(string tag, string name, out ArrayList array)
        {
            string key = tag + "_" + name;
            if (!m_multiparams.TryGetValue(key, out array))
            {
                array = new ArrayList();
            }
        }
        /// <summary>
        /// Replaces or creates a scalar. Remove on an absent key is harmless, and it keeps the
        /// following Add from throwing on an existing key.
        /// </summary>
        void SetParam(string tag, string name, string value)
        {
            string key = tag + "_" + name;
            m_singleparams.Remove(key);
            m_singleparams.Add(key, value);
        }
        /// <summary>
        /// Stores the given list instance itself. Later changes to that ArrayList by the caller
        /// also show up in Save.
        /// </summary>
        void SetParam(string tag, string name, ArrayList array)
        {
            string key = tag + "_" + name;
            m_multiparams.Remove(key);
            m_multiparams.Add(key, array);
        }
        /// <summary>
        /// True only when the stored text equals truestr exactly. A missing value, falsestr or any
        /// other text all read as false. falsestr is not used when reading.
        /// </summary>
        internal bool GetParamBool(string tag, string name, string truestr, string falsestr)
        {
            string val;
            GetParam(tag, name, out val);
            return val == truestr;
        }
        /// <summary>
        /// Writes truestr or falsestr, so a round trip through this pair always leaves one of those
        /// two strings.
        /// </summary>
        internal void SetParamBool(string tag, string name, bool value, string truestr, string falsestr)
        {
            SetParam(tag, name, value ? truestr : falsestr);
        }
        internal string GetParamStr(string tag, string name)
        {
            string val;
            GetParam(tag, name, out val);
            return val;
        }
        internal void SetParamStr(string tag, string name, string value)
        {
            SetParam(tag, name, value);
        }
        /// <summary>
        /// A missing or empty value reads as 0. Text starting with "0x" is parsed as hex, so "0x1f"
        /// gives 31. Anything else is parsed as decimal and throws FormatException if it is not a
        /// number.
        /// </summary>
        internal int GetParamInt(string tag, string name)
        {
            string val;
            GetParam(tag, name, out val);
            if (val == "")
            {
                return 0;
            }
            if (val.StartsWith("0x"))
            {
                return Convert.ToInt32(val, 16);
            }
            return Convert.ToInt32(val, 10);
        }
        /// <summary>
        /// hex selects the "0x" form that GetParamInt recognises. For example 31 is written as
        /// "0x1f" with hex, or as "31" without.
        /// </summary>
        internal void SetParamInt(string tag, string name, int value, bool hex)
        {
            if (hex)
            {
                // Convert.ToString with base 16 gives lowercase digits. A negative value comes out
                // in two's complement, so -1 is written as "0xffffffff".
                SetParam(tag, name, "0x" + Convert.ToString(value, 16));
            }
            else
            {
                SetParam(tag, name, Convert.ToString(value, 10));
            }
        }

        /// <summary>
        /// Stored texts for NotifyFaxMaster. The property exposes the position in this array.
        /// </summary>
        string[] notifys = { "none", "requeue", "done", "always" };
        /// <summary>
        /// Port counts come from the parent server, not from the configuration tables.
        /// FolderConfigPorts uses them to size and name the ports.
        /// </summary>
        public int PBXPort { get { return ((FolderServer)Parent).PBXPort; } }
        public int IPPort { get { return ((FolderServer)Parent).IPPort; } }
        public bool HasPlugin(FolderServer.EPLUGIN plugin) { return ((FolderServer)Parent).HasPlugin(plugin); }


        /// <summary>
        /// Global settings use tag "g". Each property is a thin typed wrapper around one key;
        /// MailEnable stores "yes" or "no".
        /// </summary>
        public bool MailEnable { get { return GetParamBool("g", "MAILENABLE", "yes", "no"); } set { SetParamBool("g", "MAILENABLE", value, "yes", "no"); } }
        public string AccountServer { get { return GetParamStr("g", "AccountServer"); } set { SetParamStr("g", "AccountServer", value); } }
        public int AccountPort { get { return GetParamInt("g", "AccountPort"); } set { SetParamInt("g", "AccountPort", value, false); } }
        public string MailFrom { get { return GetParamStr("g", "MAILFROM"); } set { SetParamStr("g", "MAILFROM", value); } }
        public string MailSMTP { get { return GetParamStr("g", "MAILSMTP"); } set { SetParamStr("g", "MAILSMTP", value); } }
        public string SMTPUser { get { return GetParamStr("g", "SMTPUSER"); } set { SetParamStr("g", "SMTPUSER", value); } }
        public string SMTPPassword { get { return GetParamStr("g", "SMTPPASSWORD"); } set { SetParamStr("g", "SMTPPASSWORD", value); } }
        /// <summary>
        /// Maps the stored text to its index in notifys. The match ignores case in the current
        /// culture. Unknown or missing text reads as 0, which is "none".
        /// </summary>
        public int NotifyFaxMaster
        {
            get
            {
                string str = GetParamStr("g", "NOTIFY_FAXMASTER");
                for (int i = 0; i < notifys.Length; i++)
                {
                    if (notifys[i].Equals(str, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return i;
                    }
                }
                return 0;
            }
            set
            {
                int tmp = value;
                // Out-of-range indexes are written as notifys[0] instead of throwing, so setting 7
                // stores "none".
                if (tmp < 0 || tmp >= notifys.Length)
                {
                    tmp = 0;
                }
                SetParamStr("g", "NOTIFY_FAXMASTER", notifys[tmp]);
            }
        }
        /// <summary>
        /// ArchiveDay and ArchiveMethod are stored as decimal text. A hex "0x" value in the table
        /// still reads correctly through GetParamInt.
        /// </summary>
        public int ArchiveDay { get { return GetParamInt("g", "ARCHIVEDAY"); } set { SetParamInt("g", "ARCHIVEDAY", value, false); } }
        public int ArchiveMethod { get { return GetParamInt("g", "ARCHIVEMETHOD"); } set { SetParamInt("g", "ARCHIVEMETHOD", value, false); } }
        public string ArchiveTFTP { get { return GetParamStr("g", "ARCHIVETFTP"); } set { SetParamStr("g", "ARCHIVETFTP", value); } }
        public string ArchiveTFTPDir { get { return GetParamStr("g", "ARCHIVETFTPDIR"); } set { SetParamStr("g", "ARCHIVETFTPDIR", value); } }
        public string ArchiveFTP { get { return GetParamStr("g", "ARCHIVEFTP"); } set { SetParamStr("g", "ARCHIVEFTP", value); } }
        public string ArchiveFTPUser { get { return GetParamStr("g", "ARCHIVEFTPUSER"); } set { SetParamStr("g", "ARCHIVEFTPUSER", value); } }
        public string ArchiveFTPPassword { get { return GetParamStr("g", "ARCHIVEFTPPASSWORD"); } set { SetParamStr("g", "ARCHIVEFTPPASSWORD", value); } }
        public string ArchiveFTPDir { get { return GetParamStr("g", "ARCHIVEFTPDIR"); } set { SetParamStr("g", "ARCHIVEFTPDIR", value); } }
        /// <summary>
        /// Space-separated list supplied by the configuration. A missing value yields a single
        /// empty element, not an empty array.
        /// </summary>
        public string[] FaxCapLang { get { return GetParamStr("g", "FAXCAPLANG").Split(' '); } }
        /// <summary>
        /// Index of LANG within FaxCapLang. If LANG is not in the list it reads as 0, which cannot
        /// be told apart from the first language.
        /// </summary>
        public int Lang
        {
            get
            {
                string str = GetParamStr("g", "LANG");
                string[] langs = FaxCapLang;
                for (int i = 0; i < langs.Length; i++)
                {
                    if (langs[i] == str)
                    {
                        return i;
                    }
                }
                return 0;
            }
            set
            {
                // The index must be within FaxCapLang, otherwise IndexOutOfRangeException is
                // thrown. The array is re-read from the table on every access.
                string lang = FaxCapLang[value];
                SetParamStr("g", "LANG", lang);
            }
        }
        /// <summary>
        /// Stored TIMEZONE values. Position i here pairs with the label TimeZones[i], so both
        /// arrays must keep the same length and order.
        /// </summary>
        static int[] iTimeZones =
        {
            0,60,120,180,240,300,360,420,480,540,600,660,720,780,840,900,930,960,990,1020,1050,1065,1080,1110,1140,1200,1260,1290,1320,1380,1440,1500
        };
        /// <summary>
        /// Display labels for the time zone choice. The TimeZone property uses indexes into this
        /// array and into iTimeZones.
        /// </summary>
        public static string[] TimeZones =
        {
       "(GMT-12:00)埃尼威托克，夸贾林岛", 
       "(GMT-11:00)中途岛，萨摩亚群岛", 
       "(GMT-10:00)夏威夷", 
       "(GMT-09:00)阿拉斯加", 
       "(GMT-08:00)太平洋时间（美国和加拿大)；蒂华", 
       "(GMT-07:00)山地时间（美国和加拿大)；亚利桑那",
       "(GMT-06:00)中部时间（美国和加拿大)；中美洲，墨西哥城",
       "(GMT-05:00)东部时间（美国和加拿大)；波哥达，利马",
       "(GMT-04:00)大西洋时间（加拿大)；加拉加斯，圣地亚哥",
       "(GMT-03:00)巴西利亚，布宜诺斯艾利斯，乔治敦，格陵兰",
       "(GMT-02:00)中大西洋",
       "(GMT-01:00)佛得角群岛，亚速尔群岛",
       "(GMT)格林威治平时；都柏林，爱丁堡，伦敦，里斯本", 
       "(GMT+01:00)阿姆斯特丹，柏林，罗马，斯得哥尔摩，巴黎",
       "(GMT+02:00)开罗，雅典，伊斯坦布尔，明斯克，耶路撒冷",
       "(GMT+03:00)巴格达，科威特，利雅得，莫斯科，圣彼得堡",
       "(GMT+03:30)德黑兰",
       "(GMT+04:00)阿布扎比，马斯喀特，巴库，第比利斯，埃里温",
       "(GMT+04:30)喀布尔",
       "(GMT+05:00)叶卡捷林堡，伊斯兰堡，卡拉奇，塔什干",
       "(GMT+05:30)马德拉斯，加尔各答，孟买，新德里",
       "(GMT+05:45)加德满都",
       "(GMT+06:00)阿拉木图，新西伯利亚，阿斯塔纳，达卡",
       "(GMT+06:30)仰光",
       "(GMT+07:00)曼谷，雅加达，河内",
       "(GMT+08:00)北京，重庆，乌鲁木齐，香港特别行政区，台北",
       "(GMT+09:00)东京，大坂，札幌，汉城，雅库茨克",
       "(GMT+09:30)达尔文，阿德莱德",
       "(GMT+10:00)布里斯班，关岛，堪培拉，墨尔本，悉尼",
       "(GMT+11:00)马加丹，索罗门群岛，新喀里多尼亚",
       "(GMT+12:00)富士，勘察加半岛，马绍尔群岛，惠灵顿",
       "(GMT+13:00)努库阿洛法"
        };
        /// <summary>
        /// Looks up the stored integer in iTimeZones and returns its position. A value not in the
        /// table, or a missing one, reads as 0, the first entry.
        /// </summary>
        public int TimeZone
        {
            get
            {
                int i;
                int time = GetParamInt("g", "TIMEZONE");
                for (i = 0; i < iTimeZones.Length; i++)
                {
                    if (time == iTimeZones[i])
                    {
                        return i;
                    }
                }
                return 0;
            }
            set
            {
                // Writes the table value for the given index as decimal. An index outside
                // iTimeZones throws IndexOutOfRangeException.
                SetParamInt("g", "TIMEZONE", iTimeZones[value], false);
            }
        }
        public bool TimeServerEnable { get { return GetParamBool("g", "TIMESRVENABLE", "yes", "no"); } set { SetParamBool("g", "TIMESRVENABLE", value, "yes", "no"); } }
        public string TimeServer1 { get { return GetParamStr("g", "TIMESERVER1"); } set { SetParamStr("g", "TIMESERVER1", value); } }
        public string TimeServer2 { get { return GetParamStr("g", "TIMESERVER2"); } set { SetParamStr("g", "TIMESERVER2", value); } }
        public string Time { get { return GetParamStr("g", "time"); } set { SetParamStr("g", "time", value); } }
        /// <summary>
        /// Stored in hex form ("0x..."), unlike the other global integers.
        /// </summary>
        public int TriggerTracing { get { return GetParamInt("g", "TriggerTracing"); } set { SetParamInt("g", "TriggerTracing", value, true); } }
        /// <summary>
        /// One EventOutput item, stored as "type:address".
        /// </summary>
        public struct EVENT_DATA
        {
            public string type;
            public string address;
            /// <summary>
            /// Splits at the first ':' only, so an address containing ':' stays whole. A line with
            /// no ':' throws.
            /// </summary>
            internal EVENT_DATA(string line)
            {
                ParseLine(line, ':', out type, out address);
            }
            public EVENT_DATA(string type, string address)
            {
                this.type = type;
                this.address = address;
            }
            /// <summary>
            /// Produces the same "type:address" form the line constructor parses, so items
            /// round-trip.
            /// </summary>
            public override string ToString()
            {
                return type + ":" + address;
            }
        }
        /// <summary>
        /// Each read builds a new list from "g_EventOutput". Changing the returned list has no
        /// effect until it is assigned back through the setter.
        /// </summary>
        public List<EVENT_DATA> EventOutput
        {
            get
            {
                List<EVENT_DATA> im = new List<EVENT_DATA>();
                ArrayList l;
                GetParam("g", "EventOutput", out l);
                for (int i = 0; i < l.Count; i++)
                {
                    im.Add(new EVENT_DATA((string)l[i]));
                }
                return im;
            }
            // Replaces the whole stored list with the items' text forms. Save writes them as
            // EventOutput_0, EventOutput_1 and so on.
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "EventOutput", l);
            }
        }
        public string HostName { get { return GetParamStr("g", "HOSTNAME"); } set { SetParamStr("g", "HOSTNAME", value); } }
        public string EthIP { get { return GetParamStr("g", "ETHIP"); } set { SetParamStr("g", "ETHIP", value); } }
        public string EthMask { get { return GetParamStr("g", "ETHMASK"); } set { SetParamStr("g", "ETHMASK", value); } }
        public string EthBroadCast { get { return GetParamStr("g", "ETHBROADCAST"); } set { SetParamStr("g", "ETHBROADCAST", value); } }
        public string EthGateway { get { return GetParamStr("g", "ETHGATEWAY"); } set { SetParamStr("g", "ETHGATEWAY", value); } }
        public string EthNameServer1 { get { return GetParamStr("g", "ETHNAMESERVER1"); } set { SetParamStr("g", "ETHNAMESERVER1", value); } }
        public string EthNameServer2 { get { return GetParamStr("g", "ETHNAMESERVER2"); } set { SetParamStr("g", "ETHNAMESERVER2", value); } }
        
        public int ControlPort { get { return GetParamInt("g", "ControlPort"); } set { SetParamInt("g", "ControlPort", value, false); } }
        public int DataPortBegin { get { return GetParamInt("g", "DataPortBegin"); } set { SetParamInt("g", "DataPortBegin", value, false); } }
        public int DataPortEnd { get { return GetParamInt("g", "DataPortEnd"); } set { SetParamInt("g", "DataPortEnd", value, false); } }
        public int HttpPort { get { return GetParamInt("g", "HttpPort"); } set { SetParamInt("g", "HttpPort", value, false); } }

        public string CountryCode { get { return GetParamStr("g", "CountryCode"); } set { SetParamStr("g", "CountryCode", value); } }
        public string AreaCode { get { return GetParamStr("g", "AreaCode"); } set { SetParamStr("g", "AreaCode", value); } }
        public string LongDistancePrefix { get { return GetParamStr("g", "LongDistancePrefix"); } set { SetParamStr("g", "LongDistancePrefix", value); } }
        public string InternationalPrefix { get { return GetParamStr("g", "InternationalPrefix"); } set { SetParamStr("g", "InternationalPrefix", value); } }

        public string PhoneLen { get { return GetParamStr("g", "PHONELEN"); } set { SetParamStr("g", "PHONELEN", value); } }
        /// <summary>
        /// One "g_user-port" item, "user:port". These items come from destctrls entries of sub-kind
        /// user-port.
        /// </summary>
        public struct USER2PORT_DATA
        {
            public string user;
            public string port;
            internal USER2PORT_DATA(string line)
            {
                ParseLine(line, ':', out user, out port);
            }
            public USER2PORT_DATA(string user, string port)
            {
                this.user = user;
                this.port = port;
            }
            public override string ToString()
            {
                return user + ":" + port;
            }
        }

        /// <summary>
        /// Reads and replaces the "g_user-port" list. Save writes it back as destctrls entries
        /// prefixed "user-port:".
        /// </summary>
        public List<USER2PORT_DATA> User2Port
        {
            get
            {
                List<USER2PORT_DATA> im = new List<USER2PORT_DATA>();
                ArrayList ar;
                GetParam("g", "user-port", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new USER2PORT_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "user-port", l);
            }
        }
        /// <summary>
        /// One "g_number-port" item, "number:port", split at the first ':'.
        /// </summary>
        public struct NUMBER2PORT_DATA
        {
            public string number;
            public string port;
            internal NUMBER2PORT_DATA(string line)
            {
                ParseLine(line, ':', out number, out port);
            }
            public NUMBER2PORT_DATA(string number, string port)
            {
                this.number = number;
                this.port = port;
            }
            public override string ToString()
            {
                return number + ":" + port;
            }
        }

        /// <summary>
        /// Copy of the number-port destctrls items. Assign a list to the property to change them.
        /// </summary>
        public List<NUMBER2PORT_DATA> Number2Port
        {
            get
            {
                List<NUMBER2PORT_DATA> im = new List<NUMBER2PORT_DATA>();
                ArrayList ar;
                GetParam("g", "number-port", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new NUMBER2PORT_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "number-port", l);
            }
        }
        /// <summary>
        /// One "g_number-user" item, "number:user", split at the first ':'.
        /// </summary>
        public struct NUMBER2USER_DATA
        {
            public string number;
            public string user;
            internal NUMBER2USER_DATA(string line)
            {
                ParseLine(line, ':', out number, out user);
            }
            public NUMBER2USER_DATA(string number, string user)
            {
                this.number = number;
                this.user = user;
            }
            public override string ToString()
            {
                return number + ":" + user;
            }
        }

        /// <summary>
        /// Copy of the number-user destctrls items. Assign a list to the property to change them.
        /// </summary>
        public List<NUMBER2USER_DATA> Number2User
        {
            get
            {
                List<NUMBER2USER_DATA> im = new List<NUMBER2USER_DATA>();
                ArrayList ar;
                GetParam("g", "number-user", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new NUMBER2USER_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "number-user", l);
            }
        }
        /// <summary>
        /// One ModemGroup item, stored as "name:value" and split at the first ':'.
        /// </summary>
        public struct MODEMGROUP_DATA
        {
            public string name;
            public string value;
            internal MODEMGROUP_DATA(string line)
            {
                ParseLine(line, ':', out name, out value);
            }
            public MODEMGROUP_DATA(string name, string value)
            {
                this.name = name;
                this.value = value;
            }
            public override string ToString()
            {
                return name + ":" + value;
            }
        }

        /// <summary>
        /// Copy of "g_ModemGroup". Save writes it back as ModemGroup_0 and so on under tag "g".
        /// </summary>
        public List<MODEMGROUP_DATA> ModemGroup
        {
            get
            {
                List<MODEMGROUP_DATA> im = new List<MODEMGROUP_DATA>();
                ArrayList ar;
                GetParam("g", "ModemGroup", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new MODEMGROUP_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "ModemGroup", l);
            }
        }
        public int IPRoutePort { get { return GetParamInt("g", "IPRoutePort"); } set { SetParamInt("g", "IPRoutePort", value, false); } }
        public int IPIgnoreMaxDials { get { return GetParamInt("g", "IPIgnoreMaxDials"); } set { SetParamInt("g", "IPIgnoreMaxDials", value, false); } }
        /// <summary>
        /// Space-separated choices; missing text yields one empty element. There is no setter.
        /// </summary>
        public string[] SendRouteCap { get { return GetParamStr("g", "SendRouteCap").Split(' '); } }
        public string SendRoute { get { return GetParamStr("g", "SendRoute"); } set { SetParamStr("g", "SendRoute", value); } }
        public bool IPIgnoreDialRight { get { return GetParamBool("g", "IPIgnoreDialRight", "yes", "no"); } set { SetParamBool("g", "IPIgnoreDialRight", value, "yes", "no"); } }

        /// <summary>
        /// One "g_cidnumber" item, "cidnumber:user". It comes from recvctrls entries whose middle
        /// field is cidnumber.
        /// </summary>
        public struct CIDNUMBER_DATA
        {
            public string cidnumber;
            public string user;
            internal CIDNUMBER_DATA(string line)
            {
                ParseLine(line, ':', out cidnumber, out user);
            }
            public CIDNUMBER_DATA(string cidnumber, string user)
            {
                this.cidnumber = cidnumber;
                this.user = user;
            }
            public override string ToString()
            {
                return cidnumber + ":" + user;
            }
        }
        /// <summary>
        /// Copy of the cidnumber list. Save writes each item back as a recvctrls entry
        /// "cidnumber-value:cidnumber:user".
        /// </summary>
        public List<CIDNUMBER_DATA> CIDNumber
        {
            get
            {
                List<CIDNUMBER_DATA> im = new List<CIDNUMBER_DATA>();
                ArrayList ar;
                GetParam("g", "cidnumber", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new CIDNUMBER_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "cidnumber", l);
            }
        }

        /// <summary>
        /// One "g_cidname" item, "cidname:user", from recvctrls entries of sub-kind cidname.
        /// </summary>
        public struct CIDNAME_DATA
        {
            public string cidname;
            public string user;
            internal CIDNAME_DATA(string line)
            {
                ParseLine(line, ':', out cidname, out user);
            }
            public CIDNAME_DATA(string cidname, string user)
            {
                this.cidname = cidname;
                this.user = user;
            }
            public override string ToString()
            {
                return cidname + ":" + user;
            }
        }
        /// <summary>
        /// Copy of the cidname list. Assign to the property to replace it.
        /// </summary>
        public List<CIDNAME_DATA> CIDName
        {
            get
            {
                List<CIDNAME_DATA> im = new List<CIDNAME_DATA>();
                ArrayList ar;
                GetParam("g", "cidname", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new CIDNAME_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "cidname", l);
            }
        }
        /// <summary>
        /// One "g_csid" item, "csid:user", from recvctrls entries of sub-kind csid.
        /// </summary>
        public struct CSID_DATA
        {
            public string csid;
            public string user;
            internal CSID_DATA(string line)
            {
                ParseLine(line, ':', out csid, out user);
            }
            public CSID_DATA(string csid, string user)
            {
                this.csid = csid;
                this.user = user;
            }
            public override string ToString()
            {
                return csid + ":" + user;
            }
        }

        /// <summary>
        /// Copy of the csid list. Assign to the property to replace it.
        /// </summary>
        public List<CSID_DATA> CSID
        {
            get
            {
                List<CSID_DATA> im = new List<CSID_DATA>();
                ArrayList ar;
                GetParam("g", "csid", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new CSID_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "csid", l);
            }
        }

        /// <summary>
        /// One "g_number-passwd" item, "number:password", from destctrls entries of that sub-kind.
        /// </summary>
        public struct NUMBER2PASS_DATA
        {
            public string number;
            public string password;
            internal NUMBER2PASS_DATA(string line)
            {
                ParseLine(line, ':', out number, out password);
            }
            public NUMBER2PASS_DATA(string number, string password)
            {
                this.number = number;
                this.password = password;
            }
            public override string ToString()
            {
                return number + ":" + password;
            }
        }

        /// <summary>
        /// Copy of the number-passwd list. Assign to the property to replace it.
        /// </summary>
        public List<NUMBER2PASS_DATA> Number2Passwd
        {
            get
            {
                List<NUMBER2PASS_DATA> im = new List<NUMBER2PASS_DATA>();
                ArrayList ar;
                GetParam("g", "number-passwd", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new NUMBER2PASS_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "number-passwd", l);
            }
        }
        /// <summary>
        /// Unlike the typed lists, this returns the stored ArrayList itself when present. Editing
        /// it changes what Save writes. When the key is absent the returned list is detached until
        /// assigned back.
        /// </summary>
        public ArrayList PassCtrls
        {
            get
            {
                ArrayList im;
                GetParam("g", "passctrls", out im);
                return im;
            }
            set
            {
                SetParam("g", "passctrls", value);
            }
        }
        /// <summary>
        /// One "g_reject" item, "number:memo", from recvctrls entries of sub-kind reject.
        /// </summary>
        public struct REJECT_DATA
        {
            public string number;
            public string memo;
            internal REJECT_DATA(string line)
            {
                ParseLine(line, ':', out number, out memo);
            }
            public REJECT_DATA(string number, string memo)
            {
                this.number = number;
                this.memo = memo;
            }
            public override string ToString()
            {
                return number + ":" + memo;
            }
        }
        /// <summary>
        /// Copy of the reject list. Assign to the property to replace it.
        /// </summary>
        public List<REJECT_DATA> Reject
        {
            get
            {
                List<REJECT_DATA> im = new List<REJECT_DATA>();
                ArrayList ar;
                GetParam("g", "reject", out ar);
                for (int i = 0; i < ar.Count; i++)
                {
                    string str = (string)ar[i];
                    im.Add(new REJECT_DATA(str));
                }
                return im;
            }
            set
            {
                ArrayList l = new ArrayList();
                for (int i = 0; i < value.Count; i++)
                {
                    l.Add(value[i].ToString());
                }
                SetParam("g", "reject", l);
            }
        }
        /// <summary>
        /// View of one port. Its properties use the port name (such as "M0" or "x0") as the tag,
        /// and they read and write the owning FolderConfig's scalar table directly.
        /// </summary>
        public class FolderConfigPort
        {
            FolderConfig m_folder;
            /// <summary>
            /// Tag used for every key of this port, e.g. "M1_FAXNumber".
            /// </summary>
            public string Port { get; private set; }
            internal FolderConfigPort(FolderConfig folder, string port)
            {
                Port = port;
                m_folder = folder;
            }
            public string FaxNumber { get { return m_folder.GetParamStr(Port, "FAXNumber"); } set { m_folder.SetParamStr(Port, "FAXNumber", value); } }
            public string LocalIdentifier { get { return m_folder.GetParamStr(Port, "LocalIdentifier"); } set { m_folder.SetParamStr(Port, "LocalIdentifier", value); } }
            /// <summary>
            /// true stands for "19200" and false for "9600". Any other stored text reads as false.
            /// </summary>
            public bool ModemRate { get { return m_folder.GetParamBool(Port, "ModemRate", "19200", "9600"); } set { m_folder.SetParamBool(Port, "ModemRate", value, "19200", "9600"); } }
            public bool IgnoreDialRule { get { return m_folder.GetParamBool(Port, "IgnoreDialRule", "yes", "no"); } set { m_folder.SetParamBool(Port, "IgnoreDialRule", value, "yes", "no"); } }
            public string InternalDialPrefix { get { return m_folder.GetParamStr(Port, "InternalDialPrefix"); } set { m_folder.SetParamStr(Port, "InternalDialPrefix", value); } }
            public string ExternalDialPrefix { get { return m_folder.GetParamStr(Port, "ExternalDialPrefix"); } set { m_folder.SetParamStr(Port, "ExternalDialPrefix", value); } }
            public string LongDistanceDialPrefix { get { return m_folder.GetParamStr(Port, "LongDistanceDialPrefix"); } set { m_folder.SetParamStr(Port, "LongDistanceDialPrefix", value); } }
            public string InternationalDialPrefix { get { return m_folder.GetParamStr(Port, "InternationalDialPrefix"); } set { m_folder.SetParamStr(Port, "InternationalDialPrefix", value); } }

            public string ModemRegServer { get { return m_folder.GetParamStr(Port, "ModemRegServer"); } set { m_folder.SetParamStr(Port, "ModemRegServer", value); } }
            public string ModemRegDomain { get { return m_folder.GetParamStr(Port, "ModemRegDomain"); } set { m_folder.SetParamStr(Port, "ModemRegDomain", value); } }
            public string ModemRegPassword { get { return m_folder.GetParamStr(Port, "ModemRegPassword"); } set { m_folder.SetParamStr(Port, "ModemRegPassword", value); } }
            public int ModemControlPort { get { return m_folder.GetParamInt(Port, "ModemControlPort"); } set { m_folder.SetParamInt(Port, "ModemControlPort", value, false); } }
            public int ModemDataPort { get { return m_folder.GetParamInt(Port, "ModemDataPort"); } set { m_folder.SetParamInt(Port, "ModemDataPort", value, false); } }
            /// <summary>
            /// Stored texts for ModemNatType. The property exposes the position in this array.
            /// </summary>
            public static string[] nattypes = { "direct", "static", "upnp" };
            /// <summary>
            /// Unknown or missing text reads as 0, "direct". The setter throws
            /// IndexOutOfRangeException for an index outside nattypes.
            /// </summary>
            public int ModemNatType
            {
                get
                {
                    string val = m_folder.GetParamStr(Port, "ModemNatType");
                    for (int i = 0; i < nattypes.Length; i++)
                    {
                        if (nattypes[i] == val)
                        {
                            return i;
                        }
                    }
                    return 0;
                }
                set
                {
                    m_folder.SetParamStr(Port, "ModemNatType", nattypes[value]);
                }
            }
            public string ModemNatAddress { get { return m_folder.GetParamStr(Port, "ModemNatAddress"); } set { m_folder.SetParamStr(Port, "ModemNatAddress", value); } }
            public int ModemNatControlPort { get { return m_folder.GetParamInt(Port, "ModemNatControlPort"); } set { m_folder.SetParamInt(Port, "ModemNatControlPort", value, false); } }
            public int ModemNatDataPort { get { return m_folder.GetParamInt(Port, "ModemNatDataPort"); } set { m_folder.SetParamInt(Port, "ModemNatDataPort", value, false); } }
            public string ModemUPNPServer { get { return m_folder.GetParamStr(Port, "ModemUPNPServer"); } set { m_folder.SetParamStr(Port, "ModemUPNPServer", value); } }
            /// <summary>
            /// Stored under the key DialRotary. true writes "extern" and false writes an empty
            /// string.
            /// </summary>
            public bool DialVoice { get { return m_folder.GetParamBool(Port, "DialRotary", "extern", ""); } set { m_folder.SetParamBool(Port, "DialRotary", value, "extern", ""); } }
            public bool AnsweVoice { get { return m_folder.GetParamBool(Port, "AnswerRotary", "extern", ""); } set { m_folder.SetParamBool(Port, "AnswerRotary", value, "extern", ""); } }
            public bool AnswerVoiceRecord { get { return m_folder.GetParamBool(Port, "AnswerServiceRecord", "yes", "no"); } set { m_folder.SetParamBool(Port, "AnswerServiceRecord", value, "yes", "no"); } }
            public bool AnswerVoiceData { get { return m_folder.GetParamBool(Port, "AnswerServiceData", "yes", "no"); } set { m_folder.SetParamBool(Port, "AnswerServiceData", value, "yes", "no"); } }
            /// <summary>
            /// Exposes bit value 4 of the AnswerVoiceMode integer and leaves the other bits of the
            /// stored value as they are.
            /// </summary>
            public bool AnswerVoicePassword
            {
                get
                {
                    int val = m_folder.GetParamInt(Port, "AnswerVoiceMode");
                    // Keeps only bit value 4. A stored "0x6" gives 6 & 4 = 4, which reads as true.
                    val &= 4;
                    return val == 4;
                }
                set
                {
                    int val = m_folder.GetParamInt(Port, "AnswerVoiceMode");
                    if (value)
                    {
                        // Sets the bit. A stored "0x3" becomes 7 and is written as "0x7".
                        val |= 4;
                    }
                    else
                    {
                        // Clears bit value 4 and keeps the other low 16 bits. For example 7
                        // becomes 3.
                        val &= 0xFFFB;
                    }
                    // The mode is always written back in hex form.
                    m_folder.SetParamInt(Port, "AnswerVoiceMode", val, true);
                }
            }
            /// <summary>
            /// Single-letter flags: "R" means true and "D" false. For ModemToneCmd and
            /// ModemTonePrefix the true and false letters are the pairs shown.
            /// </summary>
            public bool ModemReadyState { get { return m_folder.GetParamBool(Port, "ModemReadyState", "R", "D"); } set { m_folder.SetParamBool(Port, "ModemReadyState", value, "R", "D"); } }
            public bool ModemToneWait { get { return m_folder.GetParamBool(Port, "ModemToneCmd", "T", ""); } set { m_folder.SetParamBool(Port, "ModemToneCmd", value, "T", ""); } }
            public bool ModemTonePrefix { get { return m_folder.GetParamBool(Port, "ModemTonePrefix", "P", "T"); } set { m_folder.SetParamBool(Port, "ModemTonePrefix", value, "P", "T"); } }
            public bool ModemManualDial { get { return m_folder.GetParamBool(Port, "ModemManualDial", "yes", "no"); } set { m_folder.SetParamBool(Port, "ModemManualDial", value, "yes", "no"); } }
            public int ModemManualWait { get { return m_folder.GetParamInt(Port, "ModemManualWait"); } set { m_folder.SetParamInt(Port, "ModemManualWait", value, false); } }
            public int JobReqBusy { get { return m_folder.GetParamInt(Port, "JobReqBusy"); } set { m_folder.SetParamInt(Port, "JobReqBusy", value, false); } }
            public int JobReqDataConn { get { return m_folder.GetParamInt(Port, "JobReqDataConn"); } set { m_folder.SetParamInt(Port, "JobReqDataConn", value, false); } }
            public int JobReqNoAnswer { get { return m_folder.GetParamInt(Port, "JobReqNoAnswer"); } set { m_folder.SetParamInt(Port, "JobReqNoAnswer", value, false); } }
            public int JobReqNoCarrier { get { return m_folder.GetParamInt(Port, "JobReqNoCarrier"); } set { m_folder.SetParamInt(Port, "JobReqNoCarrier", value, false); } }
            public int JobReqNoFCon { get { return m_folder.GetParamInt(Port, "JobReqNoFCon"); } set { m_folder.SetParamInt(Port, "JobReqNoFCon", value, false); } }
            public int JobReqOther { get { return m_folder.GetParamInt(Port, "JobReqOther"); } set { m_folder.SetParamInt(Port, "JobReqOther", value, false); } }
            public int JobReqProto { get { return m_folder.GetParamInt(Port, "JobReqProto"); } set { m_folder.SetParamInt(Port, "JobReqProto", value, false); } }
            public int ModemPriority { get { return m_folder.GetParamInt(Port, "ModemPriority"); } set { m_folder.SetParamInt(Port, "ModemPriority", value, false); } }

            public string TagLineFormat { get { return m_folder.GetParamStr(Port, "TagLineFormat"); } set { m_folder.SetParamStr(Port, "TagLineFormat", value); } }

            public string RecvFileMaster { get { return m_folder.GetParamStr(Port, "RecvFileMaster"); } set { m_folder.SetParamStr(Port, "RecvFileMaster", value); } }
            public int MaxRecvPages { get { return m_folder.GetParamInt(Port, "MaxRecvPages"); } set { m_folder.SetParamInt(Port, "MaxRecvPages", value, false); } }
            public int RingsBeforeAnswer { get { return m_folder.GetParamInt(Port, "RingsBeforeAnswer"); } set { m_folder.SetParamInt(Port, "RingsBeforeAnswer", value, false); } }
            /// <summary>
            /// true stores the fixed text "custom/passctrls" and false stores an empty string.
            /// </summary>
            public bool QualifyPWD { get { return m_folder.GetParamBool(Port, "QualifyPWD", "custom/passctrls", ""); } set { m_folder.SetParamBool(Port, "QualifyPWD", value, "custom/passctrls", ""); } }
            /// <summary>
            /// Read-only. True only when the port's ModemName equals one fixed model string.
            /// </summary>
            public bool SupportCID { get { return m_folder.GetParamStr(Port, "ModemName") == "CONEXANTV3"; } }
            public bool CIDType { get { return m_folder.GetParamBool(Port, "CIDType", "FSK", "DTMF"); } set { m_folder.SetParamBool(Port, "CIDType", value, "FSK", "DTMF"); } }
            public bool BatchRecvs { get { return m_folder.GetParamBool(Port, "BatchRecvs", "yes", "no"); } set { m_folder.SetParamBool(Port, "BatchRecvs", value, "yes", "no"); } }

            public string TailLineFormat { get { return m_folder.GetParamStr(Port, "TailLineFormat"); } set { m_folder.SetParamStr(Port, "TailLineFormat", value); } }

            /// <summary>
            /// Space-separated per-port choices. Missing text yields one empty element.
            /// </summary>
            public string[] RecvRouteCap { get { return m_folder.GetParamStr(Port, "RecvRouteCap").Split(' '); } }
            public string RecvFileRoute { get { return m_folder.GetParamStr(Port, "RecvFileRoute"); } set { m_folder.SetParamStr(Port, "RecvFileRoute", value); } }
        }
        /// <summary>
        /// Fixed set of FolderConfigPort views, built from the parent server's port counts at the
        /// time List succeeded.
        /// </summary>
        public class FolderConfigPorts
        {
            FolderConfigPort[] m_ports;
            internal FolderConfigPorts(FolderConfig folder)
            {
                int j;
                // One slot per port: PBX ports first, then IP ports. PBXPort 2 and IPPort 1 give
                // M0, M1, x0.
                m_ports = new FolderConfigPort[folder.PBXPort+folder.IPPort];
                int i = 0;
                for (j = 0; j < folder.PBXPort; j++)
                {
                    // PBX ports are named "M" plus a zero-based number, and that name is the tag
                    // their settings use.
                    m_ports[i] = new FolderConfigPort(folder, "M" + j);
                    i++;
                }
                for (j = 0; j < folder.IPPort; j++)
                {
                    // IP ports are named "x" plus a number that restarts at 0, placed after all
                    // PBX ports.
                    m_ports[i] = new FolderConfigPort(folder, "x" + j);
                    i++;
                }
            }
            /// <summary>
            /// Positional access into the combined list. An idx outside 0 to Count-1 throws
            /// IndexOutOfRangeException.
            /// </summary>
            public FolderConfigPort this[int idx]
            {
                get
                {
                    return m_ports[idx];
                }
            }
            /// <summary>
            /// Linear search by exact tag name, case-sensitive.
            /// </summary>
            public FolderConfigPort this[string port]
            {
                get
                {
                    for (int i = 0; i < m_ports.Length; i++)
                    {
                        if (m_ports[i].Port == port)
                        {
                            return m_ports[i];
                        }
                    }
                    // An unknown name returns null rather than throwing.
                    return null;
                }
            }
            /// <summary>
            /// Equals PBXPort plus IPPort as they were when this collection was built.
            /// </summary>
            public int Count { get { return m_ports.Length; } }
        }
    }
}
