using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Policy;

public sealed partial class PolicyRetry
{
	public Func<HttpRequestException, bool> ShouldRetry { get; set; }

	/// <summary>
	/// Absorbed transient failures before falling back to <see cref="ShouldRetry"/>.
	/// </summary>
	public int MaxTransientRetries { get; set; } = 3;

	/// <summary>
	/// Delay per transient attempt; the last entry repeats if MaxTransientRetries exceeds it.
	/// </summary>
	public IReadOnlyList<TimeSpan> TransientBackoff { get; set; } = new[]
	{
		TimeSpan.FromMilliseconds( 250 ),
		TimeSpan.FromMilliseconds( 750 ),
		TimeSpan.FromMilliseconds( 2000 )
	};

	public PolicyRetry( Func<HttpRequestException, bool> shouldRetry = null )
	{
		// With no predicate nothing is resent, so failures propagate after the transient budget.
		ShouldRetry = shouldRetry ?? ( ex => false );
	}

	public T Execute<T>( Func<T> action )
	{
		// There is no attempt limit here; a ShouldRetry that keeps returning true loops forever
		// with no delay.
		while( true )
		{
			try
			{
				return action();
			}
			catch( HttpRequestException ex )
			{
				// Checked before ShouldRetry, so no predicate can resend a 409.
				if( ConflictIs( ex ) )
					throw;

				if( ShouldRetry( ex ) )
					continue;

				throw;
			}
		}
	}

	public void Execute( Action action )
	{
		Execute<object>( () =>
		{
			action();
			return null;
		} );
	}
}

// Async retry surface and configuration.
//
// NOTE: `action` is retried WHOLE. Only idempotent, stream-free work belongs
// under ExecuteAsync.
public sealed partial class PolicyRetry
{
	/// <summary>
	/// When true, dropped connections are retried silently even if the caller passed retryTransient
	/// false.
	/// </summary>
	public bool NetworkDropResendAlways { get; set; }

	// Optional sink for the retry diagnostics below.
	public Action<string> Log { get; set; }

	public void ConfigureFrom( Microsoft.Extensions.Configuration.IConfiguration section )
	{
		if( section == null )
			return;

		// Negative or unparsable values leave the current setting; 0 disables silent retries.
		if( int.TryParse( section[ "MaxTransientRetries" ], out var max ) && max >= 0 )
			MaxTransientRetries = max;

		var list = new List<TimeSpan>();
		foreach( var item in section.GetSection( "TransientBackoff" ).GetChildren() )
		{
			if( TimeSpan.TryParse( item.Value, out var ts ) && ts >= TimeSpan.Zero )
				list.Add( ts );
		}
		// An empty or fully invalid list keeps the existing back-off instead of clearing it.
		if( list.Count > 0 )
			TransientBackoff = list;

		if( bool.TryParse( section[ "NetworkDropResendAlways" ], out var resend ) )
			NetworkDropResendAlways = resend;
	}

