// Stand-in of the io.muses.calmenia.sdk library. The reader's scripts import the namespace
// (CrazyHairDay's ScoreManager) but call nothing in it, so the stand-in holds only the namespace.
namespace io.muses.calmenia.sdk
{
	internal static class NamespaceHolder { }
}
