/*
 * Wraps one reader server API call made over XML-RPC: the request parameters go out as a JSON
 * string, and the JSON reply comes back as a JsonData object or as an exception. The constructor
 * builds the remote method name and argument array once and hands them to an XmlRpcCall. A caller
 * either launches that call as a Unity coroutine and then reads GetReturnValue, or runs it with
 * LaunchSynchronously. Both result paths go through ProcessXmlRpcReturnValue, which sorts
 * transport failures, malformed replies and server-reported errors into separate exception types.
 */
using System;
using System.Collections;
using System.Net;
using CookComputing.XmlRpc;
using LitJson;
using UnityEngine;

public class ReaderServerApiCall {
    /// <summary>
    /// Without parameters, the remote method is invoked with an empty argument array rather than an
    /// empty struct.
    /// </summary>
    public ReaderServerApiCall(CoroutineManager coroutineManager, string serverUrl, string apiVersion, string apiCallName) : this(coroutineManager, serverUrl, apiVersion, apiCallName, (IDictionary) null) { }

    /// <summary>
    /// Parameters gets its own Hashtable copy, so later edits to the caller's dictionary don't
    /// change it. The JSON request text is built from the argument as it stands at construction
    /// time, so it is fixed once built.
    /// </summary>
    public ReaderServerApiCall(CoroutineManager coroutineManager, string serverUrl, string apiVersion, string apiCallName, IDictionary parameters) {
        ServerUrl = serverUrl;
        ApiVersion = apiVersion;
        ApiCallName = apiCallName;

        if (parameters == null) {
            this.parameters = new Hashtable();
        } else {
            this.parameters = new Hashtable(parameters);
        }

        object[] xmlRpcMethodParameters = null;

        if (parameters == null) {
            xmlRpcMethodParameters = new object[] { };
        } else {
            var requestDetails = JsonMapper.ToJson(parameters);

            var parameterStruct = new XmlRpcStruct();
            // The server receives exactly one struct argument whose single member "requestDetails"
            // holds the whole parameter set as JSON text.
            parameterStruct.Add("requestDetails", requestDetails);

            xmlRpcMethodParameters = new object[] { parameterStruct };
        }

        // For example, version "v1" and call "getBook" produce the remote method name
        // "v1.getBook".
        var fullServerApiCallName = ApiVersion + "." + ApiCallName;

        xmlRpcCall = new XmlRpcCall(coroutineManager, ServerUrl, fullServerApiCallName, xmlRpcMethodParameters);
    }

    public string ServerUrl { get; private set; }

    public string ApiVersion { get; private set; }

    public string ApiCallName { get; private set; }

    public IDictionary Parameters { get { return parameters; } }

    /// <summary>
    /// The returned coroutine drives the shared XmlRpcCall; its result is then read through
    /// GetReturnValue, which applies the same checks as LaunchSynchronously.
    /// </summary>
    public Coroutine LaunchAsCoroutine() { return xmlRpcCall.LaunchAsCoroutine(); }

    public JsonData GetReturnValue() { return ProcessXmlRpcReturnValue(() => xmlRpcCall.GetReturnValue()); }

    public JsonData LaunchSynchronously() { return ProcessXmlRpcReturnValue(() => xmlRpcCall.LaunchSynchronously()); }


