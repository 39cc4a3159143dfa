/*
 * Delegate type for onPageReady handlers; takes no arguments, hidden from COM.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComVisible(false)]
public delegate void _DFaxEditorEvents_onPageReadyEventHandler();
}
