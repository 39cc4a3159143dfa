/*
 * Defines four kinds of fax file. Each is a FaxFile subclass that reads its own fields from the
 * native handle by property name after the base constructor has loaded the common ones, and
 * exposes them read-only. FileFlow and FileNormal hold only strings. FileRecv stores everything as
 * text and turns its receiving flag into a bool when read. FileSend reads strings, integers, three
 * integer codes cast to its enums and two seconds counts that become local DateTime values. Every
 * field is assigned only in a constructor, so a later change on the native side is not seen by an
 * existing object.
 */
using System;


namespace RALDALIA
{
    public class FileFlow : FaxFile
    {

        private string m_FlowPostil;                  //批注信息
        private string m_FlowSender;                  //流程发送者
        private string m_FlowReceiver;                //流程接收者
        private string m_FlowSendtime;                //发送时间

        /// <summary>
        /// 通过 唯一的 指针构造类
        /// </summary>
        /// <param name="ptrFile">指针</param>
        public FileFlow(IntPtr ptrFile) : base(ptrFile)
        {
            // This runs after FaxFile's constructor has finished, so PtrFile is already set and
            // ID, Action and the owner fields are already loaded.
            GetProperty("flowpostil", out this.m_FlowPostil);
            GetProperty("flowsender", out this.m_FlowSender);
            GetProperty("flowreceiver", out this.m_FlowReceiver);
            // flowsendtime is kept as the text the native side returns; unlike the times in
            // FileSend, it is not turned into a DateTime.
            GetProperty("flowsendtime", out this.m_FlowSendtime);
        }
        //以下是该类的公共属性
        //外部程序 只要拥有 IntPtr指针 即可获取该类型HFAXFILE的 任意属性,可以方便地扩展到IPC通信获取属性
        #region 属性
        public string FlowPostil
        {
            get { return this.m_FlowPostil; }
        }

        public string FlowSender
        {
            get { return this.m_FlowSender; }
        }

        public string FlowReceiver
        {
            get { return this.m_FlowReceiver; }
        }

        public string FlowSendtime
        {
            get { return this.m_FlowSendtime; }
        }
        #endregion

    };

    public class FileNormal : FaxFile
    {

        private string m_Filename;                    //文件名
        private string m_FileSize;                    //文件大小
        private string m_ModifyTime;                  //修改时间


        /// <summary>
        /// 通过 唯一的 指针构造类
        /// </summary>
        /// <param name="ptrFile">指针</param>
        public FileNormal(IntPtr ptrFile) : base(ptrFile)
        {
            // Each name goes to the string overload of GetProperty, so size and modification time
            // stay text here and are not parsed into a number or a date.
            GetProperty("filename", out this.m_Filename);
            GetProperty("filesize", out this.m_FileSize);
            GetProperty("modifytime", out this.m_ModifyTime);
        }
        //以下是该类的公共属性
        //外部程序 只要拥有 IntPtr指针 即可获取该类型HFAXFILE的 任意属性,可以方便地扩展到IPC通信获取属性
        #region 属性
        public string FileSize
        {
            get { return this.m_FileSize; }
        }

        public string Filename
        {
            get { return this.m_Filename; }
        }

        public string ModifyTime
        {
            get { return this.m_ModifyTime; }
        }
        #endregion

    };


    public class FileRecv : FaxFile
    {

        private string m_SubAddr;            //子地址
        private string m_Filename;           //文件名
        private string m_FileSize;           //文件大小
        private string m_Rate;               //速率
        private string m_SpendTime;          //时间
        private string m_Pages;              //页数
        private string m_TSI;                //发方身份
        private string m_RecvTime;           //时间
        private string m_Receiving;          //是否在正在接收
        private string m_CIDName;            //CID
        private string m_CIDNumber;          //CID

