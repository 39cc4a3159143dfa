/*
 * Base for sending-side folders: it passes type and caption through and makes List wrap each
 * native file handle as a FileSend, which FolderOutbox and FolderSent build on.
 */
using System;

namespace RALDALIA
{
    public class FolderSend : FolderFile
    {
        public FolderSend(FolderServer parent, IntPtr ptrFolder, ETYPE type, String caption)
            : base(parent, ptrFolder, type, caption)
        {
        }
        
        protected override FaxFile AddFile(IntPtr ptrFile)
        {
            FileSend file = new FileSend(ptrFile);
            return file;
        }
    }
}
