/*
 * The rest of the event provider: tears down every connection it still holds when it is disposed.
 */
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
    internal sealed partial class _DFaxEditorEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink still held, releases the connection point as RemoveSink does and
        /// clears the state, so the next subscription looks the connection point up again. Does
        /// nothing when nothing is connected.
        /// </summary>
        private void ReleaseConnections()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    return;
                }
                foreach (_DFaxEditorEvents_SinkHelper sink in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
