/*
 * Performs one XML-RPC call over HTTP POST, either blocking through LaunchSynchronously or in the
 * background through an AsyncCoroutine whose Unity coroutine the caller yields on. Both paths run
 * AsyncWorkMethod, which serializes the request, reads the response and stores its retVal in
 * returnValue.
 */
using System;
using System.Net;
using System.IO;
using CookComputing.XmlRpc;

public class XmlRpcCall {
	private CoroutineManager coroutineManager;
	private string serverUrl;
	private string methodName;
	private object[] parameters;

	private AsyncCoroutine coroutine = null;
	private object returnValue = null;
	
	public XmlRpcCall(CoroutineManager coroutineManager, string serverUrl, string methodName, params object[] parameters) {
		this.coroutineManager = coroutineManager;
		this.serverUrl = serverUrl;
		this.methodName = methodName;
		this.parameters = parameters;
	}

	public UnityEngine.Coroutine LaunchAsCoroutine() {
		coroutine = new AsyncCoroutine(coroutineManager, () => {AsyncWorkMethod();});
		return coroutine.StartAsyncCoroutine();
	}

	public object GetReturnValue() {
		// Must follow LaunchAsCoroutine; EndAsyncCoroutine is called before returnValue is read.
		coroutine.EndAsyncCoroutine();
		return returnValue;
	}

	public object LaunchSynchronously() {
		AsyncWorkMethod();
		return returnValue;
	}
	
	private void AsyncWorkMethod() {
		HttpWebRequest request = (HttpWebRequest) WebRequest.Create(new Uri(this.serverUrl));
		ConfigureHttpRequest(request);

		XmlRpcRequest xmlRpcRequest = new XmlRpcRequest(this.methodName, this.parameters);
		XmlRpcSerializer requestSerializer = new XmlRpcSerializer();
		Stream requestStream = null;
		try {
			// Closed in finally, even if serialization throws, before the response is requested.
			requestStream = request.GetRequestStream();
			requestSerializer.SerializeRequest(requestStream, xmlRpcRequest);
		} finally {
			if (requestStream != null) {
				requestStream.Close();
			}
		}

		WebResponse response = null;
		try {
			response = request.GetResponse();
		} catch (WebException we) {
			// we need to be able to get server response when we get http errors,
			// therefore we need to catch the exception. If the exception does not
			// contain a valid return stream we rethrow it.
			response = we.Response;
				if (response == null) throw;
		}

		XmlRpcSerializer parser = new XmlRpcSerializer();
		Stream responseStream = null;
		try {
			responseStream = response.GetResponseStream();
			// The deserialized retVal becomes the call's result, and a body taken from an HTTP
			// error response is parsed the same way.
			XmlRpcResponse xmlRpcResponse = parser.DeserializeResponse(responseStream, null);
			this.returnValue = xmlRpcResponse.retVal;
		} finally {
			if (responseStream != null) {
				responseStream.Close();
			}
		}
	}

	private void ConfigureHttpRequest(HttpWebRequest request) {
		request.Method = "POST";
		request.ContentType = "text/xml";
	}
}
