/*
 * Inbox: a FolderRecv fixed to type SERVER_INBOX with a constant caption.
 */
using System;

namespace RALDALIA
{
    public class FolderInbox : FolderRecv
    {
        public FolderInbox(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_INBOX, "收件箱")
        {
        }
    }
}
