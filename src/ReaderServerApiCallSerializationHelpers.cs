/*
 * Reads typed members out of LitJson objects returned by a reader server API call, and turns any
 * missing or mistyped value into a LowLevelReaderServerApiException tied to that call. Each scalar
 * Get*Member method calls GetRequiredMember or GetOptionalMember, which deal with an absent
 * member, and then GetExistingMember, which casts the JsonData to bool, int or string and passes
 * it to a converter lambda. Timestamps, enums and decimals arrive as JSON strings and are
 * converted by the Parse*String helpers. Arrays and objects have their own Required, Optional and
 * Existing methods, and the Generate*String methods write the same string forms back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;


internal class ReaderServerApiCallSerializationHelpers {
	/// <summary>
	/// Second step of every scalar read: it gets the value already cast to TInput and builds the
	/// result, so a bool read returns its input unchanged and a timestamp read parses it. The call
	/// is passed in so that parse failures can be reported against it.
	/// </summary>
	public delegate TReturn ValueConverterDelegate<TInput, TReturn>(ReaderServerApiCall apiCall, TInput val);

	public static bool GetRequiredBooleanMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<bool, bool>(apiCall, jsonObject, memberName, "boolean",
			(ReaderServerApiCall serverApiCall, bool val) => {
				return val;
			}
		);
	}

	public static bool? GetOptionalBooleanMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetOptionalMember<bool, bool?>(apiCall, jsonObject, memberName, "boolean",
			(ReaderServerApiCall serverApiCall, bool val) => {
				return val;
			}
		);
	}

	public static int GetRequiredIntegerMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<int, int>(apiCall, jsonObject, memberName, "integer",
			(ReaderServerApiCall serverApiCall, int val) => {
				return val;
			}
		);
	}

	public static int? GetOptionalIntegerMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetOptionalMember<int, int?>(apiCall, jsonObject, memberName, "integer",
			(ReaderServerApiCall serverApiCall, int val) => {
				return val;
			}
		);
	}

	public static string GetRequiredStringMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<string, string>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return val;
			}
		);
	}

	public static string GetOptionalStringMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetOptionalMember<string, string>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return val;
			}
		);
	}

	/// <summary>
	/// The member is read as a string because JSON has no timestamp type; a member that is not a
	/// string fails in GetExistingMember before ParseTimestampString runs.
	/// </summary>
	public static DateTime GetRequiredTimestampMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<string, DateTime>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseTimestampString(serverApiCall, val, memberName);
			}
		);
	}

	public static DateTime? GetOptionalTimestampMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetOptionalMember<string, DateTime?>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseTimestampString(serverApiCall, val, memberName);
			}
		);
	}

	public static TEnum GetRequiredEnumMember<TEnum>(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<string, TEnum>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseEnumString<TEnum>(serverApiCall, val, memberName);
			}
		);
	}

	/// <summary>
	/// The struct constraint is what makes TEnum? legal here; the required variant returns TEnum
	/// directly and needs no constraint.
	/// </summary>
	public static TEnum? GetOptionalEnumMember<TEnum>(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) where TEnum : struct {
		return GetOptionalMember<string, TEnum?>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseEnumString<TEnum>(serverApiCall, val, memberName);
			}
		);
	}

	/// <summary>
	/// Decimals are expected as JSON strings, so a member holding a bare JSON number is reported as
	/// the wrong type rather than converted.
	/// </summary>
	public static Decimal GetRequiredDecimalMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetRequiredMember<string, Decimal>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseDecimalString(serverApiCall, val, memberName);
			}
		);
	}

	public static Decimal? GetOptionalDecimalMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		return GetOptionalMember<string, Decimal?>(apiCall, jsonObject, memberName, "string",
			(ReaderServerApiCall serverApiCall, string val) => {
				return ParseDecimalString(serverApiCall, val, memberName);
			}
		);
	}

	/// <summary>
	/// Only absence is rejected here; the type check is left to GetExistingArrayMember, which the
	/// optional variant shares.
	/// </summary>
	public static JsonData GetRequiredArrayMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		if (!((IDictionary)jsonObject).Contains(memberName)) {
			throw new LowLevelReaderServerApiException(apiCall, "Missing required return value member \"" + memberName + "\"");
		}

		return GetExistingArrayMember(apiCall, jsonObject, memberName);
	}

	/// <summary>
	/// Returns null only when the member is absent or null; a member that is present but not an array
	/// still throws.
	/// </summary>
	public static JsonData GetOptionalArrayMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		if (!((IDictionary)jsonObject).Contains(memberName) || jsonObject[memberName] == null) {
			return null;
		}

		return GetExistingArrayMember(apiCall, jsonObject, memberName);
	}

	/// <summary>
	/// Assumes the member exists, since both callers check for it first.
	/// </summary>
	public static JsonData GetExistingArrayMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		JsonData memberValue = jsonObject[memberName];

		if (!(memberValue.IsArray)) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" is not of the correct type (expected an array, found a {1})", memberName, memberValue.GetJsonType()));
		}

		return memberValue;
	}

	/// <summary>
	/// An absent member, a non-array, or any single non-string element throws, so the caller gets
	/// either every element as a string or an exception. An empty JSON array yields an empty list,
	/// pre-sized to the array's Count.
	/// </summary>
	public static List<string> GetRequiredStringArrayMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		JsonData jsonArray = GetRequiredArrayMember(apiCall, jsonObject, memberName);
		List<string> strList = new List<string>(jsonArray.Count);

		foreach (JsonData arrayElem in jsonArray) {
			if (!(arrayElem.IsString)) {
				throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" is not of the correct type (expected an array of strings, found an array containing at least one element of type {1})", memberName, arrayElem.GetJsonType()));
			}

			strList.Add((string)arrayElem);
		}

		return strList;
	}

	/// <summary>
	/// Iterator: nothing is checked until the caller enumerates, so elements before a non-object
	/// element have already been yielded when the exception is thrown. memberName is used only in
	/// the error message.
	/// </summary>
	public static IEnumerable EnumerateObjectArrayElements(ReaderServerApiCall apiCall, JsonData jsonArray, string memberName) {
		foreach (JsonData arrayElem in jsonArray) {
			if (!(arrayElem.IsObject)) {
				throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" is not of the correct type (expected an array of objects, found an array containing at least one element of type {1})", memberName, arrayElem.GetJsonType()));
			}

			yield return arrayElem;
		}
	}

	public static JsonData GetRequiredObjectMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		if (!((IDictionary)jsonObject).Contains(memberName)) {
			throw new LowLevelReaderServerApiException(apiCall, "Missing required return value member \"" + memberName + "\"");
		}

		return GetExistingObjectMember(apiCall, jsonObject, memberName);
	}

	/// <summary>
	/// Returns null only when the member is absent or null; a member that is present but not an
	/// object still throws.
	/// </summary>
	public static JsonData GetOptionalObjectMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		if (!((IDictionary)jsonObject).Contains(memberName) || jsonObject[memberName] == null) {
			return null;
		}

		return GetExistingObjectMember(apiCall, jsonObject, memberName);
	}

	public static JsonData GetExistingObjectMember(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName) {
		JsonData memberValue = jsonObject[memberName];

		if (!(memberValue.IsObject)) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" is not of the correct type (expected an object, found a {1})", memberName, memberValue.GetJsonType()));
		}

		return memberValue;
	}

	/// <summary>
	/// The format fixes seconds precision and a literal "+0000" suffix, so a "Z" suffix, any other
	/// offset or fractional seconds throw FormatException. AssumeUniversal together with
	/// AdjustToUniversal gives a DateTime of Kind Utc with the same clock time as the string.
	/// </summary>
	public static DateTime ParseTimestampString(string timestampStr) {
		return DateTime.ParseExact(timestampStr, "yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
	}

	/// <summary>
	/// Overload used by the member readers: the FormatException becomes an API exception that names
	/// the member and the bad string, with the original kept as the inner exception.
	/// </summary>
	public static DateTime ParseTimestampString(ReaderServerApiCall apiCall, string timestampStr, string memberName) {
		try {
			return ParseTimestampString(timestampStr);
		}
		catch (FormatException x) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" contains invalid timestamp string \"{1}\"", memberName, timestampStr), x);
		}
	}

	/// <summary>
	/// ToUniversalTime runs first so that the hard-coded "+0000" is true; a value of Kind
	/// Unspecified is treated as local time. T, + and the zeros are copied literally, which gives
	/// the shape ParseTimestampString expects, with fractional seconds dropped.
	/// </summary>
	public static string GenerateTimestampString(DateTime dateTime) {
		return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss+0000", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Enum.Parse is case-sensitive here. It also accepts a comma-separated list of names or a
	/// digit string. An unknown name raises ArgumentException, which is rewrapped with the member
	/// name and the enum type.
	/// </summary>
	public static TEnum ParseEnumString<TEnum>(ReaderServerApiCall apiCall, string enumStr, string memberName) {
		Type enumType = typeof(TEnum);

		try {
			return (TEnum)Enum.Parse(enumType, enumStr);
		}
		catch (ArgumentException x) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" contains invalid enumeration string \"{1}\" for enumeration type {2}", memberName, enumStr, enumType.FullName), x);
		}
	}

	/// <summary>
	/// Enum.GetName returns null for a value that has no named member.
	/// </summary>
	public static string GenerateEnumString<TEnum>(TEnum enumVal) {
		return Enum.GetName(typeof(TEnum), enumVal);
	}

	/// <summary>
	/// InvariantCulture makes "." the decimal separator whatever the device locale, so "12.50"
	/// parses to 12.50m. Decimal.Parse's default Number style does not accept exponent notation.
	/// </summary>
	public static Decimal ParseDecimalString(string decimalStr) {
		return Decimal.Parse(decimalStr, CultureInfo.InvariantCulture);
	}

	public static Decimal ParseDecimalString(ReaderServerApiCall apiCall, string decimalStr, string memberName) {
		try {
			return ParseDecimalString(decimalStr);
		}
		catch (FormatException x) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" contains invalid decimal string \"{1}\"", memberName, decimalStr), x);
		}
	}

	public static TReturn GetRequiredMember<TIntermediate, TReturn>(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName, string typeDesc, ValueConverterDelegate<TIntermediate, TReturn> valConverter) {
		if (!((IDictionary)jsonObject).Contains(memberName)) {
			throw new LowLevelReaderServerApiException(apiCall, "Missing required return value member \"" + memberName + "\"");
		}

		return GetExistingMember(apiCall, jsonObject, memberName, typeDesc, valConverter);
	}

	/// <summary>
	/// A missing or null member gives default(TReturn): null for the nullable and string results, so
	/// callers can tell "absent" apart from false, 0 or an empty string.
	/// </summary>
	public static TReturn GetOptionalMember<TIntermediate, TReturn>(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName, string typeDesc, ValueConverterDelegate<TIntermediate, TReturn> valConverter) {
		// The second test treats a member that is present but holds JSON null the same as an
		// absent one.
		if (!((IDictionary)jsonObject).Contains(memberName) || jsonObject[memberName] == null) {
			return default(TReturn);
		}

		return GetExistingMember(apiCall, jsonObject, memberName, typeDesc, valConverter);
	}

	/// <summary>
	/// TIntermediate chooses which JsonData explicit conversion is used. The round trip through
	/// object is needed because C# cannot convert JsonData straight to a generic type parameter.
	/// LitJson throws InvalidCastException when the stored JSON type differs, for example a double
	/// read as int, and that is reported with the type actually found.
	/// </summary>
	public static TReturn GetExistingMember<TIntermediate, TReturn>(ReaderServerApiCall apiCall, JsonData jsonObject, string memberName, string typeDesc, ValueConverterDelegate<TIntermediate, TReturn> valConverter) {
		JsonData memberValue = jsonObject[memberName];
		TIntermediate tIntermediate;

		try {
			Type intermediateType = typeof(TIntermediate);

			if (intermediateType == typeof(bool)) {
				tIntermediate = (TIntermediate)(object)(bool)memberValue;
			}
			else if (intermediateType == typeof(int)) {
				tIntermediate = (TIntermediate)(object)(int)memberValue;
			}
			else if (intermediateType == typeof(string)) {
				tIntermediate = (TIntermediate)(object)(string)memberValue;
			}
			else {
				// Only bool, int and string are supported; this ArgumentException is outside the
				// catch and escapes unwrapped.
				throw new ArgumentException("Unsupported intermediate type specified", "TIntermediate");
			}
		}
		catch (InvalidCastException x) {
			throw new LowLevelReaderServerApiException(apiCall, string.Format("Return value member \"{0}\" is not of the correct type (expected a {1}, found a {2})", memberName, typeDesc, memberValue.GetJsonType()), x);
		}

		// The converter runs outside the try block, so its own exceptions, such as a parse error,
		// are not reported as type mismatches.
		return valConverter(apiCall, tIntermediate);
	}
}
