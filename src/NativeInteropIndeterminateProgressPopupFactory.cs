using System;
using System.Collections;

/// <summary>
/// Provides access to the indeterminate progress popup factory in native code (i.e. Android native Java code).  Clients of
/// this class should only create one instance of this class at a time, otherwise unpredictable behavior might result.
/// </summary>
public class NativeInteropIndeterminateProgressPopupFactory : IIndeterminateProgressPopupFactory
{
	/// <summary>
	/// Native interop callback used to create a new popup.
	/// </summary>
	private NativeInteropCallbackManager.ICallback createPopupCallback;

	/// <summary>
	/// Initializes a new instance of the <see cref="NativeInteropIndeterminateProgressPopupFactory"/> class.
	/// </summary>
	/// <param name="createIndeterminateProgressPopupCallbackId">ID of native interop callback used to create a new popup.</param>
	public NativeInteropIndeterminateProgressPopupFactory( int createIndeterminateProgressPopupCallbackId )
	{
		// The factory owns this callback and releases it in Dispose. The popups it creates still
		// call into it through CreatePopupInternal.
		this.createPopupCallback = NativeInteropCallbackManager.GetCallbackById( createIndeterminateProgressPopupCallbackId );
	}

	// Public Methods

	public ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> CreatePopup( CoroutineManager coroutineManager , string title , string text )
	{
		return coroutineManager.StartImprovedCoroutineWithReturn<IIndeterminateProgressPopup>( CreatePopupEnumerator( coroutineManager , title , text ) );
	}

	private IEnumerator CreatePopupEnumerator( CoroutineManager coroutineManager , string title , string text )
	{
		// Constructing the popup already sends the native create request. The popup is yielded
		// only once the create result is known.
		IndeterminateProgressPopup popup = new IndeterminateProgressPopup( this , coroutineManager , title , text );


		// Wait till the popup object is initialized enough to allow clients and then yield the
		// object so that the client can start using it
		ImprovedCoroutine waitForCreationCoroutine = popup.WaitForCreation();
		yield return waitForCreationCoroutine.UnityCoroutine;
		// CheckForException rethrows a creation error inside this coroutine, so the caller never
		// receives a popup that failed to create.
		waitForCreationCoroutine.CheckForException();

		// The last value yielded becomes the coroutine's return value, which is the popup the
		// caller must dispose.
		yield return popup;
	}

	public void Dispose()
	{
		createPopupCallback.Dispose();
	}

	// Private Methods

	/// <summary>
	/// Calls the constructor in native code for <see cref="IndeterminateProgressPopup"/>.
	/// </summary>
	/// <param name="title">The title to use on the popup, or null to not display a title.</param>
	/// <param name="text">The text to use on the popup.</param>
	/// <param name="resultCallbackId">ID of callback to call with result of construction .</param>
	private void CreatePopupInternal( string title , string text , int resultCallbackId )
	{
		CreatePopupCallbackArgs callbackArg = new CreatePopupCallbackArgs( title , text , resultCallbackId );
		// The field names of CreatePopupCallbackArgs are the JSON keys native code reads; a null
		// title is serialized as JSON null.
		string callbackArgjsonStr = LitJson.JsonMapper.ToJson( callbackArg );

		createPopupCallback.Call( callbackArgjsonStr );
	}

	// Private Classes

	private class CreatePopupCallbackArgs
	{
		#region Constructors

		public CreatePopupCallbackArgs( string title , string text , int resultCallbackId )
		{
			this.title = title;
			this.text = text;

			this.resultCallbackId = resultCallbackId;
		}

		#endregion

		#region Members

		public string title;
		public string text;

		public int resultCallbackId;
		#endregion
	}

	private class CreatePopupResultCallbackResultValue
	{
		#region Members

		/// <summary>
		/// These three IDs name native callbacks that are specific to this one popup, and each is
		/// resolved through GetCallbackById once creation succeeds.
		/// </summary>
		public int displayPopupCallbackId;
		public int dismissPopupCallbackId;
		public int disposePopupCallbackId;
		#endregion
	}

	private class DisplayPopupCallbackArgs
	{
		#region Constructors

