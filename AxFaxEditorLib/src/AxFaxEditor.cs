/*
 * Hosts the fax editor ActiveX control on a Windows Forms surface. The control's events reach this
 * host through an AxFaxEditorEventMulticaster connected to its _DFaxEditorEvents connection point,
 * and come out as the .NET events below. The control itself is reached through GetOcx().
 */
namespace AxFaxEditorLib
{
	using System;
	using System.Windows.Forms;

	public delegate void _DFaxEditorEvents_OnReadyEventHandler(object sender, _DFaxEditorEvents_OnReadyEvent e);

	[AxHost.Clsid("{E79630BB-3203-42BB-ABBB-92318E73CFE7}")]
	public class AxFaxEditor : AxHost
	{
		private AxFaxEditorEventMulticaster eventMulticaster;

		private AxHost.ConnectionPointCookie cookie;

		public AxFaxEditor() : base("E79630BB-3203-42BB-ABBB-92318E73CFE7")
		{
		}

		public event _DFaxEditorEvents_OnReadyEventHandler OnReady;

		public event EventHandler onFileReady;

		public event EventHandler onPageReady;

		protected override void CreateSink()
		{
			this.eventMulticaster = new AxFaxEditorEventMulticaster(this);
			this.cookie = new AxHost.ConnectionPointCookie(this.GetOcx(), this.eventMulticaster, typeof(FaxEditorLib._DFaxEditorEvents));
		}

		protected override void DetachSink()
		{
			this.cookie.Disconnect();
		}

		internal void RaiseOnOnReady(object sender, _DFaxEditorEvents_OnReadyEvent e)
		{
			if (this.OnReady != null)
			{
				this.OnReady(sender, e);
			}
		}

		internal void RaiseOnonFileReady(object sender, EventArgs e)
		{
			if (this.onFileReady != null)
			{
				this.onFileReady(sender, e);
			}
		}

		internal void RaiseOnonPageReady(object sender, EventArgs e)
		{
			if (this.onPageReady != null)
			{
				this.onPageReady(sender, e);
			}
		}
	}
}
