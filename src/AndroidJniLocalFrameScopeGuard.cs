using System;
using UnityEngine;

/// <summary>
/// Reserves a JNI local reference frame for the length of a using block, so the local references
/// made inside it are released when the block ends, on every path.
/// </summary>
public class AndroidJniLocalFrameScopeGuard : IDisposable
{
	public AndroidJniLocalFrameScopeGuard(int capacity)
	{
		AndroidJNI.PushLocalFrame(capacity);
	}

	public void Dispose()
	{
		AndroidJNI.PopLocalFrame(IntPtr.Zero);
	}
}
