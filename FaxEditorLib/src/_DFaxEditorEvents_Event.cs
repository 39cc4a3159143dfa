/*
 * Declares the editor's three events, and its ComEventInterface attribute routes subscriptions to
 * _DFaxEditorEvents_EventProvider.
 */
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComEventInterface(typeof(_DFaxEditorEvents), typeof(_DFaxEditorEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
public interface _DFaxEditorEvents_Event
{
	event _DFaxEditorEvents_OnReadyEventHandler OnReady;

	event _DFaxEditorEvents_onFileReadyEventHandler onFileReady;

	event _DFaxEditorEvents_onPageReadyEventHandler onPageReady;
}
}
