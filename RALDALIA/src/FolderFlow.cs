/*
 * Folder of type SERVER_FLOW with a constant caption, whose List wraps each native file handle as
 * a FileFlow.
 */
using System;

namespace RALDALIA
{
    class FolderFlow : FolderFile
    {
        public FolderFlow(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_FLOW, "内部转发")
        {
        }
        protected override FaxFile AddFile(IntPtr ptrFile)
        {
            FileFlow file = new FileFlow(ptrFile);
            return file;
        }
    }
}
