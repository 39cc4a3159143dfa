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

namespace RALDALIA
{
	public class FaxDllAPI : FolderData
	{
		/// <summary>
		/// Holds the callback struct handed to the native side, so the delegate inside it stays
		/// referenced for as long as this instance does.
		/// </summary>
		private DLLEVENTS m_DLLEvents;

		private static FaxDllAPI _instance;

		private static FaxEvent m_event;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DLLEVENTS
		{
			public DLLFolderChanged FolderChanged;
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

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr APIInitW(string printer);

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void APIClearW();

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr APIAddServerW(FolderServer.Account account);

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void APIGetLastErrorW(ref RESULT_STRING result);

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool PrintAttachW(string[] file, int count, bool is196, bool isrotate, ref RESULT_STRING result, ref int pages);

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool TIFWriteTextW(string tiffile, string text, int page, int posx, int posy, FONT_DATA font);

		[DllImport(DLL_FDA, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void APISetCallBackW(DLLEVENTS events);

		private FaxDllAPI(IntPtr ptrFolder) : base(null, ptrFolder, ETYPE.SERVERS, "服务器列表")
		{
			this.m_DLLEvents = default(DLLEVENTS);
			// The delegate is bound to this instance, so every native notification runs
			// APIFolderChanged against this object's tree.
			this.m_DLLEvents.FolderChanged = new DLLFolderChanged(this.APIFolderChanged);
			APISetCallBackW(this.m_DLLEvents);
			m_event = FaxEvent.Instance;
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
				if (_instance == null)
				{
					// The pointer returned by APIInitW becomes the folder pointer of this root,
					// which sits at the top of the server tree.
					IntPtr ptrFolder = APIInitW("FDAPrinter");
					_instance = new FaxDllAPI(ptrFolder);
				}
				return _instance;
			}
		}

		public void Clear()
		{
			APIClearW();
		}

		public FolderServer NewServer(FolderServer.Account account)
		{
			// Unlike AddChild, the wrapper built here is neither added to Children nor asked for
			// its status; the caller receives it as it is.
			IntPtr ptr = APIAddServerW(account);
			return new FolderServer(this, ptr);
		}

		public override FaxFolder AddChild(IntPtr pfolder)
		{
			// The root's children are always wrapped as FolderServer; the status query runs only
			// after the folder is already in Children.
			FolderServer folderServer = new FolderServer(this, pfolder);
			Children.Add(folderServer);
			folderServer.GetStatus(true);
			return folderServer;
		}

		public string PrintAttach(string[] attachments, bool is196, bool isrotate, ref int pages)
		{
			RESULT_STRING result = new RESULT_STRING(MAX_FILENAME);
			// The count passed is attachments.Length, so a null array throws before the native
			// call is made; pages is filled in by the native side.
			if (PrintAttachW(attachments, attachments.Length, is196, isrotate, ref result, ref pages))
			{
				return result.buffer;
			}
			// A failed print yields an empty string rather than a partial buffer, so callers
			// test for empty and can then read GetLastError.
			return "";
		}

		public bool TIFWriteText(string tiffile, string text, int page, int posx, int posy, FONT_DATA font)
		{
			return TIFWriteTextW(tiffile, text, page, posx, posy, font);
		}

		public static string GetLastError()
		{
			// Static, so it can be called without going through Instance.
			RESULT_STRING result = new RESULT_STRING(MAX_RESULT);
			APIGetLastErrorW(ref result);
			return result.buffer;
		}

		public event EventHandler FolderAdded;

		public event EventHandler FolderDeleted;

		private void APIFolderChanged(int type, IntPtr pfolder)
		{
			// Type 2 adds a folder, type 3 deletes one, and any other value is ignored.
			if (type != 2)
			{
				if (type == 3)
				{
					// Both the parent and the folder itself must be found in the tree; if either
					// lookup returns null, nothing is removed and no event fires.
					FaxFolder parentFolder = this.FindFolder(this.GetParent(pfolder));
					FaxFolder folder = this.FindFolder(pfolder);
					if (parentFolder != null && folder != null)
					{
						parentFolder.Children.Remove(folder);
						// The handler is copied to a local first, so an unsubscribe between the
						// null test and the call cannot leave it null.
						EventHandler deletedHandler = this.FolderDeleted;
						if (deletedHandler != null)
						{
							deletedHandler(folder, new EventArgs());
						}
					}
				}
			}
			else
			{
				FaxFolder parentFolder = this.FindFolder(this.GetParent(pfolder));
				if (parentFolder != null)
				{
					// The parent's own AddChild builds the wrapper. For example, a pfolder whose
					// parent is this root becomes a FolderServer, is appended and queried for
					// status, and is then raised as the sender of FolderAdded.
					FaxFolder folder = parentFolder.AddChild(pfolder);
					if (folder != null)
					{
						EventHandler addedHandler = this.FolderAdded;
						if (addedHandler != null)
						{
							addedHandler(folder, new EventArgs());
						}
					}
				}
			}
		}
	}
}