	// Async sibling. Retries transient HttpRequestExceptions up to
	// MaxTransientRetries with TransientBackoff delays; after that, or for any
	// other HttpRequestException, it defers to ShouldRetry (which, with no
	// predicate, is false → the original exception propagates).
	public async Task<T> ExecuteAsync<T>( Func<Task<T>> action, CancellationToken cancellationToken = default, bool retryTransient = false )
	{
		if( action == null )
			throw new ArgumentNullException( nameof(action) );

		int transientTries = 0;

		while( true )
		{
			// Checked before each attempt, so a cancelled token stops the loop even while
			// ShouldRetry keeps granting resends.
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				return await action().ConfigureAwait( false );
			}
			catch( HttpRequestException ex )
			{
				if( ConflictIs( ex ) )
					throw;

				// Connect failures are always eligible, because the request never reached the
				// server; gateway status codes need retryTransient.
				bool transientEligible = ConnectFailureIs( ex )
					|| ( retryTransient && TransientIs( ex ) );

				bool transient = transientEligible
					|| ( ( retryTransient || NetworkDropResendAlways ) && NetworkDropIs( ex ) );

				// Counts only silent retries; e.g. with MaxTransientRetries 3 there are at most
				// four attempts before ShouldRetry is consulted.
				if( transient && transientTries < MaxTransientRetries )
				{
					transientTries++;
					var delay = TransientDelay( transientTries );
					Log?.Invoke( $"Retry {transientTries}/{MaxTransientRetries} in {delay.TotalMilliseconds:F0}ms — {FailureDescribe(ex)}" );
					await Task.Delay( delay, cancellationToken ).ConfigureAwait( false );
					continue;
				}

				// Say why no silent retry happened, rather than falling straight into
				// ShouldRetry and leaving the log indistinguishable from a non-transient failure.
				Log?.Invoke( "Not retrying silently ("
					+ ( transientTries > 0 ? $"{transientTries} silent attempt(s) used" : "not eligible" )
					+ ") — " + FailureDescribe( ex ) );

				if( ShouldRetry( ex ) )
				{
					// A resend granted by the caller starts with a fresh transient budget.
					transientTries = 0;
					// Without the reset, a granted resend would reach ShouldRetry after one
					// transient failure and never get silent retries again.
					continue;
				}

				throw;
			}
		}
	}

	// 409 Conflict is never retried.
	private static bool ConflictIs( HttpRequestException ex )
		=> ex.StatusCode == HttpStatusCode.Conflict;

	private static bool TransientIs( HttpRequestException ex ) =>
		ex.StatusCode is HttpStatusCode.BadGateway
					  or HttpStatusCode.ServiceUnavailable
					  or HttpStatusCode.GatewayTimeout;

	// Failures while establishing the connection: the request never reached the server.
	private static bool ConnectFailureIs( HttpRequestException ex )
	{
		return ex.HttpRequestError is HttpRequestError.NameResolutionError
			or HttpRequestError.ConnectionError
			or HttpRequestError.SecureConnectionError;
	}

	// A transport-level failure that never produced an HTTP response, detected off the
	// typed socket cause in the inner exception chain.
	private static bool NetworkDropIs( HttpRequestException ex )
	{
		// Any status code means a response arrived, so it is not a drop.
		if( ex.StatusCode != null )
			return false;

		var socketError = SocketErrorFind( ex );
		return socketError is SocketError.NetworkReset
			or SocketError.ConnectionAborted
			or SocketError.ConnectionReset
			or SocketError.TimedOut;
	}

	private static SocketError? SocketErrorFind( HttpRequestException ex )
	{
		for( Exception cur = ex.InnerException; cur != null; cur = cur.InnerException )
		{
			if( cur is SocketException se )
				return se.SocketErrorCode;
		}
		return null;
	}

	// Log-only context: the condition the next attempt's policy acts on.
	private static string FailureDescribe( HttpRequestException ex )
	{
		var status = ex.StatusCode is HttpStatusCode code ? $"HTTP {(int)code}" : ex.HttpRequestError.ToString();
		var socket = SocketErrorFind( ex );
		return socket != null ? $"{status}/{socket}: {ex.Message}" : $"{status}: {ex.Message}";
	}

	private TimeSpan TransientDelay( int attempt )
	{
		var list = TransientBackoff;
		// A null or empty list falls back to a fixed 250 ms rather than failing.
		if( list == null || list.Count == 0 )
			return TimeSpan.FromMilliseconds( 250 );

		// The attempt is clamped to 1..Count; e.g. attempt 5 with three entries gives index 2,
		// 2000 ms by default.
		int idx = Math.Min( Math.Max( attempt, 1 ), list.Count ) - 1;
		return list[ idx ];
	}

	public Task ExecuteAsync( Func<Task> action, CancellationToken cancellationToken = default, bool retryTransient = false )
		=> ExecuteAsync( async () =>
		{
			await action().ConfigureAwait( false );
			return 0;
		}, cancellationToken, retryTransient );
}
