namespace Calmenia.BookEngine.QuickBook {
    /// <summary>
    /// Marks the owner that Coroutines reports to; it asks nothing of it.
    /// </summary>
    public interface Icoroutines {
    }
}
