using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides access to the Google Play Store in-app purchase manager in native code (i.e. Android native Java code), which
/// provides access to the in-app purchase system of the Google Play Store.  Clients of this class should create only one
/// instance of this class at a time, otherwise unpredictable behavior might result.
/// </summary>
public class NativeInteropGooglePlayStoreInAppPurchaseManager : IDisposable, IGooglePlayStoreInAppPurchaseManager
{
	/// <summary>
	/// Native interop callback used to perform a purchase operation.
	/// </summary>
	private NativeInteropCallbackManager.ICallback performPurchaseCallback;
	
	/// <summary>
	/// Native interop callback used to get purchase details.
	/// </summary>
	private NativeInteropCallbackManager.ICallback getPurchaseDetailsCallback;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="NativeInteropGooglePlayStoreInAppPurchaseManager"/> class.
	/// </summary>
	/// <param name="performPurchaseCallbackId">ID of native interop callback used to perform a purchase operation.</param>
	/// <param name="getPurchaseDetailsCallbackId">ID of native interop callback used to get purchase details.</param>
	public NativeInteropGooglePlayStoreInAppPurchaseManager( int performPurchaseCallbackId , int getPurchaseDetailsCallbackId )
	{
		// If the second lookup throws, the first callback has already been obtained and this
		// constructor does not dispose it.
		this.performPurchaseCallback = NativeInteropCallbackManager.GetCallbackById( performPurchaseCallbackId );
		
		this.getPurchaseDetailsCallback = NativeInteropCallbackManager.GetCallbackById( getPurchaseDetailsCallbackId );
	}
	
	// Public Methods
	
	public IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperation PerformPurchase( CoroutineManager coroutineManager , string productType , string productCode, string developerPayload )
	{
		// The operation starts the native purchase as soon as it is constructed. The caller owns
		// the returned object and must dispose it.
		return new PerformPurchaseOperation( this , coroutineManager , productType , productCode , developerPayload );
	}
	
	public IGooglePlayStoreInAppPurchaseManagerGetPurchaseDetailsOperation GetPurchaseDetails( CoroutineManager coroutineManager )
	{
		return new GetPurchaseDetailsOperation( this , coroutineManager );
	}
	
	public void Dispose()
	{
		performPurchaseCallback.Dispose();
		getPurchaseDetailsCallback.Dispose();
	}
	
	// Private Methods
	
	/// <summary>
	/// Calls the in-app purchase manager to perform a purchase.
	/// </summary>
	/// <param name="productType">The type of product to purchase (e.g. "INAPP" for consumable in-app purchases, "SUBS" for recurring subscriptions).</param>
	/// <param name="productCode">The product identifier code.</param>
	/// <param name="developerPayload">Developer payload for the purchase.</param>
	/// <param name="resultCallbackId">ID of callback to call when the perform purchase operation is complete.</param>
	private void PerformPurchaseInternal( string productType , string productCode , string developerPayload , int resultCallbackId )
	{
		PerformPurchaseCallbackArg arg = new PerformPurchaseCallbackArg( productType , productCode , developerPayload , resultCallbackId );
		// JsonMapper serializes the public fields, so the field names of
		// PerformPurchaseCallbackArg are the keys the Java side reads.
		string argJsonStr = LitJson.JsonMapper.ToJson( arg );

		// This call only starts the purchase; the outcome arrives later through the registered
		// result callback, using resultCallbackId.
		performPurchaseCallback.Call( argJsonStr );
	}

	/// <summary>
	/// Calls the in-app purchase manager to get purchase details.
	/// </summary>
	/// <param name="resultCallbackId">ID of callback to call when the get purchase details operation is complete.</param>
	private void GetPurchaseDetailsInternal( int resultCallbackId )
	{
		GetPurchaseDetailsCallbackArg arg = new GetPurchaseDetailsCallbackArg( resultCallbackId );
		string argJsonStr = LitJson.JsonMapper.ToJson( arg );
		
		getPurchaseDetailsCallback.Call( argJsonStr );
	}
	
