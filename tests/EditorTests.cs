/*
 * Unit tests for the editor's event plumbing that run without the ActiveX control. One test feeds
 * calls straight into AxFaxEditorEventMulticaster and checks that they reach the host's .NET
 * events with the host as sender. The other drives _DFaxEditorEvents_EventProvider against
 * FakeConnectionPoint, which records advises and unadvises and fires the advised sinks, so the
 * test can see which sinks each += and -= connects or disconnects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using AxFaxEditorLib;
using FaxEditorLib;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        [Fact]
        public void MulticasterRaisesTheHostsEvents()
        {
            using (AxFaxEditor editor = new AxFaxEditor())
            {
                List<string> seen = new List<string>();
                // Each handler records whether the sender is the host itself, and OnReady also
                // records the id it was given, so "7" comes out as "True:7".
                editor.OnReady += (s, e) => seen.Add((s == editor) + ":" + e.id);
                editor.onFileReady += (s, e) => seen.Add("file:" + (s == editor));
                editor.onPageReady += (s, e) => seen.Add("page:" + (s == editor));
                // Built directly rather than through CreateSink, so no connection point is
                // involved.
                AxFaxEditorEventMulticaster sink = new AxFaxEditorEventMulticaster(editor);
                sink.OnReady("7");
                sink.onFileReady();
                sink.onPageReady();
                Assert.Equal(new[] { "True:7", "file:True", "page:True" }, seen);
            }
        }

        // Plays the control's connection point: it hands out cookies and fires the advised sinks.
        class FakeConnectionPoint : IConnectionPointContainer, IConnectionPoint
        {
            /// <summary>
            /// Advised sinks keyed by cookie; Unadvise takes them out, so Fire reaches only the
            /// sinks still connected.
            /// </summary>
            public Dictionary<int, _DFaxEditorEvents> Sinks = new Dictionary<int, _DFaxEditorEvents>();
            public List<int> Unadvised = new List<int>();
            /// <summary>
            /// Cookies start at 100 and rise by one per Advise, so four subscriptions get 100 to
            /// 103.
            /// </summary>
            int m_next = 100;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
            {
                // The provider must ask for the events interface's IID; any other request fails
                // the test.
                Assert.Equal(typeof(_DFaxEditorEvents).GUID, riid);
                ppCP = this;
            }
            public void Advise(object pUnkSink, out int pdwCookie)
            {
                pdwCookie = m_next++;
                Sinks.Add(pdwCookie, (_DFaxEditorEvents)pUnkSink);
            }
            public void Unadvise(int dwCookie)
            {
                Unadvised.Add(dwCookie);
                Sinks.Remove(dwCookie);
            }
            public void Fire()
            {
                // Fires over a copy, so a sink that unadvises while it handles an event can't
                // disturb the loop.
                foreach (_DFaxEditorEvents sink in new List<_DFaxEditorEvents>(Sinks.Values))
                {
                    sink.OnReady("id");
                    sink.onFileReady();
                    sink.onPageReady();
                }
            }
            /// <summary>
            /// These throw, so a test fails if the provider calls them.
            /// </summary>
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
        }

        [Fact]
        public void ProviderAdvisesOneSinkPerHandlerAndUnadvisesTheRemovedOne()
        {
            FakeConnectionPoint point = new FakeConnectionPoint();
            _DFaxEditorEvents_Event provider = new _DFaxEditorEvents_EventProvider(point);
            List<string> seen = new List<string>();
            FaxEditorLib._DFaxEditorEvents_OnReadyEventHandler first = id => seen.Add("first:" + id);
            FaxEditorLib._DFaxEditorEvents_OnReadyEventHandler second = id => seen.Add("second:" + id);
            _DFaxEditorEvents_onFileReadyEventHandler file = () => seen.Add("file");
            _DFaxEditorEvents_onPageReadyEventHandler page = () => seen.Add("page");

            provider.OnReady += first;
            provider.OnReady += second;
            provider.onFileReady += file;
            provider.onPageReady += page;
            // Each += advises its own sink, so the two OnReady handlers take two cookies.
            Assert.Equal(new[] { 100, 101, 102, 103 }, point.Sinks.Keys);
            point.Fire();
            Assert.Equal(new[] { "first:id", "second:id", "file", "page" }, seen);

            // Removing a handler that was never added, here a fresh lambda, unadvises nothing.
            provider.OnReady -= id => { };
            provider.onPageReady -= () => { };
            Assert.Empty(point.Unadvised);

            // Removing first unadvises only its own cookie, 100; second, file and page still fire.
            provider.OnReady -= first;
            Assert.Equal(new[] { 100 }, point.Unadvised);
            seen.Clear();
            point.Fire();
            Assert.Equal(new[] { "second:id", "file", "page" }, seen);
        }
    }
}
