// Some scripts of this book import these namespaces of the product but use nothing from them;
// they are declared here so the imports resolve.
namespace Calmenia.BookEngine.Facade { }
namespace Calmenia.BookEngine.AppModules { }
namespace Calmenia.BookEngine.Spells { }
namespace Calmenia.XMLRPC { }
namespace ex.BookEngine2D.Physics.Touch { }
