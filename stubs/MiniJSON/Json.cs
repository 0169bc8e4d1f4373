// Stand-in for the MiniJSON library. The reader only imports its namespace (IosBookLauncher.cs)
// and calls none of its members, so the namespace's one class is all there is.
namespace MiniJSON
{
	public static class Json
	{
	}
}
