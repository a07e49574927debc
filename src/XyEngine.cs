// Namespace XyEngine is only imported (using XyEngine;); nothing of it is used, it only has to exist.
namespace XyEngine
{
	internal static class Anchor
	{
	}
}
