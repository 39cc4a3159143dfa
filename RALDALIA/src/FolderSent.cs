/*
 * Sent folder fixed to type SERVER_SENT, adding Resend for files already cached by List.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FolderSent : FolderSend
    {
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderResendFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int FileCount, ref RESULT_STRING result);
   
        public FolderSent(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_SENT, "已完成")
        {
        }
        /// <summary>
        /// Passes a buffer of 128 characters per resolved file (3 files give 384) along with the
        /// handles. It returns only the native success flag and does not read the buffer.
        /// </summary>
        public bool Resend(List<String> ids)
        {
            IntPtr[] ptrFiles;
            GetFilesPtr(ids, out ptrFiles);
            RESULT_STRING result = new RESULT_STRING(MIN_RESULT * ptrFiles.Length);
            bool ok = FolderResendFilesW(PtrFolder, ptrFiles, ptrFiles.Length, ref result);
            return ok;
        }
    }
}
