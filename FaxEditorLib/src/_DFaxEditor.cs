/*
 * Declares the editor control's automation methods as a dispatch-only interface, so every call
 * goes through IDispatch and is matched by its DispId, not by member order or name. Changing a
 * DispId here would send the call to a different member of the control.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[ComImport, Guid("47FA279F-4238-4B7D-A1A1-088C8833E486"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface _DFaxEditor
{
	/// <summary>
	/// The file name is marshalled as a BSTR, while page and resvd pass through as plain 32-bit
	/// integers.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
	sbyte LoadImage([MarshalAs(UnmanagedType.BStr)] string strFileName, int page, int resvd);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
	sbyte Open([MarshalAs(UnmanagedType.BStr)] string strFileName);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
	sbyte Save();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
	sbyte ShowToolBar();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
	int GetState(int state);

	/// <summary>
	/// GetState and GetValue each take one integer selector and return an integer.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
	int GetValue(int value);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
	int GetCurrentPage();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
	int GetNumberOfPages();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
	sbyte SetValue(int setting, int value);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
	sbyte GoToPageSpecial(int code);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
	sbyte Print(int mode);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
	int Test(int page, int resvd);

	/// <summary>
	/// -552 is the standard dispatch ID for showing a control's about box.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
	void AboutBox();
}
}
