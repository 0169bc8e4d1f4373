// TeddyDayScene.cs imports this namespace of the product but uses nothing from it; it is declared
// here so the import resolves.
namespace CalmeniaBookEngine { }
