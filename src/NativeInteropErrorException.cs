using System;

/// <summary>
/// An exception that represents a general error from native interop, the properties of which are stored in a native interop error object.
/// </summary>
public class NativeInteropErrorException : Exception
{
	/// <summary>
	/// The constructor reads error.msg, so a null error throws NullReferenceException before this
	/// object exists.
	/// </summary>
	public NativeInteropErrorException( NativeInteropError error ) : base( error.msg )
	{
		this.Error = error;
	}

	/// <summary>
	/// Gets the native-interop error object.
	/// </summary>
	/// <value>The error object.</value>
	public NativeInteropError Error { get; private set; }
}
