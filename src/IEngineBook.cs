using System.Collections.Generic;

/// <summary>
/// An interface to represent an object responsible to interface the rest of
/// the application with a particular engine type.
/// </summary>
public interface IBookEngine
{
	/// <summary>
	/// The id of this engine type.
	/// </summary>
	string BookEngineId{ get; }

	/// <summary>
	/// Checks whether the data for a single book that is located in the 
	/// specified data dir can be launched by this engine.
	/// </summary>
	/// <returns><c>true</c> if this book can be launched by this engine; otherwise, <c>false</c>.</returns>
	/// <param name="bookDataDir">Book data dir.</param>
	bool CanLaunchBook (string bookDataDir);

	/// <summary>
	/// Launches a book that is located in the particular path.
	/// </summary>
	/// <param name="bookDataDir">Book data dir.</param>
	/// <param name="userDataDir">The user data dir.</param>
	/// <param name="bookEngineClient">Book engine client.</param>
	void LaunchBook (string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient);

	/// <returns>1 if the specified version is supported, 0 if undetermined, -1 otherwise.</returns>
	int IsBookDataFormatVersionSupported (int version);
}

/// <summary>
/// An interface to represent the book engine client.
/// </summary>
public interface IBookEngineClient
{
	/// <summary>
	/// Occurs when the attachment can be done.
	/// </summary>
	void OnCanAttach ();

	/// <summary>
	/// Occurs when the book has been sucessfully launched.
	/// </summary>
	void OnLaunched ();

	/// <summary>
	/// Occurs when the book has finished.
	/// </summary>
	/// <param name="reason">The reason the book engine has exited.</param>
	void OnExit (string reason);

	/// <summary>
	/// Occurs when the active state changes => between stop/start on Android.
	/// </summary>
	/// <param name="bookEngineActive"></param>
	void OnBookEngineActiveChanged (bool bookEngineActive);

	/// <summary>
	/// Allows the Book Engine Container to track user activity in order to determine
	/// an appropriate display idle timeout.
	/// </summary>
	void OnUserActivity ();

	/// <summary>
	/// Allows the book engine to report analytics event.
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="detail">Detail.</param>
	void AddAnalyticsEvent (string eventName, Dictionary< string, string > detail);
}
