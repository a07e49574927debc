// Namespace d is only imported (using d;); nothing of it is used, it only has to exist.
namespace d
{
	internal static class Anchor
	{
	}
}
