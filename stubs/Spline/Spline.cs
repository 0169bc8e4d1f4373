// Stand-in of the Spline library. The reader's scripts import the namespace (PopupManager,
// CrazyHairDay pages 14-16, QuickBook's AUSceneTransition) but call nothing in it, so the stand-in
// holds only the namespace.
namespace Spline
{
	internal static class NamespaceHolder { }
}
