/*
 * Bridges the component's COM event connection point to .NET events. Each add accessor creates a
 * fresh sink helper, advises it on the connection point (looked up lazily on the first
 * subscription) and keeps it in a list together with its cookie. Each remove accessor finds the
 * first sink holding an equal delegate, unadvises it and drops it from the list. When the removed
 * sink was the last one, the connection point is released and the state is cleared, so the next
 * subscription looks it up again. All add and remove work is serialized by locking on the provider
 * instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace FaxEditorLib
{
    [ComVisible(false)]
    internal sealed class _DFaxEditorEvents_EventProvider : _DFaxEditorEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink per subscribed handler, each advised separately; it is null before the
        /// first subscription and after the last removal.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value here means "not connected", which is what AdviseSink checks.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        public _DFaxEditorEvents_EventProvider(object container)
        {
            // The object passed in must implement IConnectionPointContainer, or this cast throws
            // InvalidCastException.
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        private void Init()
        {
            IConnectionPoint connectionPoint = null;
            Guid eventsIid = new Guid("C7F4B1A7-D12E-4760-B9F6-1FDCEB7381CC");
            // Asks the container for the connection point of the outgoing events interface
            // identified by this IID.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsIid, out connectionPoint);
            m_ConnectionPoint = connectionPoint;
            // A new list is made on every reconnect, so Init must run only while no sinks are
            // held.
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Returns an advised sink with no delegate set; the caller assigns exactly one delegate
        /// slot and adds the sink to the list.
        /// </summary>
        private _DFaxEditorEvents_SinkHelper AdviseSink()
        {
            if (m_ConnectionPoint == null)
            {
                Init();
            }
            _DFaxEditorEvents_SinkHelper sink = new _DFaxEditorEvents_SinkHelper();
            int cookie = 0;
            m_ConnectionPoint.Advise(sink, out cookie);
            // The cookie is kept on the sink because Unadvise needs it to detach this particular
            // sink.
            sink.m_dwCookie = cookie;
            return sink;
        }

        /// <summary>
        /// count is the list size read before removal. With two sinks, count is 2 and the
        /// connection stays open. With one sink, count is 1, so after unadvising it the connection
        /// point is released and the state is reset.
        /// </summary>
        private void RemoveSink(int index, _DFaxEditorEvents_SinkHelper sink, int count)
        {
            m_aEventSinkHelpers.RemoveAt(index);
            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            if (count <= 1)
            {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }

        public event _DFaxEditorEvents_OnReadyEventHandler OnReady
        {
            add
            {
                lock (this)
                {
                    // Each handler gets its own sink and its own Advise call, so adding the same
                    // delegate twice advises twice.
                    _DFaxEditorEvents_SinkHelper sink = AdviseSink();
                    sink.m_OnReadyDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                lock (this)
                {
                    // Nothing is subscribed yet, or everything has been removed, so removing a
                    // handler here does nothing.
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DFaxEditorEvents_SinkHelper sink = (_DFaxEditorEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method, so a different delegate
                        // instance wrapping the same method still matches; only the first match is
                        // removed.
                        if (sink.m_OnReadyDelegate != null && sink.m_OnReadyDelegate.Equals(value))
                        {
                            RemoveSink(i, sink, count);
                            // The break is required because the list has just shrunk and count is
                            // now stale.
                            break;
                        }
                    }
                }
            }
        }

        public event _DFaxEditorEvents_onFileReadyEventHandler onFileReady
        {
            add
            {
                lock (this)
                {
                    _DFaxEditorEvents_SinkHelper sink = AdviseSink();
                    sink.m_onFileReadyDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DFaxEditorEvents_SinkHelper sink = (_DFaxEditorEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Same matching as for OnReady, but applied to the file-ready delegate
                        // slot.
                        if (sink.m_onFileReadyDelegate != null && sink.m_onFileReadyDelegate.Equals(value))
                        {
                            RemoveSink(i, sink, count);
                            break;
                        }
                    }
                }
            }
        }

        public event _DFaxEditorEvents_onPageReadyEventHandler onPageReady
        {
            add
            {
                lock (this)
                {
                    _DFaxEditorEvents_SinkHelper sink = AdviseSink();
                    sink.m_onPageReadyDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DFaxEditorEvents_SinkHelper sink = (_DFaxEditorEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Same matching again, applied to the page-ready delegate slot.
                        if (sink.m_onPageReadyDelegate != null && sink.m_onPageReadyDelegate.Equals(value))
                        {
                            RemoveSink(i, sink, count);
                            break;
                        }
                    }
                }
            }
        }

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

        /// <summary>
        /// Calls ReleaseConnections, then tells the runtime not to call a finalizer for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            ReleaseConnections();
            GC.SuppressFinalize(this);
        }
    }
}
