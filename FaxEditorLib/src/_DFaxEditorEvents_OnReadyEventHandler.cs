/*
 * Delegate type for OnReady handlers, receiving the event's id string.
 */
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComVisible(false)]
public delegate void _DFaxEditorEvents_OnReadyEventHandler([MarshalAs(UnmanagedType.BStr)] string id);
}
