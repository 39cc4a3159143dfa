/*
 * Joins editor calls and control events into one interface; new creates FaxEditorClass.
 */
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComImport, Guid("47FA279F-4238-4B7D-A1A1-088C8833E486"), CoClass(typeof(FaxEditorClass))]
public interface FaxEditor : _DFaxEditor, _DFaxEditorEvents_Event
{
}
}
