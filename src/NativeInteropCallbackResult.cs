/*
 * Parsed callback result: s of 0 marks an error, whose NativeInteropError is in v.
 */
using LitJson;

public class NativeInteropCallbackResult
{
	public int s;
	public object v;


	// Constructors

	public NativeInteropCallbackResult()
	{
		s = 0;
		v = null;
	}

	public NativeInteropCallbackResult( int s, object v )
	{
		this.s = s;
		this.v = v;
	}
}
