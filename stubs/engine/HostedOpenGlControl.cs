// Stand-in for the native mesh and OpenGL engine, which is not rebuilt here: the WinForms
// control that hosts one OpenGL view. It draws nothing; it gives each view its id and passes a
// right click on to the engine, which asks for the view's context menu.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace hosted_controls
{
	public class HostedOpenGlControl : Control
	{
		static int _LastViewId;
		int _ViewId;
		EngineWrapper _Engine;

		public HostedOpenGlControl()
		{
			this._ViewId = Interlocked.Increment(ref _LastViewId);
		}

		public void SetEngine(EngineWrapper engine, int width, int height, int left, int top)
		{
			this._Engine = engine;
			engine.SetViewAvailable(this._ViewId, width, height);
		}

		public int GetViewId()
		{
			return this._ViewId;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right && this._Engine != null)
			{
				string position = EventValues.Pack(new Dictionary<string, string> { { "x", e.X.ToString() }, { "y", e.Y.ToString() } });
				this._Engine.Raise("VIEW", this._ViewId.ToString(), "CONTEXT_MENU_REQUESTED", position);
			}
		}
	}
}
