// Stand-in for the native mesh and OpenGL engine, which is not rebuilt here.
using System;

namespace hosted_controls
{
	public class EngineWrapper
	{
		public event EventHandler<EngineEventArgs> EngineStateUpdated;

		public void SetViewAvailable(int viewId, int width, int height)
		{
		}
	}
}
