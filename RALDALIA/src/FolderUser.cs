/*
 * Manages the user folder of a server. List clears the cache, and UserListW then calls back once
 * per record; each record is unmarshalled into a USER_DATA and stored under its UID. Delete and
 * Save forward to the native delete, add or modify calls without touching the cache. Action builds
 * a mask of EUACTION flags for a node from whether it is new, its EUTYPE, its uid and, for
 * companies and departments, whether any cached user has that uid as its GID, so its answer
 * depends on the last List.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FolderUser : FolderData
    {
        /// <summary>
        /// Keyed by UID and filled only through List.
        /// </summary>
        private Dictionary<int, USER_DATA> m_dicUsers;

        public FolderUser(FolderServer parent, IntPtr ptrFolder)
            : base(parent, ptrFolder, ETYPE.SERVER_USER, "用户管理")
        {
            m_dicUsers = new Dictionary<int, USER_DATA>();
        }

        private delegate void CBUserListDataW(IntPtr data);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool UserListW(IntPtr puser, CBUserListDataW cbfn);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool UserDeleteW(IntPtr pFolder, int uid);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool UserModifyW(IntPtr pFolder, ref USER_DATA pData);

        [DllImport(DLL_FDA, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool UserAddW(IntPtr pFolder, ref USER_DATA pData);

        public Dictionary<int, USER_DATA> Users
        {
            get { return m_dicUsers; }
        }

        /// <summary>
        /// Dictionary.Add throws if the same UID arrives twice within one listing.
        /// </summary>
        void CBUserListData(IntPtr pdata)
        {
            USER_DATA data = (USER_DATA)Marshal.PtrToStructure(pdata, typeof(USER_DATA));
            m_dicUsers.Add(data.UID, data);
        }

        public void List()
        {
            // The cache is cleared first so the callbacks rebuild it rather than add to stale
            // entries.
            m_dicUsers.Clear();
            UserListW(PtrFolder, new CBUserListDataW(CBUserListData));
        }

        public bool Delete(int uid)
        {
            return UserDeleteW(PtrFolder, uid);
        }

        /// <summary>
        /// data is a by-value copy, so anything the native call writes back through the ref is not
        /// seen by the caller.
        /// </summary>
        public bool Save(USER_DATA data, bool isNew)
        {
            if (isNew)
                return UserAddW(PtrFolder, ref data);

            return UserModifyW(PtrFolder, ref data);
        }

        /// <summary>
        /// Linear scan of the cached users; it returns true if any user's GID equals the given uid.
        /// </summary>
        bool HasChild(int uid)
        {
            foreach (USER_DATA data in m_dicUsers.Values)
            {
                if (data.GID == uid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These action bits sit below 0x0100 and the EUTYPE bits start there, so the two sets do
        /// not overlap.
        /// </summary>
        public enum EUACTION
        {
            DELETE = 0x0001,
            MODIFY = 0x0002,
            NEWDEPART = 0x0004,
            NEWUSER = 0x0008,
            NEWGROUP = 0x0010,
            NEWROLE = 0x0020,
            EDITNAME = 0x0040,
        }

        public enum EUTYPE
        {
            COMPANY = 0x0100,
            DEPART = 0x0200,
            USER = 0x0400,
            GROUP = 0x0800,
            ROLE = 0x1000,
        }

        /// <summary>
        /// Example: an existing DEPART with uid 700 and no cached user whose GID is 700 gives
        /// NEWGROUP|NEWROLE|NEWUSER|DELETE|MODIFY = 0x3B. Any new node gives
        /// NEWGROUP|NEWROLE|EDITNAME|MODIFY = 0x72.
        /// </summary>
        public int Action(bool isNew, int uid, EUTYPE type)
        {
            int action = 0;
            action |= (int)EUACTION.NEWGROUP;
            action |= (int)EUACTION.NEWROLE;
            // For a new node the method returns early, so type and uid are ignored.
            if (isNew)
            {
                action |= (int)EUACTION.EDITNAME;
                action |= (int)EUACTION.MODIFY;
                return action;
            }

            switch (type)
            {
                case EUTYPE.COMPANY:
                    {
                        action |= (int)EUACTION.NEWDEPART;
                        action |= (int)EUACTION.NEWUSER;
                        // DELETE is offered only when uid is at least 640 and no cached user has
                        // this uid as its GID.
                        if (uid >= 640 && !HasChild(uid))
                            action |= (int)EUACTION.DELETE;
                    }
                    break;
                case EUTYPE.DEPART:
                    {
                        action |= (int)EUACTION.NEWUSER;
                        if (uid >= 640 && !HasChild(uid))
                            action |= (int)EUACTION.DELETE;
                    }
                    break;
                case EUTYPE.USER:
                    if (uid >= 640)
                        action |= (int)EUACTION.DELETE;
                    break;
                case EUTYPE.GROUP:
                    if (uid >= 640)
                        action |= (int)EUACTION.DELETE;
                    break;
                case EUTYPE.ROLE:
                    if (uid >= 640)
                    action |= (int)EUACTION.DELETE;
                    break;
            }
            // MODIFY is added for every existing node, including types that no case matches.
            action |= (int)EUACTION.MODIFY;
            return action;
        }

        /// <summary>
        /// Used both to read callback records with PtrToStructure and to pass records by ref to the
        /// add and modify calls, so its sequential Unicode layout must match the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_DATA
        {
            public int Type;
            public int UID;
            public int GID;
            public string Name;
            public string Passwd;
            public string Member;
            public string Gecos;
            public string EMail;
            public string Extension;
            public string Other;
        }
    }
}
