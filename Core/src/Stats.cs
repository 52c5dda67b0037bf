using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace Core;

/// <summary>
/// Marks an int property as a stat field that <see cref="StatsDeltaApplier"/> adds
/// matching delta values onto.
/// </summary>
[AttributeUsage( AttributeTargets.Property )]
public class StatFieldAttribute : Attribute
{

}

/// <summary>
/// In-place compute: <c>target.&lt;stat&gt; += deltas.&lt;stat&gt;</c> for every
/// readable and writable int [StatField] property on <c>TTarget</c> that has a matching
/// readable int property on <c>TDelta</c>.
///
/// <para>
/// The applier for each type pair is compiled once from an expression tree and cached,
/// so per-call work is reflection-free.
/// </para>
/// </summary>
public static class StatsDeltaApplier
{
	/// <summary>
	/// Keyed by the static generic types, not the runtime types of the arguments; a derived
	/// instance uses the applier built for its declared type.
	/// </summary>
	private static readonly ConcurrentDictionary<(Type T, Type D), Action<object, object>> _cache =
		new( );

	public static void ApplyDeltas<TTarget, TDelta>( TTarget target, TDelta deltas )
		where TTarget : class
		where TDelta : class
	{
		ArgumentNullException.ThrowIfNull( target, nameof( target ) );
		ArgumentNullException.ThrowIfNull( deltas, nameof( deltas ) );
		// GetOrAdd may run CompileApplier more than once under contention; only one result is
		// kept, and the duplicates are harmless.
		var closure = _cache.GetOrAdd(
			(typeof( TTarget ), typeof( TDelta )),
			k => CompileApplier( k.T, k.D ) );
		closure( target!, deltas! );
	}

	private static Action<object, object> CompileApplier( Type targetType, Type deltaType )
	{
		// Synthesize:  ((TT)target).X = ((TT)target).X + ((DT)deltas).X;
		//              when ((DT)deltas).X != 0
		// (the != 0 guard avoids writing back identical values.)
		// One such statement per [StatField] property that has a matching public int getter
		// on the delta; properties without a delta partner are skipped.

		var targetParameter = Expression.Parameter( typeof( object ), "target" );
		// Both parameters are typed object so one delegate shape fits every type pair; the casts
		// below restore the concrete types.
		var deltasParameter = Expression.Parameter( typeof( object ), "deltas" );
		var castTarget      = Expression.Convert( targetParameter, targetType );
		var castDelta       = Expression.Convert( deltasParameter, deltaType );

		var assignments = new List<Expression>( );
		foreach( var p in targetType.GetProperties( ).Where( p =>
			p.GetCustomAttribute<StatFieldAttribute>() != null
			&& p.PropertyType == typeof( int )
			&& p.CanRead
			&& p.CanWrite ) )
		{
			var dp = deltaType.GetProperty( p.Name );
			// A delta property that is missing, not int, or write-only is skipped rather than
			// throwing.
			if( dp?.PropertyType != typeof( int ) || !dp.CanRead )
				continue;

			var tProp = Expression.Property( castTarget, p );
			var dProp = Expression.Property( castDelta, dp );
			// Expression.Add is unchecked, so an overflowing sum wraps around instead of throwing.
			var add   = Expression.Add( tProp, dProp );
			var set   = Expression.Assign( Expression.Property( castTarget, p ), add );
			// Adding zero would change nothing, so the setter is only called for nonzero deltas.
			var guard = Expression.IfThen(
				Expression.NotEqual( dProp, Expression.Constant( 0 ) ),
				set );
			assignments.Add( guard );
		}

		if( assignments.Count == 0 )
			return ( _, _ ) => { };   // nothing to do for this pair

		var body   = Expression.Block( assignments );
		var lambda = Expression.Lambda<Action<object, object>>( body, targetParameter, deltasParameter );
		return lambda.Compile( );
	}
}
