/*
 * Gives each Action type with zero to four parameters a static do-nothing Empty property and a
 * WrapError extension. WrapError returns a new delegate that runs the original inside try/catch
 * and passes any exception to the error callback instead of letting it propagate.
 */
namespace Core.Extensions;

using System;

public static class ActionExtension
{
	/// <summary>
	/// This extension block lets callers write Action&lt;T1, T2, T3, T4&gt;.Empty as a do-nothing
	/// default.
	/// </summary>
	extension<T1, T2, T3, T4>( Action<T1, T2, T3, T4> )
	{
		public static Action<T1, T2, T3, T4> Empty => ( _, _, _, _ ) => { };
	}

	/// <summary>
	/// The exception is swallowed once fError has run. A null self makes the wrapper a no-op, and a
	/// null fError drops the exception without a trace.
	/// </summary>
	public static Action<T1, T2, T3, T4> WrapError<T1, T2, T3, T4>( this Action<T1, T2, T3, T4> self, Action<System.Exception> fError )
		=> ( arg1, arg2, arg3, arg4 ) =>
		{
			try
			{
				self?.Invoke( arg1, arg2, arg3, arg4 );
			}
			catch( System.Exception ex )
			{
				fError?.Invoke( ex );
			}
		};

	extension<T1, T2, T3>( Action<T1, T2, T3> )
	{
		public static Action<T1, T2, T3> Empty => ( _, _, _ ) => { };
	}

	public static Action<T1, T2, T3> WrapError<T1, T2, T3>( this Action<T1, T2, T3> self, Action<System.Exception> fError )
		=> ( arg1, arg2, arg3 ) =>
		{
			try
			{
				self?.Invoke( arg1, arg2, arg3 );
			}
			catch( System.Exception ex )
			{
				fError?.Invoke( ex );
			}
		};

	extension<T1, T2>( Action<T1, T2> )
	{
		public static Action<T1, T2> Empty => ( _, _ ) => { };
	}

	public static Action<T1, T2> WrapError<T1, T2>( this Action<T1, T2> self, Action<System.Exception> fError )
		=> ( arg1, arg2 ) =>
		{
			try
			{
				self?.Invoke( arg1, arg2 );
			}
			catch( System.Exception ex )
			{
				fError?.Invoke( ex );
			}
		};

	extension<T>( Action<T> )
	{
		public static Action<T> Empty => _ => { };
	}

	public static Action<T> WrapError<T>( this Action<T> self, Action<System.Exception> fError )
		=> arg1 =>
		{
			try
			{
				self?.Invoke( arg1 );
			}
			catch( System.Exception ex )
			{
				fError?.Invoke( ex );
			}
		};

	extension( Action )
	{
		public static Action Empty => () => { };
	}

	public static Action WrapError( this Action self, Action<System.Exception> fError )
		=> () =>
		{
			try
			{
				self?.Invoke();
			}
			catch( System.Exception ex )
			{
				fError?.Invoke( ex );
			}
		};
}
