// Stand-in for the native mesh and OpenGL engine, which is not rebuilt here: the WinForms
// control that hosts one OpenGL view. It draws nothing; it only gives each view its id.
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
	}
}
