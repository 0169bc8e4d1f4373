// Part of the stand-in of the XML-RPC client library: the request, response, struct and exception types.
using System;
using System.Collections;

namespace CookComputing.XmlRpc
{
    /// <summary>An XML-RPC struct: member names mapped to values.</summary>
    public class XmlRpcStruct : Hashtable
    {
    }

    public class XmlRpcRequest
    {
        public string method;
        public object[] args;

        public XmlRpcRequest(string methodName, object[] parameters)
        {
            method = methodName;
            args = parameters ?? new object[0];
        }
    }

    public class XmlRpcResponse
    {
        public object retVal;

        public XmlRpcResponse(object retVal)
        {
            this.retVal = retVal;
        }
    }

    /// <summary>A malformed request or response, or a value XML-RPC cannot carry.</summary>
    public class XmlRpcException : ApplicationException
    {
        public XmlRpcException(string message) : base(message) { }
        public XmlRpcException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A fault the server answered instead of a return value.</summary>
    public class XmlRpcFaultException : ApplicationException
    {
        public XmlRpcFaultException(int faultCode, string faultString)
            : base("Server returned a fault exception: [" + faultCode + "] " + faultString)
        {
            FaultCode = faultCode;
            FaultString = faultString;
        }

        public int FaultCode { get; private set; }
        public string FaultString { get; private set; }
    }
}
