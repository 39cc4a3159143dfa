/*
 * Wraps a native fax event library as a single shared object that turns its callbacks into .NET
 * events. Start, StartFinder and Setup each hand the library a stored callback, and the library
 * later calls back with an integer type and a pointer to a record. The matching OnDll handler
 * casts the type to ETYPE, copies the record into the struct for that type, and raises Received,
 * FaxFinder or FaxSetup. Control commands go to a running listener as newline-terminated text, and
 * LastError reads the library's most recent error message.
 */
using System;
using System.Runtime.InteropServices;

namespace RALDALIA
{
	///<summary>
	///  触发事件参数
	///</summary>
	public class FaxEvent: FaxObject
	{
	   /// <summary>
	   /// Received, FaxFinder and FaxSetup all share this handler shape, and FE.EventType says
	   /// which struct is boxed in FE.EventData.
	   /// </summary>
	   public delegate void FaxEventHandler (object Sender,FaxEventArgs FE);
	   public event FaxEventHandler Received;

	   ///<summary>
	   ///  事件
	   ///</summary>
	   public class FaxEventArgs :EventArgs
	   {
		  /// <summary>
		  /// EventData is a boxed copy of the struct chosen by EventType: for example, MODEM and
		  /// RECV both give MODEMMG_DATA, and SEND gives JOBMG_DATA. Cast it by checking EventType
		  /// first.
		  /// </summary>
		  private ETYPE m_EventType;
		  private object m_EventData;

