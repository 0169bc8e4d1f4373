/*
 * Carries an error across the native-interop boundary as domain, code and message, with an
 * optional nested cause and string-keyed extra and debug details; exception translators fill it
 * in, and the JSON result parser builds it from callback data.
 */
using System;
using System.Collections.Generic;

public class NativeInteropError
{
	public string domain;
	public string code;
	public string msg;
	public NativeInteropError cause;
	public Dictionary<string,object> extraInfo;
	public Dictionary<string, object> debugInfo;

	// Constructors

	public NativeInteropError()
	{
	}

	public NativeInteropError( string domain, string code, string msg ) : this( domain, code, msg, null )
	{
	}

	public NativeInteropError( string domain, string code, string msg, NativeInteropError cause )
	{
		this.domain = domain;
		this.code = code;
		this.msg = msg;
		this.cause = cause;
		this.extraInfo = new Dictionary<string, object>();
        this.debugInfo = new Dictionary<String, object>();
	}

    /// <summary>
    /// Sets only msg; the other fields, including both dictionaries, stay null.
    /// </summary>
    public NativeInteropError( Exception e )
    {
        msg = e.Message;
    }
}
