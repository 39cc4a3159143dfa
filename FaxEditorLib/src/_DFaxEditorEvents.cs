/*
 * Declares the dispatch interface the control raises events on: OnReady carries a BSTR id, while
 * onFileReady and onPageReady carry nothing. A sink is matched by DispIds 1 to 3, not by method
 * names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComImport, Guid("C7F4B1A7-D12E-4760-B9F6-1FDCEB7381CC"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface _DFaxEditorEvents
{
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
	void OnReady([MarshalAs(UnmanagedType.BStr)] string id);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
	void onFileReady();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
	void onPageReady();
}
}
