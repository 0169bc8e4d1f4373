/*
 * Defines a two-level exception hierarchy under ReaderServerApiException: a low-level failure type
 * and, beneath it, a server-connection failure type. Neither class adds fields or logic, and every
 * constructor hands its arguments unchanged to the base constructor of the same shape.
 */
using System;
using System.Collections;


/// <summary>
/// Because the connection exception derives from this class, a catch for this type also catches
/// connection failures.
/// </summary>
public class LowLevelReaderServerApiException : ReaderServerApiException {
    public LowLevelReaderServerApiException(ReaderServerApiCall apiCall, string message)
        : base(apiCall, message) { }

    /// <summary>
    /// This overload takes the call's server URL, version, name and parameters separately instead
    /// of a ReaderServerApiCall, and the parameters come as a non-generic dictionary.
    /// </summary>
    public LowLevelReaderServerApiException(string serverUrl, string apiVersion, string apiCallName,
        IDictionary parameters, string message)
        : base(serverUrl, apiVersion, apiCallName, parameters, message) { }

    public LowLevelReaderServerApiException(ReaderServerApiCall apiCall, string message, Exception inner)
        : base(apiCall, message, inner) { }

    public LowLevelReaderServerApiException(string serverUrl, string apiVersion, string apiCallName,
        IDictionary parameters, string message, Exception inner)
        : base(serverUrl, apiVersion, apiCallName, parameters, message, inner) { }
}

public class ReaderServerApiServerConnectionException : LowLevelReaderServerApiException {
    public ReaderServerApiServerConnectionException(ReaderServerApiCall apiCall, string message)
        : base(apiCall, message) { }

    public ReaderServerApiServerConnectionException(string serverUrl, string apiVersion, string apiCallName,
        IDictionary parameters, string message)
        : base(serverUrl, apiVersion, apiCallName, parameters, message) { }

    /// <summary>
    /// The inner exception passes straight to the base constructor along with the call and message.
    /// </summary>
    public ReaderServerApiServerConnectionException(ReaderServerApiCall apiCall, string message, Exception inner)
        : base(apiCall, message, inner) { }

    public ReaderServerApiServerConnectionException(string serverUrl, string apiVersion, string apiCallName,
        IDictionary parameters, string message, Exception inner)
        : base(serverUrl, apiVersion, apiCallName, parameters, message, inner) { }
}
