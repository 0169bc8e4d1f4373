// Stand-in of the CsvFx library. The reader's scripts import the namespace (LittleMermaid pages 05
// and 06) but call nothing in it, so the stand-in holds only the namespace.
namespace CsvFx
{
	internal static class NamespaceHolder { }
}
