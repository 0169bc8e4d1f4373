// PersonalizeMask.cs imports these namespaces of the product but uses nothing from them; they are
// declared here so the imports resolve.
namespace Calmenia.Common { }
namespace QuickBook { }
