/// <summary>
/// Results of IBookEngine.IsBookDataFormatVersionSupported as BookLauncher reads them: zero
/// launches, a positive value means the engine is too old for the book data.
/// </summary>
public enum BookEngineVersionSupportStatus
{
	BOOK_ENGINE_SUPPORTED = 0,
	BOOK_ENGINE_VERSION_NOT_SUPPORTED = 1
}
