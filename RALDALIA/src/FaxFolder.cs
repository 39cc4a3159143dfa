/*
 * Wraps a native folder handle from the FDA library as one node of a folder tree that keeps its
 * handle, parent, child list, caption and type. The public constructor stores the handle first and
 * then reads the "caption" property through GetProperty, which hands a preallocated RESULT_STRING
 * to the native side and copies back its buffer. FindFolder walks the tree depth-first to map a
 * native handle back to its managed node. The base AddChild creates nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FaxFolder : FaxObject
    {
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern void FolderGetPropertyStrW(IntPtr pFile, String name, ref RESULT_STRING value);

        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FolderGetParentW(IntPtr pFolder);
        [DllImport(DLL_FDA, CharSet = DLL_CharSet, CallingConvention = CallingConvention.Cdecl)]
        static extern int FolderGetTypeW(IntPtr pFolder);

        /// <summary>
        /// Folder type codes; a subclass passes one to the constructor and it is stored in m_Type
        /// as given.
        /// </summary>
        public enum ETYPE
        {
            SERVERS = 13,
            SERVER = 14,
            SERVER_INBOX = 15,
            SERVER_OUTBOX = 16,
            SERVER_SENT = 17,
            SERVER_FLOW = 18,
            SERVER_ARCHIVE = 19,
            SERVER_LOG = 20,
            UNKNOW = 27,
            SERVER_USER = 28,
            SERVER_CONFIG = 29,
            SERVER_CONTACT = 30,
        };
        /// <summary>
        /// Native handle that every native call in this class and its subclasses passes back as the
        /// folder argument.
        /// </summary>
        IntPtr m_PtrFolder;

        protected IntPtr PtrFolder
        {
            get { return m_PtrFolder; }
        }

        /// <summary>
        /// Passthrough that works on any folder handle passed in, not only this folder's own.
        /// </summary>
        protected IntPtr GetParent(IntPtr ptrFolder)
        {
            return FolderGetParentW(ptrFolder);
        }
        protected int GetType(IntPtr ptrFolder)
        {
            return FolderGetTypeW(ptrFolder);
        }

        FaxFolder m_Parent;
        public FaxFolder Parent
        {
            get { return m_Parent; }
        }
        /// <summary>
        /// Created empty by the public constructor, so it is never null; this class itself never
        /// adds to it.
        /// </summary>
        List<FaxFolder> m_Children;
        public List<FaxFolder> Children
        {
            get { return m_Children; }
        }
        String m_Caption;
        public String Caption
        {
            get { return m_Caption; }
            set { m_Caption = value; }
        }

        /// <summary>
        /// The parameterless constructor is private, so every derived class must chain to the
        /// public one.
        /// </summary>
        FaxFolder() { }
        public FaxFolder(FaxFolder parent, IntPtr ptrFolder, ETYPE type)
        {
            this.m_Parent = parent;
            this.m_Children = new List<FaxFolder>();
            // The handle must be stored before GetProperty runs, because GetProperty reads
            // m_PtrFolder; subclasses that assign Caption after this constructor replace the value
            // read here.
            this.m_PtrFolder = ptrFolder;
            m_Type = type;
            GetProperty("caption", out m_Caption);
        }

        protected void GetProperty(String name, out String value)
        {
            // A FIELD_RESULT_LEN (1024) character buffer goes by ref so the native call can write
            // into it; value is whatever buffer holds afterwards.
            RESULT_STRING result = new RESULT_STRING(FIELD_RESULT_LEN);
            FolderGetPropertyStrW(m_PtrFolder, name, ref result);
            value = result.buffer;
        }
        ETYPE m_Type;

        public ETYPE Type
        {
            get { return m_Type; }

        }

        /// <summary>
        /// Base version returns null for any handle.
        /// </summary>
        public virtual FaxFolder AddChild(IntPtr ptrFolder)
        {
            return null;
        }

        /// <summary>
        /// Pre-order depth-first search by handle equality: this node first, then each child
        /// subtree in list order, and the first match wins. For root→A→B, searching B's handle
        /// checks root, then A, then B. Returns null when no node holds the handle.
        /// </summary>
        protected FaxFolder FindFolder(IntPtr ptrFolder)
        {
            if (m_PtrFolder == ptrFolder)
            {
                return this;
            }
            for (int i = 0; i < Children.Count; i++)
            {
                FaxFolder folder = Children[i];
                FaxFolder f = folder.FindFolder(ptrFolder);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }
    }
}
