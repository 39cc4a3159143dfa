/*
 * Turns callbacks from the editor's event interface into .NET events on the hosting control: each
 * method wraps any arguments in an event object and calls the parent's matching raise method.
 */
namespace AxFaxEditorLib
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Provides data for the <see cref=OnReady/> event.
	/// </summary>
	public class _DFaxEditorEvents_OnReadyEvent 
	{
		///<summary>The id.</summary>
		public string id;

		///<summary>Constructor.</summary>
		public _DFaxEditorEvents_OnReadyEvent(string id) 
		{
			this.id = id;
		}
	}

	
	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the implemented event interface and no generated
	/// class interface.
	/// </summary>
	[
		ClassInterface(ClassInterfaceType.None)
	]
	public class AxFaxEditorEventMulticaster : FaxEditorLib._DFaxEditorEvents
	{
		private AxFaxEditor parent;

		public AxFaxEditorEventMulticaster(AxFaxEditor parent) 
		{
			this.parent = parent;
		}

		
		public virtual void OnReady(string id)
		{
			_DFaxEditorEvents_OnReadyEvent e = new _DFaxEditorEvents_OnReadyEvent(id);
			// The parent goes in as sender so that handlers see the control, not this multicaster.
			parent.RaiseOnOnReady(parent, e);
		}


		public virtual void onFileReady()
		{
			// This callback carries no data, so it uses plain EventArgs.
			EventArgs e = new EventArgs();
			parent.RaiseOnonFileReady(parent, e); 
		}
		
		public virtual void onPageReady()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnonPageReady(parent, e); 
		}

	}
}
