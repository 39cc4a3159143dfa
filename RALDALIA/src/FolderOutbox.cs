/*
 * Adds outbox bulk actions: cancel, interrupt, resubmit, send now and suspend. Each one follows
 * the same path: GetFilesPtr resolves the IDs against the cached Files, and the handle array and
 * its length go to the matching native call, whose bool is returned. The type is fixed to
 * SERVER_OUTBOX, and files come from FolderSend as FileSend wrappers. As in FolderFile, IDs not
 * loaded by a prior List are dropped before the native call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FolderOutbox : FolderSend
    {
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderSuspendFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int count);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderSendnowFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int count);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderResubmitFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int count);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderInterruptFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int count);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderCancelFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int count);

        public FolderOutbox(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_OUTBOX, "发件箱")
        {
        }
        /// <summary>
        /// Each of these five methods builds its array from the current cache; with nothing
        /// resolved the native call gets an empty array and count 0.
        /// </summary>
        public bool Cancel(List<String> ids)
        {
            IntPtr[] ptrFiles;
            GetFilesPtr(ids, out ptrFiles);
            return FolderCancelFilesW(PtrFolder, ptrFiles, ptrFiles.Length);
        }
        public bool Interrupt(List<String> ids)
        {
            IntPtr[] ptrFiles;
            GetFilesPtr(ids, out ptrFiles);
            return FolderInterruptFilesW(PtrFolder, ptrFiles, ptrFiles.Length);
        }
      
        public bool Resubmit(List<String> ids)
        {
            IntPtr[] ptrFiles;
             GetFilesPtr(ids, out ptrFiles);
            return FolderResubmitFilesW(PtrFolder, ptrFiles, ptrFiles.Length);
        }
        public bool Sendnow(List<String> ids)
        {
            IntPtr[] ptrFiles;
            GetFilesPtr(ids, out ptrFiles);
            return FolderSendnowFilesW(PtrFolder, ptrFiles, ptrFiles.Length);
        }
        public bool Suspend(List<String> ids)
        {
            IntPtr[] ptrFiles;
            GetFilesPtr(ids, out ptrFiles);
            return FolderSuspendFilesW(PtrFolder, ptrFiles, ptrFiles.Length);
        }
    }
}