	// Private Classes
	
	private class PerformPurchaseResultCallbackResultValue
	{
		#region Members

		/// <summary>
		/// The field names must match the keys in the native result's "v" object, because
		/// JsonMapper maps them by name.
		/// </summary>
		public bool purchaseCanceled;
		#pragma warning disable 649
		public string purchaseDataJsonStr;
		public string purchaseDataSignature;
		#pragma warning restore 649
		#endregion
	}
	
	/// <summary>
	/// Represents a perform purchase operation that is in-progress.  Upon creation, the operation is started but may not be
	/// completed yet.
	/// </summary>
	private class PerformPurchaseOperation : IDisposable, IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperation
	{
		// Private Fields
		
		private bool purchaseDone;
		/// <summary>
		/// A non-null error and purchaseDone are the two conditions that end the wait loop. After
		/// completion, GetReturnValue reports the error ahead of any value.
		/// </summary>
		private NativeInteropError purchaseError;
		private IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue returnValue;
		
		private ImprovedCoroutine waitForPurchaseDoneCoroutine;
		private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle performPurchaseResultCallbackHandle;
		
		// Constructors
		
		public PerformPurchaseOperation(
			NativeInteropGooglePlayStoreInAppPurchaseManager inAppPurchaseManager ,
			CoroutineManager coroutineManager ,
			string productType , string productCode, string developerPayload
			)
		{
			// The wait coroutine starts before the native call is made, so a result that arrives
			// synchronously only sets flags the loop checks on its next frame.
			waitForPurchaseDoneCoroutine = coroutineManager.StartImprovedCoroutine( WaitForPurchaseDoneEnumerator() );
			
			// The handle's Id is passed to Java as resultCallbackId, and that is how the native
			// side routes its answer back to this operation.
			performPurchaseResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback( PerformPurchaseResultCallback );
			inAppPurchaseManager.PerformPurchaseInternal( productType , productCode , developerPayload , performPurchaseResultCallbackHandle.Id );
		}
		
		// Public Methods

		public Coroutine UnityCoroutine
		{
			get { return waitForPurchaseDoneCoroutine.UnityCoroutine; }
		}
		
		/// <summary>
		/// Call this only after UnityCoroutine has completed. Before then both fields are null and
		/// this throws the "no return value" exception.
		/// </summary>
		public IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue GetReturnValue()
		{
			// The error is checked first, so a failed purchase surfaces as
			// NativeInteropErrorException rather than as a missing value.
			if ( purchaseError != null )
			{
				throw new NativeInteropErrorException( purchaseError );
			}

			// This also triggers when the native flag "s" is neither 0 nor 1: that case sets
			// neither field but still marks the operation done.
			if ( returnValue == null )
			{
				throw new Exception( "No return value was returned while performing Google Play Store in-app purchase" );
			}
			
			return returnValue;
		}
		
		public void Dispose()
		{
			// If the result callback already ran, the handle has been disposed by its using block,
			// so this is a second Dispose.
			performPurchaseResultCallbackHandle.Dispose();
		}
		
		// Private Methods

		private IEnumerator WaitForPurchaseDoneEnumerator()
		{
			// The loop yields once per frame until the callback sets a result, so it never ends if
			// native code never answers.
			while ( ( ! purchaseDone ) &&
					( purchaseError == null ) )
			{
				yield return null;
			}
		}

