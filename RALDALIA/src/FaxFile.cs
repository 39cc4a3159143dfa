/*
 * Wraps one native fax file handle and copies its common fields into read-only managed properties.
 * The public constructor stores the pointer and then reads each field by name through the native
 * getters. Subclasses read their own fields the same way in their constructors, which run after
 * this one. The finalizer passes the pointer to FileFreeW, so the handle has to stay valid until
 * this object is collected.
 */
using System;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FaxFile : FaxObject
    {

		private FaxFile()
		{
		}
		
		public FaxFile(IntPtr PtrFile)
		{
            // PtrFile has to be set before anything else, because every GetProperty call passes it
            // to the native getter.
            this.PtrFile = PtrFile;
			string value;
			GetProperty("id", out value);
			ID = value;
			int action;
			GetProperty("action", out action);
			Action = action;
			GetProperty("owner", out value);
			OwnerUID = value;
			GetProperty("ownerdisplay", out value);
			Owner = value;
		}
		
		~FaxFile()
        {
            FileFreeW(PtrFile);
		}
		
		/// <summary>
		/// The string overload fills a result buffer of FIELD_RESULT_LEN and returns its contents.
		/// The int and double overloads let the native side write the value straight into the
		/// caller's variable.
		/// </summary>
		protected void GetProperty(string name, out string value)
		{
			RESULT_STRING result = new RESULT_STRING(FIELD_RESULT_LEN);
            FileGetPropertyStrW(PtrFile, name, ref result);
            value = result.buffer;
		}
		
		protected void GetProperty(string name, out int value)
		{
            FileGetPropertyIntW(PtrFile, name, out value);
		}
		
		protected void GetProperty(string name, out double value)
		{
            FileGetPropertyDoubleW(PtrFile, name, out value);
		}
		
		/// <summary>
		/// Every member is a distinct power of two, so the members can be combined and tested with
		/// bitwise operators.
		/// </summary>
		public enum EACTION
		{
			UPDATE			= 0x00000001,
			CANCEL			= 0x00000002,
			SUSPEND			= 0x00000004,
			SUBMIT			= 0x00000008,
			INTERRUPT		= 0x00000010,
			SENDNOW			= 0x00000020,
			RESEND			= 0x00000040,
			CHOWN			= 0x00000400,
			FORWARD			= 0x00000800,
			MAIL			= 0x00001000,
			DELETE			= 0x00010000,
			EXTRACT			= 0x00400000,
		}
		
		public IntPtr PtrFile
		{
			get;
			private set;
		}
		
		public string ID
		{
			get;
			private set;
		}
		
		public string OwnerUID
		{
			get;
			private set;
		}
		
		public string Owner
		{
			get;
			private set;
		}
		
		public int Action
		{
			get;
			private set;
		}
		
		[DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileGetPropertyStrW(IntPtr pFile, string name, ref RESULT_STRING result);

		[DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileGetPropertyIntW(IntPtr pFile, string name, out int value);

		[DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileGetPropertyDoubleW(IntPtr pFile, string name, out double value);

		[DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileFreeW(IntPtr pFile);
    }
}
