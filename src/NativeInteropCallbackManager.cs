using System;
using UnityEngine;

/// <summary>
/// Utility methods for working with callbacks that are not defined in Unity's native calling
/// conventions.  The callbacks themselves are not implemented in this class; they are implemented
/// in native Java (i.e. Android) code.  This class provides higher-level access to them via C# objects.
/// </summary>
public static class NativeInteropCallbackManager
{
	/// <summary>
	/// Reference to the Java singleton object which implements the native-interop callback manager.
	/// </summary>
	private static AndroidJavaObject androidCallbackManager;

	// Static constructor

	/// <summary>
	/// Initializes the <see cref="NativeInteropCallbackManager"/> class.
	/// </summary>
	static NativeInteropCallbackManager()
	{
		// On the Android platform, get reference to the Java singleton object which implements
		// the native-interop callback manager
		#region
		{
			// Each JNI call below runs inside its own local reference frame, so any Java local
			// references it creates are released together by PopLocalFrame, even when the call
			// throws.
			int res = AndroidJNI.PushLocalFrame( 1 );
			if ( res < 0 )
			{
				// A failed PushLocalFrame can leave a pending Java exception, and it has to be
				// cleared before any other JNI call is made.
				AndroidJNI.ExceptionClear();
				throw new InsufficientMemoryException( "Cannot allocate enough JNI local references to get reference to Java callback manager " );
			}

			try
			{
				using ( AndroidJavaClass callbackManagerSingletonClass = new AndroidJavaClass( "com.calmenia.reader.storeui.common.UnityInteropCallbackManagerSingleton" ) )
				{
					// The singleton is kept in a static field for the life of the process; every
					// GetCallbackById call goes through it.
					androidCallbackManager = callbackManagerSingletonClass.CallStatic<AndroidJavaObject>( "getInstance" );
				}
			}
			finally
			{
				// The null argument means no reference is carried out of the frame. The
				// AndroidJavaObject wrapper holds its own reference, so androidCallbackManager
				// stays usable after the pop.
				AndroidJNI.PopLocalFrame( IntPtr.Zero );
			}
		}
		#endregion
	}

	// Public Methods
	
	/// <summary>
	/// Gets a reference to the native-interop callback that was registered under the provided ID.
	/// </summary>
	/// <remarks>The caller of this method must dispose the returned object when done.</remarks>
	/// <returns>The C# callback object.</returns>
	/// <param name="id">Callback ID.</param>
	public static ICallback GetCallbackById( int id )
	{
		// Handle Android platform
		#region Android
		{
			int res = AndroidJNI.PushLocalFrame( 1 );
			if ( res < 0 )
			{
				AndroidJNI.ExceptionClear();
				throw new InsufficientMemoryException( "Cannot allocate enough JNI local references to get Java callback" );
			}

			try
			{
				AndroidJavaObject androidCallback = null;
				try
				{
					// Because the "NoThrow" variant is used, an unknown ID comes back as null
					// instead of a Java exception, and the null is turned into a C# exception just
					// below.
					androidCallback = androidCallbackManager.Call<AndroidJavaObject>( "getCallbackByIdNoThrow", id );
					if ( androidCallback == null )
					{
						throw new Exception (
							string.Format( "No native-interop callback with ID {0}", id )
						);
					}

					return new AndroidCallback( androidCallback );
				}
				catch
				{
					// The Java object is released only on failure. On success, ownership moves to
					// the returned AndroidCallback, which disposes it.
					if ( androidCallback != null )
						androidCallback.Dispose();
					throw;
				}
			}
			finally
			{
				AndroidJNI.PopLocalFrame( IntPtr.Zero );
			}
		}
		#endregion
	}
	
	// Types
	
	/// <summary>
	/// Represents a registered native-interop callback function.
	/// </summary>
	public interface ICallback : IDisposable
	{
		/// <summary>
		/// Calls the callback function.
		/// </summary>
		/// <param name="arg">The callback argument.</param>
		void Call( string arg );
	}
	
	/// <summary>
	/// Native interop callback implementation for Android.
	/// </summary>
	private class AndroidCallback : IDisposable, ICallback
	{
		// Private Fields

		private AndroidJavaObject androidCallback;
		
		// Constructor
		
		public AndroidCallback( AndroidJavaObject androidCallback )
		{
			this.androidCallback = androidCallback;
		}
		
		// Public Methods
		
		public void Call( string arg )
		{
			int res = AndroidJNI.PushLocalFrame( 1 );
			if ( res < 0 )
			{
				AndroidJNI.ExceptionClear();
				throw new InsufficientMemoryException( "Cannot allocate enough JNI local references to call Java callback" );
			}
			
			try
			{
				string resultJsonStr = androidCallback.Call<string>( "call", arg );

				// The result is parsed as object because a success value is ignored here; only the
				// "s" flag and an error payload matter.
				NativeInteropCallbackResult result = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<object>( resultJsonStr );

				// Report an error returned by the callback as an exception
				if ( result.s == 0 )
				{
					// When s is 0 the parser always builds v as a NativeInteropError, so this cast
					// matches the parser's own rule.
					throw new NativeInteropErrorException( (NativeInteropError) result.v );
				}
			}
			finally
			{
				AndroidJNI.PopLocalFrame( IntPtr.Zero );
			}
		}

		public void Dispose()
		{
			// Once this runs, Call must not be used again, because the Java reference has been
			// released.
			androidCallback.Dispose();
		}
	}
}