		#region
		private void PerformPurchaseResultCallback( string arg , NativeInteropCallbackManager.ICallback resultCallback )
		{
			Log.D( "NativeInteropGooglePlayStoreInAppPurchaseManager.PerformPurchaseOperation.PerformPurchaseResultCallback() - Received callback.  Arg = \"\"\"{0}\"\"\"" , arg );



			// The handle is disposed once the result has been handled, even if parsing throws. The
			// callback ID is therefore single-use.
			using ( performPurchaseResultCallbackHandle )
			{
				// Parse result - any exceptions indicate failures
				NativeInteropCallbackResult result = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<PerformPurchaseResultCallbackResultValue>( arg );
				if ( result.s == 0 )
				{
					purchaseError = (NativeInteropError) result.v;
				}
				else if ( result.s == 1 )
				{
					PerformPurchaseResultCallbackResultValue resultVal = (PerformPurchaseResultCallbackResultValue) result.v;

					returnValue = new IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue();
					returnValue.purchaseCanceled = resultVal.purchaseCanceled;
					returnValue.purchaseDataJsonStr = resultVal.purchaseDataJsonStr;
					returnValue.purchaseDataSignature = resultVal.purchaseDataSignature;
				}


				// Set flag before we call the callback to break the coroutine loop - this step is
				// important because sometimes the callback seems to be called on a Java thread while
				// the coroutine is executing, so it could be the case that the coroutine enumerator could not resume
				// because the Java thread is still running
				purchaseDone = true;
				// The acknowledgement uses the result envelope format, with s=1 and an empty v,
				// which the AndroidCallback.Call parser accepts.
				resultCallback.Call( "{\"s\":1,\"v\":{}}" );
			}
		}
		#endregion
	}
	
	/// <summary>
	/// The field names are the JSON keys the native purchase callback reads.
	/// </summary>
	private class PerformPurchaseCallbackArg
	{
		#region Constructors

		public PerformPurchaseCallbackArg( string productType , string productCode , string developerPayload , int resultCallbackId )
		{
			this.productType = productType;
			this.productCode = productCode;
			this.developerPayload = developerPayload;

			this.resultCallbackId = resultCallbackId;
		}
		#endregion
		
		#region
		
		public string productType;
		public string productCode;
		public string developerPayload;
		
		public int resultCallbackId;

		#endregion
	}
	
	private class GetPurchaseDetailsResultCallbackPurchaseDetailsResultValue
	{
		#region Members

		#pragma warning disable 649
		/// <summary>
		/// These names must match the keys of each element in the native "purchaseDetails" array.
		/// </summary>
		public string productType;
		public string productCode;
		public string purchaseDataJsonStr;
		public string purchaseDataSignature;
		#pragma warning restore 649
		#endregion
	}

	private class GetPurchaseDetailsResultCallbackResultValue
	{
		#region Members

		/// <summary>
		/// A success result with no "purchaseDetails" array leaves this field null, which makes the
		/// Count read in the result callback throw.
		/// </summary>
		public List<GetPurchaseDetailsResultCallbackPurchaseDetailsResultValue> purchaseDetails;
		#endregion
	}
	
	/// <summary>
	/// Represents a get purchase details operation that is in-progress.  Upon creation, the operation is started but may not be
	/// completed yet.
	/// </summary>
	private class GetPurchaseDetailsOperation : IDisposable, IGooglePlayStoreInAppPurchaseManagerGetPurchaseDetailsOperation
	{
		// Private Fields
		
		private bool getPurchaseDetailsDone;
		private NativeInteropError getPurchaseDetailsError;
		private List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> returnValue;
		
		private ImprovedCoroutine waitForGetPurchaseDetailsDoneCoroutine;
		private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle getPurchaseDetailsResultCallbackHandle;
		
		// Constructors
		
		public GetPurchaseDetailsOperation(
			NativeInteropGooglePlayStoreInAppPurchaseManager inAppPurchaseManager ,
			CoroutineManager coroutineManager )
		{
			// The wait coroutine starts before the native request, for the same ordering reason as
			// in PerformPurchaseOperation.
			waitForGetPurchaseDetailsDoneCoroutine = coroutineManager.StartImprovedCoroutine( WaitForPurchaseDoneEnumerator() );
			
			// The handle's Id travels to Java as resultCallbackId, and the native answer comes
			// back to this operation through it.
			getPurchaseDetailsResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback( GetPurchaseDetailsResultCallback );
			inAppPurchaseManager.GetPurchaseDetailsInternal( getPurchaseDetailsResultCallbackHandle.Id );
		}
		
		// Public Methods

		public Coroutine UnityCoroutine
		{
			get { return waitForGetPurchaseDetailsDoneCoroutine.UnityCoroutine; }
		}
		
