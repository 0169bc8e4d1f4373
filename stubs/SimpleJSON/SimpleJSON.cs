// Stand-in of the SimpleJSON library. The reader's scripts import the namespace (Born's loading page)
// but call nothing in it, so the stand-in holds only the namespace.
namespace SimpleJSON
{
	internal static class NamespaceHolder { }
}