		  public FaxEventArgs(ETYPE EventType, object EventData)
		  {
			m_EventType=EventType;
			m_EventData=EventData;
		  }
		  public ETYPE EventType{get{return m_EventType;}}
		  public object EventData{get{return m_EventData;}}
	   }
	   ///<summary>
	   ///  交互结构定义
	   ///</summary>
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct LISTENERMG_DATA
	   {
		  /// <summary>
		  /// Marshal.PtrToStructure fills the structs below field by field in declared order, so
		  /// their order and types must match the native records. With Pack=1 there is no padding
		  /// between fields, and under CharSet.Unicode each string field is read from a pointer to
		  /// UTF-16 text.
		  /// </summary>
		  public int itype;
		  public int proto;
		  public int port;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct FDMG_DATA
	   {
		  public int itype;
		  public string from;
		  public int port;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct MODEMMG_DATA
	   {
		  public int itype;
		  public string from;
		  public int port;
		  public string devID;
		  public string number;
		  public string commid;
		  public int state;
		  /// <summary>
		  /// Although canPoll is private, it is still marshalled and holds its place in the layout.
		  /// Removing it would shift every later field, and as a bool it takes four bytes by
		  /// default.
		  /// </summary>
		  private bool canPoll;
		  public int priority;
		  public int time;
		  public int npages;
		  public int baud;
		  public string qfile;
		  public string sender;
		  public string passwd;
		  public string subaddr;
		  public string reason;
		  public string callid1;
		  public string callid2;
		  public string callid3;
		  public string callid4;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct JOBMG_DATA
	   {
		  public int itype;
		  public string from;
		  public int port;
		  public string tts;
		  public string jobid;
		  public string dest;
		  public string device;
		  public string commid;
		  public int time;
		  public int npages;
		  public int baud;
		  public string qfile;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct ACCOUNTMG_DATA
	   {
		  public string from;
		  public int port;
		  public string transDate;
		  public string faxType;
		  public string commid;
		  public string modem;
		  public string jobid;
		  public string jobtag;
		  public string mail;
		  public string faxNumber;
		  public string csitsi;
		  public string param;
		  public string pageNumber;
		  public string jobtime;
		  public string conntime;
		  public string reason;
		  public string cidname;
		  public string cidnumber;
		  public string cidn;
		  public string owner;
		  public string dcs;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct AUDITMG_DATA
	   {
		  public string from;
		  public int port;
		  public string actionDate;
		  public string action;
		  public string actionobject;
		  public string user;
		  public string client;
		  public string memo;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct OSMG_DATA
	   {
		  public string from;
		  public int port;
		  public string ievent;
		  public string memo;
	   }
	   [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	   public struct FFINDER_DATA
	   {
		  public string from;
		  public int port;
		  public string findhost;
		  public int findport;
	   }
	   /// <summary>
	   /// With no layout attribute, this struct still gets sequential layout by default. Start
	   /// passes it by ref to the native start call for every method, not only SERIAL.
	   /// </summary>
	   public struct SERIAL_PARAM
	   {
		  public int baud;
		  public int data;
		  public int stop;
		  public int parity;
		  public int flow;
	   }

	   ///<summary>
	   ///  枚举定义
	   ///</summary>
	   public enum ETYPE
	   {
		/// <summary>
		/// The callback's int is cast straight to ETYPE, so each member's position is its native
		/// value. For example, LISTENER=0, MODEM=2, FINDER=9 and SETUP=10, and reordering the
		/// members would change how notices are decoded.
		/// </summary>
		LISTENER, FD, MODEM, RECV, SEND, JOB, ACCOUNT, AUDIT, OS, FINDER ,SETUP
	   }
	   public enum ELISTENER
	   {
		START, STOP
	   }
	   public enum EFD
	   {
		CONNECT, CLOSE
	   }
	   public enum EMETHOD
	   {
		/// <summary>
		/// These values go to the native library unchanged as TCP=0, UDP=1 and SERIAL=2, and Stop
		/// and the control commands use them together with port to pick a listener.
		/// </summary>
		TCP, UDP, SERIAL
	   }
	   enum EMSTATE
	   {
		 DOWN, READY, BUSY
	   }

	   public enum ETRIGGER
	   {
		/// <summary>
		/// The trigger codes fall into blocks of 16: JOB runs from 0 to 15, SEND from 16 to 28,
		/// RECV from 32 to 36 and MODEM from 48 to 60. For example, SEND_PAGE is 16+5=21.
		/// </summary>
		JOB_BASE = 0,
			JOB_CREATE = 0,
			JOB_SUSPEND,
			JOB_READY,
			JOB_SLEEP,
			JOB_DEAD,
			JOB_PROCESS,
			JOB_REAP,
			JOB_ACTIVE,
			JOB_REJECT,
			JOB_KILL,
			JOB_BLOCKED,
			JOB_DELAYED,
			JOB_ALTERED,
			JOB_TIMEDOUT,
			JOB_PREP_BEGIN,
			JOB_PREP_END,

			SEND_BASE = 16,
			SEND_BEGIN = 16,
			SEND_CALL,
			SEND_MDAIL_BEGIN,
			SEND_MDAIL_END,
			SEND_CONNECTED,
			SEND_PAGE,
			SEND_DOC,
			SEND_POLLRCVD,
			SEND_POLLDONE,
			SEND_END,
			SEND_REFORMAT,
			SEND_REQUEUE,
			SEND_DONE,

			RECV_BASE = 32,
			RECV_BEGIN = 32,
			RECV_START,
			RECV_PAGE,
			RECV_DOC,
			RECV_END,

			MODEM_BASE = 48,
			MODEM_ASSIGN = 48,
			MODEM_RELEASE,
			MODEM_DOWN,
			MODEM_READY,
			MODEM_BUSY,
			MODEM_WEDGED,
			MODEM_INUSE,
			MODEM_DATA_BEGIN,
			MODEM_DATA_END,
			MODEM_VOICE_BEGIN,
			MODEM_VOICE_END,
			MODEM_CID,
			MODEM_RING
	   }
	   public enum EFINDER {START, FIND, STOP}
	   enum RES_NETWORK {SERVER_NOT_FOUND, UNSUPPORT_PROTOCOL, UNSUPPORT_FUNCTION}

	   /// <summary>
	   /// The native library keeps the callbacks these fields hold. Keeping them in fields means
	   /// the delegates stay reachable for as long as this object lives, rather than being
	   /// collected after the call that registered them.
	   /// </summary>
	   DllEventReceived m_EventReceived;
	   DllEventReceived m_FinderReceived;
	   DllEventReceived m_SetupReceived;

		///<summary>
		///  无刷机接口
		///</summary>
		[DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		extern static bool StartEventW(EMETHOD proto, int port, ref SERIAL_PARAM param, DllEventReceived callback);

		[DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		extern static bool StopEventW(EMETHOD proto, int port);

		[DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		extern static bool StopAllW();

		[DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		extern static bool ControlEventW(EMETHOD proto, int port, string param);

		//构造函数
		private FaxEvent()
		{
		  // Each delegate is built once, so every later start call passes the same instance.
		  m_EventReceived = new DllEventReceived(OnDllEventReceived);
		  m_FinderReceived = new DllEventReceived(OnDllFinderReceived);
		  m_SetupReceived = new DllEventReceived(OnDllSetupReceived);
		  // The error texts are registered before any caller can start a listener, finder or
		  // setup.
		  InitResource();
		}
		~FaxEvent()
		{
		  // The finalizer tells the native library to stop every listener it holds.
		  StopAllW();
		}

		///<summary>
		///  获取当前服务器F#
		///</summary>
		private string GetServer(string from,int port)
		{
		  return from;
		}

		///<summary>
		///  获取实例
		///</summary>
		private static FaxEvent _instance;
		/// <summary>
		/// The constructor is private, so this getter is the only way to get an object. It creates
		/// one on first read and returns that same object after that.
		/// </summary>
		public static FaxEvent Instance
		{
			get
			{
				if(_instance==null)
				   _instance=new FaxEvent ();
				return _instance;
			}
		}

		///<summary>
		///  注册事件
		///</summary>
	    private delegate void DllEventReceived(int type, IntPtr pData);
		/// <summary>
		/// The native int selects the struct type, and PtrToStructure copies the record at pData
		/// into a managed, boxed value. That copy is what subscribers receive.
		/// </summary>
		private void OnDllEventReceived(int type, IntPtr pData)
		{
		  ETYPE MT = (ETYPE)type;
		  object obj;

		  switch(MT)
		  {
		  case ETYPE.LISTENER:
			 obj = Marshal.PtrToStructure(pData, typeof(LISTENERMG_DATA));
			 break;
		  case ETYPE.FD:
		     obj = Marshal.PtrToStructure(pData, typeof(FDMG_DATA));
			 break;
		  case ETYPE.MODEM:
		     obj = Marshal.PtrToStructure(pData, typeof(MODEMMG_DATA));
			 break;
		  // RECV notices are read with the modem record layout.
		  case ETYPE.RECV:
		     obj = Marshal.PtrToStructure(pData, typeof(MODEMMG_DATA));
			 break;
		  case ETYPE.JOB:
		     obj = Marshal.PtrToStructure(pData, typeof(JOBMG_DATA));
			 break;
		  // SEND notices are read with the job record layout.
		  case ETYPE.SEND:
		     obj = Marshal.PtrToStructure(pData, typeof(JOBMG_DATA));
			 break;
		  case ETYPE.ACCOUNT:
		     obj = Marshal.PtrToStructure(pData, typeof(ACCOUNTMG_DATA));
			 break;
		  case ETYPE.AUDIT:
		     obj = Marshal.PtrToStructure(pData, typeof(AUDITMG_DATA));
			 break;
		  case ETYPE.OS:
		     obj = Marshal.PtrToStructure(pData, typeof(OSMG_DATA));
			 break;
		  // Any other type, including FINDER and SETUP, returns here without raising Received.
		  default:
			 return;
		  }
          // If nobody is subscribed, the decoded notice is dropped.
          if (Received != null)
		     Received(this,new FaxEventArgs(MT, obj));
		}

		//开始监听
		public bool Start(EMETHOD method, int port, ref SERIAL_PARAM param)
		{
		  // The result is the native library's success flag, and notices then arrive through
		  // OnDllEventReceived.
		  return StartEventW(method, port, ref param, m_EventReceived);
		}
		//停止监听
		public bool Stop(EMETHOD method, int port)
		{
		  return StopEventW(method, port);
		}
		//网络使能
		public bool EnableNetwork(EMETHOD method, int port)
		{
		  // Each control command is a line of text ending in a newline, sent to the listener
		  // chosen by method and port.
		  return ControlEventW(method, port, "net enable\n");
		}
		//网络不使能
		public bool DisableNetwork(EMETHOD method, int port)
		{
		  return ControlEventW(method, port, "net disable\n");
		}
		//ping测试
		public bool PingNetwork(EMETHOD method, int port, string address)
		{
		  // CR and LF are removed so that the address cannot end the command line early or add a
		  // second command. A null address yields "net ping \n", because concatenation treats null
		  // as empty.
		  if (address != null)
		     address = address.Replace("\r", "").Replace("\n", "");
		  return ControlEventW(method, port, "net ping " + address + "\n");
		}
		//操作系统统计
		public bool StatOS(EMETHOD method, int port)
		{
		  return ControlEventW(method, port, "os stat\n");
		}


		///<summary>
		///  交互函数
		///</summary>
	    [DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
	    extern static bool StartFinderW(int port, int timer, DllEventReceived callback); 

	  //触发事件
	  public event FaxEventHandler FaxFinder;

		///<summary>
		///  传真机搜索
		///  寻找传真机服务器，请通过LastError方法获取当前错误信息。
		///</summary>
	  public bool StartFinder(int port, int timeout)
	  {
		// Results arrive through FaxFinder. When this returns false, LastError gives the reason.
		return StartFinderW(port, timeout, m_FinderReceived);
	  }
	  /// <summary>
	  /// Only LISTENER and FINDER records are decoded here, and all other types return without
	  /// raising FaxFinder.
	  /// </summary>
	  private void OnDllFinderReceived(int type, IntPtr pData)
	  {
		ETYPE MT = (ETYPE)type;
		object obj;
		switch(MT)
		{
		case ETYPE.LISTENER:
		   obj = Marshal.PtrToStructure(pData, typeof(LISTENERMG_DATA));
		   break;
		case ETYPE.FINDER:
		   obj = Marshal.PtrToStructure(pData, typeof(FFINDER_DATA));
		   break;
		default:
		   return;
		}
		if (FaxFinder != null)
			FaxFinder(this,new FaxEventArgs(MT, obj));
	  }

	  [DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
	  extern static void GetLastEventErrorW(ref RESULT_STRING error); 

	  public string LastError()
	  {
		// A RESULT_STRING sized by MAX_RESULT is filled by the native call, and its buffer is
		// returned as text.
		RESULT_STRING error = new RESULT_STRING(MAX_RESULT);
		GetLastEventErrorW(ref error);
		return error.buffer;
	  }

	  [DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
	  extern static void SetNetworkResourceW(RES_NETWORK idx, string str);
	  void InitResource()
	  {
		// These calls give the native library the message text for each RES_NETWORK case, and they
		// run once from the constructor.
		SetNetworkResourceW(RES_NETWORK.SERVER_NOT_FOUND,    "网络服务为找到，可能未启动或者已经停止服务");
		SetNetworkResourceW(RES_NETWORK.UNSUPPORT_PROTOCOL, "不支持的网络协议");
		SetNetworkResourceW(RES_NETWORK.UNSUPPORT_FUNCTION, "不支持的功能");
	  }

	  /// <summary>
	  /// The states reported through SETUP_DATA.istate for a Setup run.
	  /// </summary>
	  public enum ESETUP {
		  START,
		  FIND,
		  SUCCESS,
		  FAILED,
		  STOP
	  }
	  [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	  public struct SETUP_DATA
	  {
		  public string from;
		  public int port;
		  public ESETUP istate;
		  public string findserver;
	  }
	  [StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
	  struct SETUP_PARAM 
	  {
		  /// <summary>
		  /// Each network setting is passed to the native library as a text field.
		  /// </summary>
		  public string ipaddr;
		  public string maskaddr;
		  public string broadcast;
		  public string gatewayaddr;
		  public string dns1;
		  public string dns2;
	  }
	  [DllImport(DLL_EVENT, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
	  extern static bool StartSetupW(int port, string localid, ref SETUP_PARAM pData, DllEventReceived callback); 

	  //触发事件
	  public event FaxEventHandler FaxSetup;

	  /// <summary>
	  /// Only SETUP records are decoded here, and any other type returns without raising FaxSetup.
	  /// </summary>
	  private void OnDllSetupReceived(int type, IntPtr pData)
	  {
		ETYPE MT = (ETYPE)type;
		object obj;
		switch(MT)
		{
		case ETYPE.SETUP:
		   obj = Marshal.PtrToStructure(pData, typeof(SETUP_DATA));
		   break;
		default:
		   return;
		}
		if (FaxSetup != null)
		    FaxSetup(this,new FaxEventArgs(MT, obj));
	  }

	  public bool Setup(int port, string localid, string ipaddr, string maskaddr, string broadcast, string gatewayaddr, string dns1, string dns2)
	  {
	    // Every field is assigned before the struct is passed by ref. Progress and the result
	    // arrive as FaxSetup events carrying SETUP_DATA.
	    SETUP_PARAM wsetup;
		wsetup.ipaddr  = ipaddr;
		wsetup.maskaddr  = maskaddr;
		wsetup.broadcast  = broadcast;
		wsetup.gatewayaddr  = gatewayaddr;
		wsetup.dns1  = dns1;
		wsetup.dns2  = dns2;

		return StartSetupW(port, localid, ref wsetup, m_SetupReceived);
	  }
   }
}
