/*
 * Receives the control's event calls and forwards each one to the delegate field stored for it.
 * When that field is null, the event is dropped without error.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FaxEditorLib
{
[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
public sealed class _DFaxEditorEvents_SinkHelper : _DFaxEditorEvents
{
	public _DFaxEditorEvents_OnReadyEventHandler m_OnReadyDelegate;

	public _DFaxEditorEvents_onFileReadyEventHandler m_onFileReadyDelegate;

	public _DFaxEditorEvents_onPageReadyEventHandler m_onPageReadyDelegate;

	public int m_dwCookie;

	public void OnReady(string id)
	{
		if (m_OnReadyDelegate != null)
		{
			m_OnReadyDelegate(id);
		}
	}

	public void onFileReady()
	{
		if (m_onFileReadyDelegate != null)
		{
			m_onFileReadyDelegate();
		}
	}

	public void onPageReady()
	{
		if (m_onPageReadyDelegate != null)
		{
			m_onPageReadyDelegate();
		}
	}

	/// <summary>
	/// Internal, so only this assembly can create sinks; the cookie starts at zero.
	/// </summary>
	internal _DFaxEditorEvents_SinkHelper()
	{
		m_dwCookie = 0;
		m_OnReadyDelegate = null;
		m_onFileReadyDelegate = null;
		m_onPageReadyDelegate = null;
	}
}
}
