// Namespace Ext is only imported (using Ext;); nothing of it is used, it only has to exist.
namespace Ext
{
	internal static class Anchor
	{
	}
}
