// Some scripts of this book import these namespaces of the product but use nothing from them;
// they are declared here so the imports resolve.
namespace Calmenia.Base.Animation { }
namespace Calmenia.Util { }
namespace Calmenia.BasicEngine { }
namespace BookEngine.EngineManagers { }
namespace BookEngine.CommonComponents { }