		/// <summary>
		/// This is valid only after UnityCoroutine has finished. An empty list is a valid result
		/// and is different from null.
		/// </summary>
		public List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> GetReturnValue()
		{
			// The error is checked before the value, so a native failure is rethrown as
			// NativeInteropErrorException.
			if ( getPurchaseDetailsError != null )
			{
				throw new NativeInteropErrorException( getPurchaseDetailsError );
			}

			// A null value means either that the callback has not run yet, or that it received a
			// flag other than 0 or 1.
			if ( returnValue == null )
			{
				throw new Exception( "No return value was returned while getting Google Play Store in-app purchase details" );
			}
			
			return returnValue;
		}
		
		public void Dispose()
		{
			// This repeats the Dispose already done by the callback's using block whenever a
			// result has been received.
			getPurchaseDetailsResultCallbackHandle.Dispose();
		}
		
		// Private Methods

		private IEnumerator WaitForPurchaseDoneEnumerator()
		{
			// The loop waits until the callback marks the operation done or stores an error, with
			// no timeout.
			while ( ( ! getPurchaseDetailsDone ) &&
			        ( getPurchaseDetailsError == null ) )
			{
				yield return null;
			}
		}

		#region
		private void GetPurchaseDetailsResultCallback( string arg , NativeInteropCallbackManager.ICallback resultCallback )
		{
			Log.D( "NativeInteropGooglePlayStoreInAppPurchaseManager.GetPurchaseDetailsOperation.GetPurchaseDetailsResultCallback() - Received callback.  Arg = \"\"\"{0}\"\"\"" , arg );


			// The using block disposes the handle after handling, so the native side must call
			// this ID only once.
			using ( getPurchaseDetailsResultCallbackHandle )
			{
				// Parse result - any exceptions indicate failures
				NativeInteropCallbackResult result = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<GetPurchaseDetailsResultCallbackResultValue>( arg );
				if ( result.s == 0 )
				{
					getPurchaseDetailsError = (NativeInteropError) result.v;
				}
				else if ( result.s == 1 )
				{
					GetPurchaseDetailsResultCallbackResultValue resultVal = (GetPurchaseDetailsResultCallbackResultValue) result.v;

					// The list is presized to the native count; each entry is copied into the
					// public purchase-details type.
					returnValue = new List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails>( resultVal.purchaseDetails.Count );
					foreach ( GetPurchaseDetailsResultCallbackPurchaseDetailsResultValue purchaseDetail in resultVal.purchaseDetails )
					{
						GooglePlayStoreInAppPurchaseManagerPurchaseDetails returnedPurchaseDetails = new GooglePlayStoreInAppPurchaseManagerPurchaseDetails();
						returnedPurchaseDetails.productType = purchaseDetail.productType;
						returnedPurchaseDetails.productCode = purchaseDetail.productCode;
						returnedPurchaseDetails.purchaseDataJsonStr = purchaseDetail.purchaseDataJsonStr;
						returnedPurchaseDetails.purchaseDataSignature = purchaseDetail.purchaseDataSignature;

						returnValue.Add( returnedPurchaseDetails );
					}
				}


				// Set flag before we call the callback to break the coroutine loop - this step is
				// important because sometimes the callback seems to be called on a Java thread while
				// the coroutine is executing, so it could be the case that the coroutine enumerator could not resume
				// because the Java thread is still running
				getPurchaseDetailsDone = true;
				// The completion flag is set before the native side gets its acknowledgement, in
				// the format its parser expects.
				resultCallback.Call( "{\"s\":1,\"v\":{}}" );
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Its single field is serialized by name as "resultCallbackId" for the native purchase-details
	/// callback.
	/// </summary>
	private class GetPurchaseDetailsCallbackArg
	{
		#region Constructors

		public GetPurchaseDetailsCallbackArg( int resultCallbackId )
		{
			this.resultCallbackId = resultCallbackId;
		}
		#endregion
		
		#region
		
		public int resultCallbackId;

		#endregion
	}
}
