/*
 * Wraps the native fax library as a single root folder for the server tree. The first read of
 * Instance initialises the library with the printer name. The constructor then registers a
 * folder-change callback, so native add and delete notifications reach APIFolderChanged. That
 * method patches the managed Children lists and raises FolderAdded or FolderDeleted with the
 * affected folder as sender. The remaining methods forward server creation, attachment printing,
 * TIFF text stamping and error lookup straight to the native library.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace RALDALIA
{
	public class FaxDllAPI : FolderData
	{
		/// <summary>
		/// Holds the callback struct handed to the native side, so the delegate inside it stays
		/// referenced for as long as this instance does.
		/// </summary>
		private FaxDllAPI.DLLEVENTS m_DLLEvents;

		private static FaxDllAPI _instance;

		private static FaxEvent m_event;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DLLEVENTS
		{
			public FaxDllAPI.DLLFolderChanged FolderChanged;
		}

		/// <summary>
		/// Callback signature used by the native side: type selects the change, and pfolder
		/// identifies the folder it concerns.
		/// </summary>
		private delegate void DLLFolderChanged(int type, IntPtr pfolder);

		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
		public struct FONT_DATA
		{
			public string name;

			public int size;
		}

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "APIInitW", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr APIInitW(string printer);

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "APIClearW", CallingConvention = CallingConvention.Cdecl)]
		private static extern void APIClearW();

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "APIAddServerW", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr APIAddServerW(FolderServer.Account account);

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "APIGetLastErrorW", CallingConvention = CallingConvention.Cdecl)]
		private static extern void APIGetLastErrorW(ref FaxObject.RESULT_STRING result);

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "PrintAttachW", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool PrintAttachW(string[] file, int count, bool is196, bool isrotate, ref FaxObject.RESULT_STRING result, ref int pages);

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "TIFWriteTextW", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool TIFWriteTextW(string tiffile, string text, int page, int posx, int posy, FaxDllAPI.FONT_DATA font);

		[DllImport("FDALib.dll", CharSet = CharSet.Unicode, EntryPoint = "APISetCallBackW", CallingConvention = CallingConvention.Cdecl)]
		private static extern void APISetCallBackW(FaxDllAPI.DLLEVENTS events);

		private FaxDllAPI(IntPtr ptrFolder) : base(null, ptrFolder, FaxFolder.ETYPE.SERVERS, "服务器列表")
		{
			this.m_DLLEvents = default(FaxDllAPI.DLLEVENTS);
			// The delegate is bound to this instance, so every native notification runs
			// APIFolderChanged against this object's tree.
			this.m_DLLEvents.FolderChanged = new FaxDllAPI.DLLFolderChanged(this.APIFolderChanged);
			FaxDllAPI.APISetCallBackW(this.m_DLLEvents);
			FaxDllAPI.m_event = FaxEvent.Instance;
		}

		~FaxDllAPI()
		{
		}

		public static FaxDllAPI Instance
		{
			get
			{
				// Initialisation runs only while _instance is null, so APIInitW and callback
				// registration happen once, and every later read returns the same object.
				bool flag = FaxDllAPI._instance == null;
				if (flag)
				{
					// The pointer returned by APIInitW becomes the folder pointer of this root,
					// which sits at the top of the server tree.
					IntPtr ptrFolder = FaxDllAPI.APIInitW("FDAPrinter");
					FaxDllAPI._instance = new FaxDllAPI(ptrFolder);
				}
				return FaxDllAPI._instance;
			}
		}

		public void Clear()
		{
			FaxDllAPI.APIClearW();
		}

		public FolderServer NewServer(FolderServer.Account account)
		{
			// Unlike AddChild, the wrapper built here is neither added to Children nor asked for
			// its status; the caller receives it as it is.
			IntPtr ptr = FaxDllAPI.APIAddServerW(account);
			FolderServer folderServer = new FolderServer(this, ptr);
			return folderServer;
		}

		public override FaxFolder AddChild(IntPtr pfolder)
		{
			// The root's children are always wrapped as FolderServer; the status query runs only
			// after the folder is already in Children.
			FolderServer folderServer = new FolderServer(this, pfolder);
			base.Children.Add(folderServer);
			folderServer.GetStatus(true);
			return folderServer;
		}

		public string PrintAttach(string[] attachments, bool is196, bool isrotate, ref int pages)
		{
			FaxObject.RESULT_STRING result_STRING = new FaxObject.RESULT_STRING(FaxDllAPI.MAX_FILENAME);
			// The count passed is attachments.Length, so a null array throws before the native
			// call is made; pages is filled in by the native side.
			bool flag = FaxDllAPI.PrintAttachW(attachments, attachments.Length, is196, isrotate, ref result_STRING, ref pages);
			string result;
			if (flag)
			{
				result = result_STRING.buffer;
			}
			else
			{
				// A failed print yields an empty string rather than a partial buffer, so callers
				// test for empty and can then read GetLastError.
				result = "";
			}
			return result;
		}

		public bool TIFWriteText(string tiffile, string text, int page, int posx, int posy, FaxDllAPI.FONT_DATA font)
		{
			return FaxDllAPI.TIFWriteTextW(tiffile, text, page, posx, posy, font);
		}

		public static string GetLastError()
		{
			// Static, so it can be called without going through Instance.
			FaxObject.RESULT_STRING result_STRING = new FaxObject.RESULT_STRING(FaxDllAPI.MAX_RESULT);
			FaxDllAPI.APIGetLastErrorW(ref result_STRING);
			return result_STRING.buffer;
		}

		private EventHandler folderAdded;

		private EventHandler folderDeleted;

		public event EventHandler FolderAdded
		{
			add
			{
				EventHandler eventHandler = this.folderAdded;
				EventHandler eventHandler2;
				// Lock-free subscribe: the combined list is stored only if the field still holds
				// the value read, otherwise the loop retries with the newer value.
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.folderAdded, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.folderAdded;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.folderAdded, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler FolderDeleted
		{
			add
			{
				EventHandler eventHandler = this.folderDeleted;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.folderDeleted, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.folderDeleted;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.folderDeleted, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		private void APIFolderChanged(int type, IntPtr pfolder)
		{
			int num = type;
			// Type 2 adds a folder, type 3 deletes one, and any other value is ignored.
			if (num != 2)
			{
				if (num == 3)
				{
					// Both the parent and the folder itself must be found in the tree; if either
					// lookup returns null, nothing is removed and no event fires.
					IntPtr parent = this.GetParent(pfolder);
					FaxFolder faxFolder = this.FindFolder(parent);
					FaxFolder faxFolder2 = this.FindFolder(pfolder);
					bool flag = faxFolder != null && faxFolder2 != null;
					if (flag)
					{
						faxFolder.Children.Remove(faxFolder2);
						// The handler is copied to a local first, so an unsubscribe between the
						// null test and the call cannot leave it null.
						EventHandler deletedHandler = this.folderDeleted;
						if (deletedHandler != null)
						{
							deletedHandler(faxFolder2, new EventArgs());
						}
					}
				}
			}
			else
			{
				IntPtr parent2 = this.GetParent(pfolder);
				FaxFolder faxFolder3 = this.FindFolder(parent2);
				bool flag2 = faxFolder3 != null;
				if (flag2)
				{
					// The parent's own AddChild builds the wrapper. For example, a pfolder whose
					// parent is this root becomes a FolderServer, is appended and queried for
					// status, and is then raised as the sender of FolderAdded.
					FaxFolder faxFolder4 = faxFolder3.AddChild(pfolder);
					bool flag3 = faxFolder4 != null;
					if (flag3)
					{
						EventHandler addedHandler = this.folderAdded;
						if (addedHandler != null)
						{
							addedHandler(faxFolder4, new EventArgs());
						}
					}
				}
			}
		}
	}
}
