// Stand-in for the native mesh and OpenGL engine, which is not rebuilt here: the C++/CLI
// module function that frees a native block. The stand-in allocates no native blocks.
internal static class Module1
{
	internal static unsafe void ReleaseBlock(void* block)
	{
	}
}
