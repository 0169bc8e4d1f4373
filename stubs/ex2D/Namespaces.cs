// Stand-in of the ex2D sprite library. Some scripts import its two detail namespaces (spelled both
// ways) but call nothing in them, so the stand-in holds only the namespaces.
namespace ex2D.Detail
{
	internal static class NamespaceHolder { }
}

namespace ex2D.detail
{
	internal static class NamespaceHolder { }
}
