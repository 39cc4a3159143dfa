/*
 * Holds the shared constants used by the P/Invoke declarations and the RESULT_STRING struct that
 * carries a string back from native calls. FaxFolder derives from this class, so it and its
 * subclasses can use these names directly in their DllImport attributes and buffer sizes.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace RALDALIA
{
    public class FaxObject
    {
        internal const CharSet DLL_CharSet = CharSet.Unicode;
        internal const String DLL_EVENT = "FaxEventu.dll";
        internal const String DLL_FDA = "FDALib.dll";
        /// <summary>
        /// Buffer sizes in characters: 1024 for one property value, 512 per file when saving, 128
        /// per file when resending.
        /// </summary>
        internal const int FIELD_RESULT_LEN = 1024;
        internal const int MAX_FILENAME = 512;
        internal const int MIN_RESULT = 128;
        internal const int MAX_RESULT = 4096;

        /// <summary>
        /// Sequential Unicode layout, so the struct marshals as a string pointer followed by an
        /// int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct RESULT_STRING
        {
            public String buffer;
            public int size;
            public RESULT_STRING(int size)
            {
                // The buffer is a space, a NUL, then '*' up to Capacity, so its length equals the
                // builder's Capacity; for a capacity of 1024 that is 1 + 1 + 1022 = 1024, and size
                // records that length.
                StringBuilder sbResult = new StringBuilder(" ", size);
                sbResult.Append('\0');
                sbResult.Append('*', sbResult.Capacity - 2);
                buffer = sbResult.ToString();
                this.size = buffer.Length;
            }
        };
    }
}
