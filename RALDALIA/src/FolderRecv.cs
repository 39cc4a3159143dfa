/*
 * Folder for received faxes: List wraps each native file handle as a FileRecv, and Chown reassigns
 * a set of cached files to the given users through one native call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FolderRecv : FolderFile
    {
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderChownFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int FileCount, String[] users, int UserCount);

        public FolderRecv(FolderServer parent, IntPtr ptrFolder, ETYPE type, String caption)
            : base(parent, ptrFolder, type, caption)
        {
        }
        protected override FaxFile AddFile(IntPtr ptrFile)
        {
            FileRecv file = new FileRecv(ptrFile);
            return file;
        }

        /// <summary>
        /// Resolves IDs inline in the same way as GetFilesPtr: unknown IDs are skipped and the
        /// order of ids is kept. The native call then gets the handles with their count and the
        /// user names with theirs. tousers must not be null, since its Length is read.
        /// </summary>
        public bool Chown(List<String> ids, String[] tousers)
        {
            List<FaxFile> files = new List<FaxFile>();
            int i;
            FaxFile file;
            for (i = 0; i < ids.Count; i++)
            {
                if (Files.TryGetValue(ids[i], out file))
                {
                    files.Add(file);
                }
            }
            IntPtr[] ptrFiles=new IntPtr[files.Count];
            for (i = 0; i < files.Count; i++)
            {
                ptrFiles[i] = files[i].PtrFile;
            }
            return FolderChownFilesW(PtrFolder, ptrFiles, files.Count, tousers, tousers.Length);
        }
    }
}
