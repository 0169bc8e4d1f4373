using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Registry of reading engines keyed by BookEngineId. It holds managed engines found by reflection
/// and native engines reported by the "game" library.
/// </summary>
public class BookEngineManager {

	// dictionary for book engine clients
	private Dictionary<string, IBookEngine> bookEngines;

	public BookEngineManager()
	{
		bookEngines = new Dictionary<string, IBookEngine>();

		// iterate though the reflection to find the book engines
		Assembly assembly = Assembly.GetExecutingAssembly();
		foreach (Type type in assembly.GetTypes())
		{
			// Only types with a public parameterless constructor are created; an engine that needs
			// arguments is skipped without notice.
			if (type.GetInterfaces().Contains(typeof(IBookEngine)) &&
			    type.GetConstructor(Type.EmptyTypes) != null)
			{
				ConstructorInfo costructor = type.GetConstructor(Type.EmptyTypes);
				IBookEngine bookEngine = (IBookEngine)costructor.Invoke(null);
				// The indexer replaces an engine that has the same id, so the engine found last
				// wins.
				bookEngines[bookEngine.BookEngineId] = bookEngine;
				Debug.Log("add book_engine:"+bookEngine.BookEngineId);
			}
		}

		// Native engines are added after the reflected ones, so a native engine with the same id
		// replaces the managed one.
		AddTelrotecBookEngines();
	}

	[DllImport("game", EntryPoint="GetAvailableTelrotecBookEnginesNative")]
	public static extern void GetAvailableTelrotecBookEnginesNative(out IntPtr book_engines, out Int32 num_of_engines);

	[DllImport("game", EntryPoint="FreeUnManagedMemoryNative")]
	public static extern void FreeUnManagedMemoryNative(ref IntPtr book_engines, Int32 num_of_engines);

	public string[] getAvailableBookEngine()
	{
		string[] names = new string[bookEngines.Count];
		bookEngines.Keys.CopyTo(names, 0);
		return names;
	}

	public IBookEngine getBookEngineByName(String name)
	{
		// Throws KeyNotFoundException for an unknown name; both launchers depend on that.
		return bookEngines[name];
	}

	
	//copy names from native books engine
	//WARNING: If multiple book engines use the same name, the second instance will overwrite the first instance.
	private void AddTelrotecBookEngines()
	{
		int num_of_engines = 0; 
		IntPtr book_engines_unmanaged;
		String[] engine_names;
		IntPtr[] engine_name_pointers;

		// The native side fills an array of num_of_engines ANSI string pointers that must be
		// released by FreeUnManagedMemoryNative.
		GetAvailableTelrotecBookEnginesNative(out book_engines_unmanaged, out num_of_engines);
		engine_name_pointers= new IntPtr[num_of_engines];
		// Copy the array.
		engine_names = new string[num_of_engines];
		Marshal.Copy(book_engines_unmanaged, engine_name_pointers, 0, num_of_engines);
		
		// Copy pointers to strings into the array.
		for(int i=0; i < num_of_engines; i++)
		{
			engine_names[i] = Marshal.PtrToStringAnsi(engine_name_pointers[i]);
			TelrotecBookEngine book_engine = new TelrotecBookEngine(engine_names[i]);
			bookEngines[book_engine.BookEngineId] = (IBookEngine)book_engine;
			Debug.Log("add new telrotec book engine:"+engine_names[i]);
		}
		
		// Frees the native array only after every string has been copied into managed memory. The
		// free is skipped if anything above throws.
		FreeUnManagedMemoryNative(ref book_engines_unmanaged, num_of_engines);
	}

}
