/*
 * Generic file folder for any type and caption, whose List wraps every native file handle as a
 * FileNormal.
 */
using System;

namespace RALDALIA
{
    public class FolderNormal : FolderFile
    {
       public FolderNormal(FolderServer parent, IntPtr ptrFolder, ETYPE type, String caption):base(parent, ptrFolder, type, caption)
        {
        }
        
       protected override FaxFile AddFile(IntPtr ptrFile)
       {
           FileNormal file = new FileNormal(ptrFile);
           return file;
       }
    }
}
