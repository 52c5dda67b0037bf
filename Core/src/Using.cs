/*
 * Runs an optional start action at construction and the end action on each Dispose, so a using
 * block brackets work. Subclasses can assign _end themselves.
 */
namespace Core;

public class Using : IDisposable
{
	protected Using() { }

	protected Action _end;

	public Using( Action start, Action end )
	{
		_end = end;
		start?.Invoke();
	}

	public static Using Create( Action end ) { return new Using( end ); }
	public static Using Create( Action start, Action end ) { return new Using( start, end ); }

	public Using( Action end )
	{
		_end = end;
	}

	public void Dispose( )
	{
		if( _end != null )
			_end.Invoke();
	}
}