        /// <summary>
        /// 通过 唯一的 指针构造类
        /// </summary>
        /// <param name="ptrFile">指针</param>
        public FileRecv(IntPtr ptrFile) : base(ptrFile)
        {
            GetProperty("subaddr", out this.m_SubAddr);
            GetProperty("rate", out this.m_Rate);
            GetProperty("filename", out this.m_Filename);
            GetProperty("spendtime", out this.m_SpendTime);
            // pages is read as a string here, while FileSend reads its page counts through the int
            // overload.
            GetProperty("pages", out this.m_Pages);
            GetProperty("tsi", out this.m_TSI);
            GetProperty("recvtime", out this.m_RecvTime);
            GetProperty("receiving", out this.m_Receiving);
            GetProperty("cidname", out this.m_CIDName);
            GetProperty("cidnumber", out this.m_CIDNumber);
            GetProperty("filesize", out this.m_FileSize);
        }
        //以下是该类的公共属性
        //外部程序 只要拥有 IntPtr指针 即可获取该类型HFAXFILE的 任意属性,可以方便地扩展到IPC通信获取属性
        #region 属性
        public string Filename
        {
            get { return this.m_Filename; }
        }
        public string FileSize
        {
            get { return this.m_FileSize; }
        }

        public string SubAddr
        {
            get { return this.m_SubAddr; }
        }

        public string Rate
        {
            get { return this.m_Rate; }
        }

        public string SpendTime
        {
            get { return this.m_SpendTime; }
        }


        public string Pages
        {
            get { return this.m_Pages; }
        }

        public string TSI
        {
            get { return this.m_TSI; }
        }

        public string RecvTime
        {
            get { return this.m_RecvTime; }
        }

        public bool Receiving
        {
            // This is true only when the stored text equals this exact literal. Any other text, an
            // empty string or null gives false, because string equality with null does not throw.
            get { return this.m_Receiving == "正在接收"; }
        }

        public string CIDName
        {
            get { return this.m_CIDName; }
        }
        public string CIDNumber
        {
            get { return this.m_CIDNumber; }
        }
        #endregion

    };

    public class FileSend : FaxFile
    {
        // Notification types.
        public enum ENOTIFY
        {
            /// <summary>
            /// The members take the implicit values 0 to 3 in order, and the notify code read in
            /// the constructor is cast straight to them: 0 gives NONE and 3 gives ALWAYS.
            /// Reordering the members would change that mapping.
            /// </summary>
            NONE,
            DONE,
            REQUEUE,
            ALWAYS
        }

        // Page chop handling modes.
        public enum EPAGECHOP
        {
            /// <summary>
            /// The same implicit numbering applies here, so a pageChop code of 2 becomes EPC_ALL.
            /// </summary>
            EPC_DEFAULT,
            EPC_NONE,
            EPC_ALL,
            EPC_LAST
        }


        // Job states.
        public enum ESTATE
        {
            /// <summary>
            /// The state code is cast by position, from 0 for UNDEFINED up to 8 for FAILED; a code
            /// of 5, for example, becomes READY. Inserting or reordering members would shift every
            /// later state.
            /// </summary>
            UNDEFINED,		// Undefined job
            SUSPENDED,		// Job is suspended
            PENDING,		// Passes some tests but cannot [yet] be run
            SLEEPING,		// SLEEPING [non-blocking job] (ready to run, but not now)
            BLOCKED,		// BLOCKED (both site and job are blocked)
            READY,			// READY (to send)
            ACTIVE,			// ACTIVE (passed tests, being sent now)
            DONE,			// DONE (completed)
            FAILED,			// Job is dead-dead - it will never run again
        }

        private string m_Number;             //电话号码
        private string m_SubAddr;            //子地址
        private string m_Receiver;           //接收者
        private string m_Company;            //公司
        private string m_Location;           //位置
        private string m_External;
        private string m_Passwd;             //密码
        private string m_CommID;
        private string m_JobTag;             //job tag
        private string m_MailAddr;
        private string m_FaxNumber;          //传真号码
        private string m_Sender;             //发送者
        private string m_Modem;              //Modem
        private string m_Client;
        private string m_Status;             //状态

