// Some scripts of this book import these namespaces of the product but use nothing from them;
// they are declared here so the imports resolve.
namespace BookEngine.Ads { }
namespace Calmenia.Runtime.BookEngine { }
namespace Calmenia.BookEngine.ChalkBox.Overrides { }
