using System;
using System.Collections.Generic;

/// <summary>
/// Class that provides a method for converting native-interop exceptions into <see cref="NativeInteropError"/> objects.
/// </summary>
public static class NativeInteropExceptionTranslator
{
	// Registry of all translator functions that have been registered
	private static List<ExceptionTranslatorEntry> translatorEntries;

	// Static constructor

	static NativeInteropExceptionTranslator()
	{
		// Registration and lookup are not synchronized, so all translators should be registered
		// before any translation runs.
		translatorEntries = new List<ExceptionTranslatorEntry>();
	}

	/// <summary>
	/// Register an exception translator function for native-interop.  This function will be called whenever
	/// any code calls the <see cref="TranslateException"/> method on an exception of the
	/// same type or an exception that derives from the same type.
	/// </summary>
	/// <param name="exceptionType">The native-interop exception type.</param>
	/// <param name="translatorFunc">The native-interop translator function.</param>
	public static void RegisterExceptionTranslatorFunc( Type exceptionType , ExceptionTranslatorFunc translatorFunc )
	{
		// Find the last translator entry, starting from the end, whose exception type is a superclass
		// of the exception type being registered.
		int ins = translatorEntries.Count - 1;
		// A type that is not a subclass of any registered type gives ins = -1, so it is inserted
		// at index 0. For example, with [Exception, DownloadException] registered, registering
		// IOException inserts it after Exception, at index 1.
		for( ; ins >= 0 ; ins-- )
		{
			ExceptionTranslatorEntry entry = translatorEntries[ ins ];

			// IsSubclassOf is false for the same type. Registering one type twice therefore places
			// the second entry before the first, and the older entry still wins the reverse
			// search.
			if ( exceptionType.IsSubclassOf( entry.exceptionType ) )
			{
				break;
			}
		}


		// Insert the new translator entry right after the entry we found.  Doing this should guarantee that
		// the last translator func we call is the one for the exception type that's the most-derived one (i.e.
		// the one with the highest depth in the class hierarchy).  Since that entry will go after all
		// other exception superclass entries in the list, we shouldn't be replacing any existing ones.
		translatorEntries.Insert( ins + 1 , new ExceptionTranslatorEntry( exceptionType , translatorFunc ) );
	}
	
	/// <summary>
	/// Converts an exception to a native-interop error object.
	/// </summary>
	/// <returns>The native-interop error representation of the exception.</returns>
	/// <param name="e">The native-interop exception.</param>
	public static NativeInteropError TranslateException( Exception e )
	{
		// Null is rejected up front so that the type match below never sees a null exception.
		if ( e == null )
			throw new Exception( "Cannot translate null exception to native-interop error format" );


		// Go in reverse order through the list, starting from the end.  Entries for derived exception
		// types are placed after the entries for their superclasses, so the most-derived match is found first.
		for ( int i = translatorEntries.Count - 1 ; i >= 0  ; i-- )
		{
			ExceptionTranslatorEntry entry = translatorEntries[ i ];

			// IsInstanceOfType also matches subclasses, so an unregistered derived type falls back
			// to its nearest registered base, provided it was inserted as described above.
			if ( entry.exceptionType.IsInstanceOfType( e ) )
			{
				// We found a translator function for this type of exception, so call it
				return entry.translatorFunc( e );
			}
		}


		// We didn't find a translator function for this type of exception
		throw new Exception (
			string.Format( "Do not know how to translate exception of type \"{0}\" to native-interop error format (exception details = \"{1}\")" , e.GetType().FullName , e.ToString() )
		);
	}
	
	// Types
	
	/// <summary>
	/// Exception translator function delegate.
	/// </summary>
	public delegate NativeInteropError ExceptionTranslatorFunc( Exception e );
	
	/// <summary>
	/// Represents an entry in the registry of registered translator functions.
	/// </summary>
	private class ExceptionTranslatorEntry
	{
		// Constructor

		public ExceptionTranslatorEntry( Type exceptionType , ExceptionTranslatorFunc translatorFunc )
		{
			this.exceptionType = exceptionType;
			this.translatorFunc = translatorFunc;
		}

		#region Members

		public Type exceptionType;
		public ExceptionTranslatorFunc translatorFunc;
		#endregion
	}
}
