/*
 * Declares the fax editor control's COM class so managed code can create it and call its methods
 * directly. Each extern method is bound by the runtime to the COM object, and its DispId selects
 * which member of the control is invoked. The three events come from _DFaxEditorEvents_Event,
 * whose ComEventInterface attribute sends subscriptions through _DFaxEditorEvents_EventProvider to
 * the connection point of the interface named in ComSourceInterfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
/// <summary>
/// This Guid is the same CLSID that AxFaxEditor passes to AxHost, so the hosted control and a
/// directly created FaxEditorClass are the same component; changing one alone would split them.
/// </summary>
[ComImport, ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("FaxEditorLib._DFaxEditorEvents\0\0"), Guid("E79630BB-3203-42BB-ABBB-92318E73CFE7"), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
public class FaxEditorClass : _DFaxEditor, FaxEditor, _DFaxEditorEvents_Event
{
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
	public virtual extern void AboutBox();

	/// <summary>
	/// The DispId is the dispatch identifier the call is routed by, so changing a number sends the
	/// call to a different member of the control while keeping this name.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
	public virtual extern sbyte LoadImage([MarshalAs(UnmanagedType.BStr)] string strFileName, int page, int resvd);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
	public virtual extern sbyte Open([MarshalAs(UnmanagedType.BStr)] string strFileName);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
	public virtual extern sbyte Save();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
	public virtual extern sbyte ShowToolBar();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
	public virtual extern int GetState(int state);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
	public virtual extern int GetValue(int value);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
	public virtual extern int GetCurrentPage();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
	public virtual extern int GetNumberOfPages();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
	public virtual extern sbyte SetValue(int setting, int value);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
	public virtual extern sbyte GoToPageSpecial(int code);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
	public virtual extern sbyte Print(int mode);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
	public virtual extern int Test(int page, int resvd);

	/// <summary>
	/// Adding a handler goes through the event provider, which advises a separate sink for each
	/// handler rather than one shared sink.
	/// </summary>
	public virtual extern event _DFaxEditorEvents_OnReadyEventHandler OnReady;

	public virtual extern event _DFaxEditorEvents_onFileReadyEventHandler onFileReady;

	public virtual extern event _DFaxEditorEvents_onPageReadyEventHandler onPageReady;
}
}