		/// <summary>
		/// Its only field tells native code which registered callback should receive the display
		/// result.
		/// </summary>
		public DisplayPopupCallbackArgs( int resultCallbackId )
		{
			this.resultCallbackId = resultCallbackId;
		}
		#endregion

		#region
		
		public int resultCallbackId;

		#endregion
	}

	/// <summary>
	/// Represents an indeterminate progress indicator popup object created in native code.
	/// </summary>
	private class IndeterminateProgressPopup : IDisposable, IIndeterminateProgressPopup
	{
		// Private Fields
		
		private CoroutineManager coroutineManager;
		/// <summary>
		/// This handle is non-null only while the create result is pending.
		/// WaitForCreationEnumerator uses the null as its completion signal.
		/// </summary>
		private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle createPopupResultCallbackHandle;
		private NativeInteropError createPopupError;
		private NativeInteropCallbackManager.ICallback displayPopupCallback;
		private NativeInteropCallbackManager.ICallback dismissPopupCallback;
		private NativeInteropCallbackManager.ICallback disposePopupCallback;
		private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle displayPopupResultCallbackHandle;
		/// <summary>
		/// popupDisplayed is never cleared, so a popup can be displayed only once, even after it
		/// has been dismissed.
		/// </summary>
		private bool popupDisplayed;
		private NativeInteropError displayPopupError;

		// Public Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="IndeterminateProgressPopup"/> class.
		/// </summary>
		/// <param name="indeterminateProgressPopupFactory">The indeterminate progress indicator pop-up factory object.</param>
		/// <param name="coroutineManager">The coroutine manager.</param>
		/// <param name="title">The title to use on the popup, or null to not display a title.</param>
		/// <param name="text">The text to use on the popup.</param>
		public IndeterminateProgressPopup( NativeInteropIndeterminateProgressPopupFactory indeterminateProgressPopupFactory , CoroutineManager coroutineManager , string title , string text )
		{
			this.coroutineManager = coroutineManager;

			// The result callback is registered before the native create call, so a synchronous
			// reply finds a live handle.
			createPopupResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback( CreatePopupResultCallback );
			indeterminateProgressPopupFactory.CreatePopupInternal( title , text , createPopupResultCallbackHandle.Id );


			// The display result callback is registered up front, so its Id exists before
			// DisplayPopup sends it to native code.
			displayPopupResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback( DisplayPopupResultCallback );
		}

		public ImprovedCoroutine WaitForCreation()
		{
			return coroutineManager.StartImprovedCoroutine( WaitForCreationEnumerator() );
		}

		private IEnumerator WaitForCreationEnumerator()
		{
			// Wait until we know the result of the creation
			while( createPopupResultCallbackHandle != null )
			{
				// The loop yields once per frame until the create result callback clears the
				// handle; it has no timeout.
				yield return null;
			}


			// If the result was an error, throw an exception
			if ( createPopupError != null )
			{
				throw new NativeInteropErrorException( createPopupError );
			}
		}

		public ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> DisplayPopup()
		{
			// This guards only against a second display after success. Two calls made before the
			// first result arrives both go through.
			if ( popupDisplayed )
			{
				throw new Exception( "Cannot display indeterminate progress popup because it is already displayed" );
			}

			return coroutineManager.StartImprovedCoroutineWithReturn<IIndeterminateProgressPopupController>( DisplayPopupEnumerator() );
		}

		private IEnumerator DisplayPopupEnumerator()
		{
			// displayPopupCallback is set only by a successful create result, so DisplayPopup must
			// follow a successful WaitForCreation.
			DisplayPopupCallbackArgs displayPopupArg = new DisplayPopupCallbackArgs( displayPopupResultCallbackHandle.Id );
			string displayPopupArgJsonStr = LitJson.JsonMapper.ToJson( displayPopupArg );

			displayPopupCallback.Call( displayPopupArgJsonStr );

			while ( ( ! popupDisplayed ) &&
			        ( displayPopupError == null ) )
			{
				yield return null;
			}


			// If the result was an error, throw an exception
			if ( displayPopupError != null )
			{
				throw new NativeInteropErrorException( displayPopupError );
			}

			// The controller is the caller's way to dismiss the popup: disposing it dismisses
			// without releasing the native popup.
			yield return new IndeterminateProgressPopupController( this );
		}

