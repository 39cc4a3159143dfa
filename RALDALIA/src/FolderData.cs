/*
 * Wraps a folder handle as a fax folder with a caller-chosen type and caption.
 */
using System;

namespace RALDALIA
{
    public class FolderData : FaxFolder
    {
        public FolderData(FaxFolder parent, IntPtr ptrFolder, ETYPE type, String caption)
            : base(parent, ptrFolder, type)
        {
            Caption = caption;
        }
    }
}
