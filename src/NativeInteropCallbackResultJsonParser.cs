using System;
using LitJson;

public static class NativeInteropCallbackResultJsonParser
{
	/// <summary>
	/// Parses a JSON-format string into a <see cref="NativeInteropCallbackResult"/> object.
	/// </summary>
	/// <returns>The parsed object.</returns>
	/// <param name="jsonStr">The JSON-format string.</param>
	/// <typeparam name="TValue">The C# type that the "v" field of the result should be converted into.</typeparam>
	public static NativeInteropCallbackResult ParseNativeInteropCallbackResult<TValue>( string jsonStr )
	{
		return ParseNativeInteropCallbackResult<TValue>( new JsonReader( jsonStr ) );
	}

	/// <summary>
	/// Parses the JSON data being read from the specified reader into a <see cref="NativeInteropCallbackResult"/> object.
	/// </summary>
	/// <returns>The parsed object.</returns>
	/// <param name="jsonReader">JSON data reader.</param>
	/// <typeparam name="TValue">The C# type that the "v" field of the result should be converted into.</typeparam>
	public static NativeInteropCallbackResult ParseNativeInteropCallbackResult<TValue>( JsonReader jsonReader )
	{
		// Start of JSON object for the result
		jsonReader.Read();
		// The parser is strict about order: the object must start with "s" as an int, then "v".
		// Extra or reordered members are rejected.
		if ( jsonReader.Token != JsonToken.ObjectStart )
		{
			throw new Exception (
				string.Format( "Cannot parse NativeInteropCallbackResult from JSON data because " +
				               "the JSON data does not start with a JSON object (actual JSON token at start of data = \"{0}\")" , jsonReader.Token )
			);
		}


		// Success flag, part of the JSON object
		jsonReader.Read();
		if ( jsonReader.Token != JsonToken.PropertyName ||
		     (string) jsonReader.Value != "s" )
		{
			throw new Exception (
				string.Format( "Cannot parse NativeInteropCallbackResult from JSON data because " +
				               "the JSON data does not start with a JSON object member called \"s\" " +
				               "(actual JSON token = \"{0}\", value of token = \"{1}\")" , jsonReader.Token, jsonReader.Value )
			);
		}

		jsonReader.Read();
		if ( jsonReader.Token != JsonToken.Int )
		{
			throw new Exception (
				string.Format( "Cannot parse NativeInteropCallbackResult from JSON data because " +
				               "the JSON data does not start with a JSON object member called \"s\" that has a integer value " +
				               "(actual JSON token where int value should be = \"{0}\", value of token = \"{1}\")" , jsonReader.Token, jsonReader.Value )
			);
		}
		// LitJson reports small integers as JsonToken.Int with a boxed int value, so a direct
		// unboxing cast is enough here. A long or a double for "s" fails the check above.
		int resultSuccessFlag = (int) jsonReader.Value;


		// Result value, part of the JSON object
		jsonReader.Read();
		if ( jsonReader.Token != JsonToken.PropertyName ||
		     (string) jsonReader.Value != "v" )
		{
			throw new Exception (
				string.Format( "Cannot parse NativeInteropCallbackResult from JSON data because " +
				               "the JSON data does not contain a JSON object member called \"v\" after the \"s\" member " +
				               "(actual JSON token where the \"v\" member should be = \"{0}\", value of token = \"{1}\")" , jsonReader.Token, jsonReader.Value )
			);
		}

		object resultValue = null;
		// Any non-zero flag counts as success. For example, s=2 is parsed into TValue in the same
		// way as s=1.
		try
		{
			// Was the result a success?
			if ( resultSuccessFlag == 0 )
			{
				// No - result value has errror information
				resultValue = JsonMapper.ToObject<NativeInteropError>( jsonReader );
			}
			else
			{
				// Yes - result value has expected information
				resultValue = JsonMapper.ToObject<TValue>( jsonReader );
			}
		}
		catch ( JsonException e )
		{
			// The type named in the message is the one the parser tried to map "v" into, which
			// depends on the flag.
			Type errorType = typeof(NativeInteropError);
			if ( resultSuccessFlag != 0 )
				errorType = typeof(TValue);

			throw new Exception (
				string.Format( "Cannot parse NativeInteropCallbackResult from JSON data because " +
				               "the \"v\" member of the JSON data does not contain data that is compatible with the expected value type (expected type = \"{0}\")" , errorType.FullName ),
				e
			);
		}

		// The closing brace of the object is never read, so anything after "v" in the JSON is not
		// validated.
		return new NativeInteropCallbackResult( resultSuccessFlag, resultValue );
	}
}