    /// <summary>
    /// The delegate lets the coroutine and synchronous paths share one set of error mapping and
    /// response parsing.
    /// </summary>
    private delegate object GetXmlRpcReturnValue();
    private JsonData ProcessXmlRpcReturnValue(GetXmlRpcReturnValue getXmlRpcReturnValue) {
        object _xmlRpcReturnValue = null;
        try {
            _xmlRpcReturnValue = getXmlRpcReturnValue();
        } catch (WebException ex) {
            // Statuses that mean the server could not be reached or the connection broke become
            // ReaderServerApiServerConnectionException, which callers can treat separately. Every
            // other status becomes a low-level API exception.
            switch (ex.Status) {
                case WebExceptionStatus.Timeout:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.KeepAliveFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    throw new ReaderServerApiServerConnectionException(this, ex.Message, ex);
                default:
                    throw new LowLevelReaderServerApiException(this, ex.Message, ex);
            }
        } catch (XmlRpcException ex) {
            // XML-RPC protocol errors and XML-RPC faults are both reported as low-level failures,
            // not as server API errors.
            throw new LowLevelReaderServerApiException(this, ex.Message, ex);
        } catch (XmlRpcFaultException ex) {
            throw new LowLevelReaderServerApiException(this, ex.Message, ex);
        }

        // Get responseDetails.

        string responseDetails = null;
        try {
            // A reply that is not a struct, or a "responseDetails" value that is not a string,
            // raises InvalidCastException, which is reported below as an invalid return value
            // type.
            var returnValueStruct = (XmlRpcStruct) _xmlRpcReturnValue;

            if (!((Hashtable) returnValueStruct).Contains("responseDetails")) {
                throw new LowLevelReaderServerApiException(this, "Return value struct does not contain required key \"responseDetails\"");
            }

            responseDetails = (string) returnValueStruct["responseDetails"];
        } catch (InvalidCastException ex) {
            throw new LowLevelReaderServerApiException(this, "Invalid return value type", ex);
        }

        JsonData returnValueData = null;
        try {
            returnValueData = JsonMapper.ToObject(responseDetails);
        } catch (JsonException ex) {
            throw new LowLevelReaderServerApiException(this, "Error while parsing JSON data in return value", ex);
        }

        // Only a JSON object can carry "errorDetails" or be indexed by member name, so arrays and
        // scalars at the top level are rejected.
        if (!returnValueData.IsObject) {
            throw new LowLevelReaderServerApiException(this, "Return value JSON data does not contain a JSON object at the top level");
        }

        // An "errorDetails" member marks a server-reported error. It must be an object with string
        // "errorCode" and "errorMessage", and the code must name a ServerAPIError value. Only then
        // is ReaderServerApiErrorException thrown; any mismatch is reported as a low-level failure
        // instead.
        if (((IDictionary) returnValueData).Contains("errorDetails")) {
            var errorDetails = returnValueData["errorDetails"];

            if (!errorDetails.IsObject) {
                throw new LowLevelReaderServerApiException(this, "Return value JSON data appears to contain a server API error, but the \"errorDetails\" member does not contain a JSON object");
            }

            if (!(((IDictionary) errorDetails).Contains("errorCode") && ((IDictionary) errorDetails).Contains("errorMessage"))) {
                throw new LowLevelReaderServerApiException(this, "Return value JSON data appears to contain a server API error, but the \"errorDetails\" object does not contain both \"errorCode\" and \"errorMessage\" members");
            }

            var errorCode = errorDetails["errorCode"];
            var errorMessage = errorDetails["errorMessage"];

            if (!errorCode.IsString || !errorMessage.IsString) {
                throw new LowLevelReaderServerApiException(this, "Return value JSON data appears to contain a server API error, but the \"errorCode\" and \"errorMessage\" members are not both strings");
            }

            EnumTypes.ServerAPIError serverApiError;
            try {
                // In theory, the errorCode's value should always be a valid enum value
                serverApiError = ReaderServerApiCallSerializationHelpers.ParseEnumString<EnumTypes.ServerAPIError>(this, (string) errorCode, "errorCode");
            } catch (LowLevelReaderServerApiException ex) {
                throw new LowLevelReaderServerApiException(this, string.Format("Return value JSON data appears to contain a server API error, but the \"errorCode\" string \"{0}\" is not a valid server API error code value", (string) errorCode), ex);
            }

            throw new ReaderServerApiErrorException(this, serverApiError, (string) errorMessage);
        }

        // On success the whole top-level object is returned, not just one member.
        return returnValueData;
    }

    private string serverUrl;
    private string apiVersion;
    private string apiCallName;

    /// <summary>
    /// This is the constructor's private copy, exposed read-only through Parameters.
    /// </summary>
    private Hashtable parameters;

    /// <summary>
    /// Created once in the constructor and shared by the launch and result methods.
    /// </summary>
    private XmlRpcCall xmlRpcCall;
}