        private int m_JobID;                    //业务ID
        private int m_GroupID;                  //组ID
        private int m_NDials;                   //拨号次数
        private int m_NPages;                   //页数
        private int m_NTries;                   //尝试次数
        private int m_TotDials;                 //总拨号次数
        private int m_TotPages;                 //总页数
        private int m_TotTries;                 //总次数
        private int m_MaxDials;                 //最大拨号次数
        private int m_MaxTries;                 //最大次数
        private ESTATE m_State;					//state of the job
        private int m_Priority;					//priority 
        private ENOTIFY m_Notify;				//notification 
        private EPAGECHOP m_PageChop;			//page chop handling flags 
        private DateTime m_SendTime;			//time to send job 
        private DateTime m_KillTime;			//time to kill job 


        public string Number
        {
            get { return this.m_Number; }
        }

        public string SubAddr
        {
            get { return this.m_SubAddr; }
        }

        public string Receiver
        {
            get { return this.m_Receiver; }
        }

        public string Company
        {
            get { return this.m_Company; }
        }

        public string Location
        {
            get { return this.m_Location; }
        }

        public string External
        {
            get { return this.m_External; }
        }

        public string Passwd
        {
            get { return this.m_Passwd; }
        }

        /// <summary>
        /// 通过 唯一的 指针构造类
        /// </summary>
        /// <param name="ptrFile">指针</param>
        public FileSend(IntPtr ptrFile) : base(ptrFile)
        {
            // This constructor reads fifteen strings, then eleven integers, then three enum codes
            // and finally two times, all from the handle the base constructor stored.
            GetProperty("number", out this.m_Number);
            GetProperty("subaddr", out this.m_SubAddr);
            GetProperty("receiver", out this.m_Receiver);
            GetProperty("company", out this.m_Company);
            GetProperty("location", out this.m_Location);
            GetProperty("external", out this.m_External);
            GetProperty("passwd", out this.m_Passwd);
            GetProperty("commid", out this.m_CommID);
            GetProperty("jobtag", out this.m_JobTag);
            GetProperty("mailaddr", out this.m_MailAddr);
            GetProperty("faxnumber", out this.m_FaxNumber);
            GetProperty("sender", out this.m_Sender);
            GetProperty("modem", out this.m_Modem);
            GetProperty("client", out this.m_Client);
            GetProperty("status", out this.m_Status);
            // The int overload of GetProperty is chosen here because these fields are int, so the
            // native getter writes directly into each field.
            GetProperty("jobid", out this.m_JobID);
            GetProperty("groupid", out this.m_GroupID);
            GetProperty("ndials", out this.m_NDials);
            GetProperty("npages", out this.m_NPages);
            GetProperty("ntries", out this.m_NTries);
            GetProperty("totdials", out this.m_TotDials);
            GetProperty("totpages", out this.m_TotPages);
            GetProperty("tottries", out this.m_TotTries);
            GetProperty("maxdials", out this.m_MaxDials);
            GetProperty("maxtries", out this.m_MaxTries);
            GetProperty("priority", out this.m_Priority);

            // A separate int is needed because an out argument has to match the parameter type
            // exactly, and an enum field cannot be passed where out int is expected.
            int itmp;
            // The cast does no range check, so a code outside the defined members is kept as an
            // undefined enum value and is not rejected.
            GetProperty("state", out itmp); this.m_State = (ESTATE)itmp;
            GetProperty("notify", out itmp); this.m_Notify = (ENOTIFY)itmp;
            GetProperty("pageChop", out itmp); this.m_PageChop = (EPAGECHOP)itmp;

            // Declaring ttmp as double picks the double overload, so each time arrives as a
            // seconds count that may include a fraction.
            double ttmp;
            TimeSpan toffSet = new System.TimeSpan();
            // This DateTime has Kind Unspecified, and adding a TimeSpan to it keeps that kind,
            // which matters for the ToLocalTime calls below.
            DateTime DTbaseTime = new DateTime(1970, 1, 1, 0, 0, 0);//轮渡时间基数
                                                                    //时间问题，依然要从POSIX的时间系统说起。

            //网上的解释是：POSIX是一套标准/规范，该规范规定Epoch（纪元/时代/起点）为（UTC）1970-01-01  
            //　　00:00:00，从（GMT）1970-01-01 08:00:00开始。
            GetProperty("sendtime", out ttmp);//因为获取的是秒数
            // A count of zero means the current local time is used instead. DateTime.Now has Kind
            // Local, so the ToLocalTime call below leaves it unchanged.
            if (ttmp == 0) this.m_SendTime = System.DateTime.Now;
            else
            {
                // TimeSpan.FromSeconds throws for NaN or for a count too large to fit in a
                // TimeSpan, and the exception then escapes the constructor.
                toffSet = TimeSpan.FromSeconds(ttmp);

                this.m_SendTime = new DateTime();
                this.m_SendTime = DTbaseTime + toffSet;
            }
            // ToLocalTime treats an Unspecified value as UTC. A count of 3600 therefore becomes
            // one hour past the base, shifted by the machine's UTC offset; in a UTC+8 zone the
            // result is nine hours past the base.
            this.m_SendTime = m_SendTime.ToLocalTime();//UTC log必须化

            // Unlike sendtime, killtime has no special case for zero: a zero count gives the base
            // instant itself, converted to local time.
            GetProperty("killtime", out ttmp);
            toffSet = TimeSpan.FromSeconds(ttmp);

            this.m_KillTime = new DateTime();
            this.m_KillTime = DTbaseTime + toffSet;
            this.m_KillTime = m_KillTime.ToLocalTime();
        }
        //以下是该类的公共属性
        //外部程序 只要拥有 IntPtr指针 即可获取该类型HFAXFILE的 任意属性,可以方便地扩展到IPC通信获取属性
        #region 属性

