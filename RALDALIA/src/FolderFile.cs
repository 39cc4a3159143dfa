/*
 * Base for folders that hold fax files. List rebuilds an ID-keyed cache by walking the native file
 * vector and wrapping each entry through AddFile, the factory that subclasses override. Bulk
 * operations take a list of IDs, resolve them against that cache with GetFiles or GetFilesPtr, and
 * pass the resulting native handles to a library call. IDs missing from the cache are dropped
 * silently, and the cache is empty until List runs, so List must come before Delete, Save or
 * GetFileAction can act on anything.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public abstract class FolderFile : FaxFolder
    {
        /// <summary>
        /// Cache keyed by FaxFile.ID, filled only by List.
        /// </summary>
        Dictionary<String, FaxFile> m_Files;

        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern void FolderListFileW(IntPtr pFolder, out IntPtr pvecFiles);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern int FolderGetFileCountW(IntPtr pFolder, IntPtr pvecFiles);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern void FolderGetFileW(IntPtr pFolder, IntPtr pvecFiles, int idx, out IntPtr pFile);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderDeleteFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int FileCount);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern bool FolderSaveFilesW(IntPtr pFolder, [In]IntPtr[] pFiles, int FileCount, ref RESULT_STRING result);
       
        public FolderFile(FolderServer parent, IntPtr ptrFolder, ETYPE type, String caption)
            : base(parent, ptrFolder, type)
        {
            m_Files = new Dictionary<string, FaxFile>();
            Caption = caption;
        }
       public Dictionary<String, FaxFile> Files
       {
           get { return m_Files; }
       }
       /// <summary>
       /// Factory hook; a null result makes List skip that entry.
       /// </summary>
       protected virtual FaxFile AddFile(IntPtr ptrFile)
       {
           return null;
       }

       /// <summary>
       /// Clears the cache first, so files removed on the native side vanish from it. Then it gets
       /// the vector, its count and each handle by index. Dictionary.Add throws if two files report
       /// the same ID.
       /// </summary>
       public void List()
       {
           m_Files.Clear();
           IntPtr pvecFaxFile;
          FolderListFileW(PtrFolder, out pvecFaxFile);
         int cnt = FolderGetFileCountW(PtrFolder, pvecFaxFile);
          for (int i = 0; i < cnt; i++)
          {
              IntPtr ptrFile;
              FolderGetFileW(PtrFolder, pvecFaxFile, i, out ptrFile);
              FaxFile f = AddFile(ptrFile);
              if (f != null)
              {
                  m_Files.Add(f.ID,f);
              }
          }
       }
        

       /// <summary>
       /// Result keeps the order of ids, skips unknown IDs and repeats a file when its ID appears
       /// twice.
       /// </summary>
       protected void GetFiles(List<String> ids, out List<FaxFile> files)
       {
           files = new List<FaxFile>();
           for (int i = 0; i < ids.Count; i++)
           {
               FaxFile file;
               if (m_Files.TryGetValue(ids[i], out file))
               {
                   files.Add(file);
               }
           }
       }
       protected void GetFilesPtr(List<String> ids, out IntPtr[] ptrFiles)
       {
           List<FaxFile> files;
           GetFiles(ids, out files);
           ptrFiles = new IntPtr[files.Count];
           for (int i = 0; i < files.Count; i++)
           {
               ptrFiles[i] = files[i].PtrFile;
           }
       }
       /// <summary>
       /// Bitwise AND of the Action flags of every resolved file, which keeps only the bits all of
       /// them share: 0b0110 &amp; 0b0011 gives 0b0010. Returns 0 when no ID resolves.
       /// </summary>
       public int GetFileAction(List<String> ids)
       {
           int action = 0;
           List<FaxFile> files;
           GetFiles(ids, out files);
           if (files.Count > 0)
           {
               action = files[0].Action;
               for (int i = 1; i < files.Count; i++)
               {
                   action &= files[i].Action;
               }
           }
           return action;
       }

       /// <summary>
       /// Only handles of cached files reach the native call; an empty array is passed with length
       /// 0.
       /// </summary>
       public bool Delete(List<String> ids)
       {
           IntPtr[] ptrFiles;
           GetFilesPtr(ids, out ptrFiles);
           return FolderDeleteFilesW(PtrFolder,ptrFiles, ptrFiles.Length);
       }
       /// <summary>
       /// saveto starts with one null slot per resolved file. On success it is replaced by the
       /// buffer split on '\n', which may not have that many entries. The buffer holds 512
       /// characters per file, so 3 files give 1536.
       /// </summary>
       public bool Save(List<String> ids, out String[] saveto)
       {
           IntPtr[] ptrFiles;
           GetFilesPtr(ids, out ptrFiles);
           saveto = new string[ptrFiles.Length];
           RESULT_STRING result = new RESULT_STRING(MAX_FILENAME * ptrFiles.Length);
           bool ok = FolderSaveFilesW(PtrFolder, ptrFiles, ptrFiles.Length, ref result);
           if (ok)
           {
               saveto = result.buffer.Split('\n');
           }
           return ok;
       } 
    }
}
