/*
 * Represents a server archive folder, passing FolderNormal a fixed type and caption.
 */
using System;

namespace RALDALIA
{
    public class FolderArchive : FolderNormal
    {
        public FolderArchive(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_ARCHIVE, "传真档案")
        {
        }
    }
}
