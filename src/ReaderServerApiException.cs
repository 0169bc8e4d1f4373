using System;
using System.Collections;



////
//// CLASS ReaderServerApiException
////

/// <summary>
/// Represents errors that occur during a Reader Server API call.  When one of these exceptions is thrown,
/// the implementation of <see cref="GenericReaderServerApiCall.PerformApiCall"/> in the concrete
/// sub-class of <see cref="GenericReaderServerApiCall"/> will have maybe already modified its instance.
/// </summary>
public class ReaderServerApiException : ApplicationException
{
    private Hashtable parameters = null;


    /// <summary>
    /// Copies the call's URL, version, name and parameters now; apiCall must not be null.
    /// </summary>
    public ReaderServerApiException( ReaderServerApiCall apiCall )
        : this( apiCall.ServerUrl, apiCall.ApiVersion, apiCall.ApiCallName, apiCall.Parameters )
    {
        // Nothing to do
    }

    /// <summary>
    /// Without a message, base.Message is the default ApplicationException text, which then appears
    /// inside Message.
    /// </summary>
    public ReaderServerApiException( string serverUrl, string apiVersion, string apiCallName, IDictionary parameters )
    {
        Init( serverUrl, apiVersion, apiCallName, parameters );
    }

    public ReaderServerApiException( ReaderServerApiCall apiCall, string message )
        : this( apiCall.ServerUrl, apiCall.ApiVersion, apiCall.ApiCallName, apiCall.Parameters, message )
    {
        // Nothing to do
    }

    public ReaderServerApiException( string serverUrl, string apiVersion, string apiCallName, IDictionary parameters, string message )
        : base( message )
    {
        Init( serverUrl, apiVersion, apiCallName, parameters );
    }

    public ReaderServerApiException( ReaderServerApiCall apiCall, string message, Exception inner )
        : this( apiCall.ServerUrl, apiCall.ApiVersion, apiCall.ApiCallName, apiCall.Parameters, message, inner )
    {
        // Nothing to do
    }

    public ReaderServerApiException( string serverUrl, string apiVersion, string apiCallName, IDictionary parameters, string message, Exception inner )
        : base( message, inner )
    {
        Init( serverUrl, apiVersion, apiCallName, parameters );
    }

    public string ServerUrl
    {
        get;
        private set;
    }

    public string ApiVersion
    {
        get;
        private set;
    }

    public string ApiCallName
    {
        get;
        private set;
    }

    public IDictionary Parameters
    {
        get { return this.parameters; }
    }

    /// <summary>
    /// Wraps the base message. For example, ApiVersion "2", ApiCallName "Login" and message
    /// "timeout" give "Reader server API call 2.Login generated error: timeout [Reader server URL =
    /// …]".
    /// </summary>
    public override string Message
    {
        get
        {
            return String.Format( "Reader server API call {0}.{1} generated error: {2} [Reader server URL = {3}]",
                                  this.ApiVersion,
                                  this.ApiCallName,
                                  base.Message,
                                  this.ServerUrl );
        }
    }
    
    private void Init( string serverUrl, string apiVersion, string apiCallName, IDictionary parameters )
    {
        this.ServerUrl = serverUrl;
        this.ApiVersion = apiVersion;
        this.ApiCallName = apiCallName;
        // Copies the dictionary so later changes by the caller do not show here. The Hashtable
        // constructor throws ArgumentNullException on null, so every constructor needs a non-null
        // parameters argument.
        this.parameters = new Hashtable( parameters );
    }
}


////
//// CLASS ReaderServerApiErrorException
////

/// <summary>
/// Represents a server API error that occurs during a Reader Server API call.  When one of these exceptions is thrown,
/// the implementation of <see cref="GenericReaderServerApiCall.PerformApiCall"/> in the concrete
/// sub-class of <see cref="GenericReaderServerApiCall"/> will have been able to modify its instance normally.  (Since
/// "server API errors" are known situations from the server and aren not a "programming errors" in the implementation
/// of the Reader Server; "server API errors" are not indicative of bugs in the Reader Server.)
/// </summary>
public class ReaderServerApiErrorException : ReaderServerApiException
{
    /// <summary>
    /// The base is built without a message, so base.Message is not used. ErrorMessage carries the
    /// server's text instead.
    /// </summary>
    public ReaderServerApiErrorException( ReaderServerApiCall apiCall, EnumTypes.ServerAPIError errorCode, string errorMessage )
        : base( apiCall )
    {
        this.ErrorCode = errorCode;
        this.ErrorMessage = errorMessage;
    }

    public ReaderServerApiErrorException( string serverUrl, string apiVersion, string apiCallName, IDictionary parameters, EnumTypes.ServerAPIError errorCode, string errorMessage )
        : base( serverUrl, apiVersion, apiCallName, parameters )
    {
        this.ErrorCode = errorCode;
        this.ErrorMessage = errorMessage;
    }

    public EnumTypes.ServerAPIError ErrorCode
    {
        get;
        private set;
    }

    public string ErrorMessage
    {
        get;
        private set;
    }

    public override string Message
    {
        get
        {
            // Enum.GetName gives null for a code not defined in ServerAPIError, and String.Format
            // prints null as empty, so such a code shows as a blank name.
            return String.Format( "Reader server API call {0}.{1} generated server API error: {2} - {3} [Reader server URL = {4}]",
                                  this.ApiVersion,
                                  this.ApiCallName,
                                  Enum.GetName( typeof( EnumTypes.ServerAPIError ), this.ErrorCode ),
                                  this.ErrorMessage,
                                  this.ServerUrl );
        }
    }
}