        public string CommID
        {
            get { return this.m_CommID; }
        }

        public string JobTag
        {
            get { return this.m_JobTag; }
        }

        public string MailAddr
        {
            get { return this.m_MailAddr; }
        }

        public string FaxNumber
        {
            get { return this.m_FaxNumber; }
        }

        public string Sender
        {
            get { return this.m_Sender; }
        }

        public string Modem
        {
            get { return this.m_Modem; }
        }

        public string Client
        {
            get { return this.m_Client; }
        }

        public string Status
        {
            get { return this.m_Status; }
        }

        public int JobID
        {
            get { return this.m_JobID; }
        }

        public int GroupID
        {
            get { return this.m_GroupID; }
        }

        public int NDials
        {
            get { return this.m_NDials; }
        }

        public int NPages
        {
            get { return this.m_NPages; }
        }

        public int NTries
        {
            get { return this.m_NTries; }
        }

        public int TotDials
        {
            get { return this.m_TotDials; }
        }

        public int TotPages
        {
            get { return this.m_TotPages; }
        }

        public int TotTries
        {
            get { return this.m_TotTries; }
        }

        public int MaxDials
        {
            get { return this.m_MaxDials; }
        }

        public int MaxTries
        {
            get { return this.m_MaxTries; }
        }

        public ESTATE State
        {
            get { return this.m_State; }
        }

        public int Priority
        {
            get { return this.m_Priority; }
        }

        public ENOTIFY Notify
        {
            get { return this.m_Notify; }
        }

        public EPAGECHOP PageChop
        {
            get { return this.m_PageChop; }
        }


        /// <summary>
        /// This value is already in local time, either the current time or a converted seconds
        /// count, so callers need no further conversion.
        /// </summary>
        public DateTime SendTime
        {
            get { return this.m_SendTime; }
        }

        /// <summary>
        /// This is local time converted from the killtime seconds count, so a count of zero shows
        /// up as the base instant in the machine's time zone.
        /// </summary>
        public DateTime KillTime
        {
            get { return this.m_KillTime; }
        }
        #endregion
    };
}