		public void Dispose()
		{
			// While creation is still pending, disposing the handle stops a late create result
			// from being delivered.
			if ( createPopupResultCallbackHandle != null )
			{
				createPopupResultCallbackHandle.Dispose();
			}

			if ( displayPopupResultCallbackHandle != null )
			{
				displayPopupResultCallbackHandle.Dispose();
				displayPopupResultCallbackHandle = null;
			}

			if ( displayPopupCallback != null )
			{
				displayPopupCallback.Dispose();
			}
			
			if ( dismissPopupCallback != null )
			{
				dismissPopupCallback.Dispose();
			}

			if ( disposePopupCallback != null )
			{
				// Native code is told to destroy the popup before the C# reference to its dispose
				// callback is released.
				disposePopupCallback.Call( "{}" );
				disposePopupCallback.Dispose();
			}
		}

		// Private Methods

		#region
		
		private void CreatePopupResultCallback( string arg , NativeInteropCallbackManager.ICallback resultCallback )
		{
			// The using block releases the create callback ID after a single result. The null
			// assignment after it is what ends WaitForCreationEnumerator.
			using ( createPopupResultCallbackHandle )
			{
				// Parse result - an error is stored and reported when waiting for the creation
				NativeInteropCallbackResult result = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<CreatePopupResultCallbackResultValue>( arg );
				if ( result.s == 0 )
				{
					createPopupError = (NativeInteropError) result.v;
				}
				else
				{
					CreatePopupResultCallbackResultValue resultVal = (CreatePopupResultCallbackResultValue) result.v;

					displayPopupCallback = NativeInteropCallbackManager.GetCallbackById( resultVal.displayPopupCallbackId );
					dismissPopupCallback = NativeInteropCallbackManager.GetCallbackById( resultVal.dismissPopupCallbackId );
					disposePopupCallback = NativeInteropCallbackManager.GetCallbackById( resultVal.disposePopupCallbackId );
				}


				// Tell the caller everything is fine here, even if we receieved an error
				resultCallback.Call( "{\"s\":1,\"v\":{}}" );
			}

			// The handle is cleared only after the using block, so a parse exception leaves it
			// non-null and the creation wait loop never ends.
			createPopupResultCallbackHandle = null;
		}

		/// <summary>
		/// This callback is not single-use like the others; its handle stays registered until the
		/// popup is disposed.
		/// </summary>
		private void DisplayPopupResultCallback( string arg , NativeInteropCallbackManager.ICallback resultCallback )
		{
			// Parse result - an error is stored and reported when waiting for the display
			NativeInteropCallbackResult result = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<object>( arg );
			if ( result.s == 0 )
			{
				displayPopupError = (NativeInteropError) result.v;
			}
			else
			{
				// Any non-zero flag counts as a successful display.
				popupDisplayed = true;
			}
			

			// Tell the caller everything is fine here
			resultCallback.Call( "{\"s\":1,\"v\":{}}" );
		}
		
		private void DismissPopup()
		{
			// The empty JSON object is the whole argument; dismissing does not send a result
			// callback ID.
			dismissPopupCallback.Call( "{}" );
		}
		#endregion

		// Private Classes

		/// <summary>
		/// Representes a pending indeterminate progress pop-up that is being displayed.
		/// </summary>
		private class IndeterminateProgressPopupController : IDisposable, IIndeterminateProgressPopupController
		{
			// Private Fields
			
			private IndeterminateProgressPopup indeterminateProgressPopup;

			// Constructor
			public IndeterminateProgressPopupController( IndeterminateProgressPopup indeterminateProgressPopup )
			{
				this.indeterminateProgressPopup = indeterminateProgressPopup;
			}
			
			// Public Methods

			public void Dispose()
			{
				// Disposing the controller only dismisses the popup. The popup itself must still
				// be disposed to release the native object and the callbacks.
				indeterminateProgressPopup.DismissPopup();
			}
		}
	}
}
