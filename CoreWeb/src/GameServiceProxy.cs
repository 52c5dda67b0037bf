using Core.Policy;
namespace Core.Web
{
    using Core.Extensions; // your extensions
    using DbEltavan;
    using Domain;
    using Microsoft.AspNetCore.Http.Connections;
    using Microsoft.AspNetCore.SignalR.Client;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Models;
    using Models.DTO;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Http.Headers;
    using System.Net.Http.Json;
    using System.Net.Sockets;

    public class GameServiceProxy : IDisposable, IAsyncDisposable
    {
        private HubConnection? _connection;
        private readonly HttpClient _httpAuth;
        private readonly HttpClient _httpGame;
        // ==== Hub (SignalR) ====
       
        private IConfiguration _configuration;
        private ILogger<GameServiceProxy> _logger;
        // Simulated-poor-connection mode (set via the -slowConnectMs command-line switch):
        // delay once before the first successful connect to emulate high first-connect latency
        // and stress the proxy's connect/startup handling.
        private readonly int _simulateSlowConnectMs;
        private bool _slowConnectApplied;
        /// <summary>
        /// These flags are volatile because hub event handlers read them on other threads while
        /// disposal sets them.
        /// </summary>
        private volatile bool _shuttingDown;
        private volatile bool _isDisposed;
        private bool _hubEventsWired;
        // Static retry policy shared by all calls; eligible callers opt in with `retryTransient: true`.
        public static PolicyRetry Retry = new(null);

        /// <summary>
        /// This is the upper bound on PlayerSubscribed acknowledgements per call, including the
        /// first.
        /// </summary>
        private const int PlayerSubscribedMaxAttempts = 8;

        public Uri BaseAddress => _httpAuth.BaseAddress!;
        public Uri GameBaseAddress => _httpGame.BaseAddress!;

        /// <summary>
        /// The token is empty until TokenCreateAsync succeeds. The hub token provider and both
        /// Authorization headers take their value from that login.
        /// </summary>
        public string JWT { get; private set; } = string.Empty;
        // --- Concurrency guards ---
        private readonly SemaphoreSlim _hubCreateGate = new(1, 1);
        private readonly SemaphoreSlim _groupGate = new(1, 1);   // group add/remove/rejoin
        private readonly SemaphoreSlim _connectGate = new(1, 1);   // EnsureConnected/Force reconnect

        // Track desired group memberships to rejoin after reconnects:
        
        private readonly ConcurrentDictionary<Guid, byte> _groupMembership = new();
        public GameServiceProxy(IConfigurationRoot config, ILogger<GameServiceProxy> logger)
        {
            _configuration = config;
            _logger = logger;

            // Retry tuning is optional config: GameServiceProxy:Retry = { "MaxRetries": N, "DelayMilliseconds": N }.
            Retry.ConfigureFrom(config.GetSection("GameServiceProxy:Retry"));
            // Wire retry observability only when no logger was injected explicitly.
            Retry.Log ??= message => _logger.Warn($"Retry: {message}");

            // The switch defaults to 0, which turns the simulated delay off.
            _simulateSlowConnectMs = CommandLineArgs.FromEnvironment().Get<int>("slowConnectMs", 0);

            string baseUrl = _configuration.GetValue<string>("GameServiceProxy:BaseUrl", "");
            string authBaseUrl = _configuration.GetValue<string>("GameServiceProxy:AuthBaseUrl", "") ?? "";
            string gameBaseUrl = _configuration.GetValue<string>("GameServiceProxy:GameBaseUrl", "") ?? "";

            // When both AuthBaseUrl and GameBaseUrl are present they take precedence over BaseUrl.
            // Both gain a trailing slash so relative paths such as "Session/create" resolve
            // beneath them instead of replacing their last segment.
            if (authBaseUrl.IsNotNullOrWhiteSpace() && gameBaseUrl.IsNotNullOrWhiteSpace())
            {
                authBaseUrl = _configuration.GetValue<string>("GameServiceProxy:AuthBaseUrl", "");
                gameBaseUrl = _configuration.GetValue<string>("GameServiceProxy:GameBaseUrl", "");
                if (authBaseUrl.IsNullOrWhiteSpace())
                {
                    throw new InvalidOperationException("No GameServiceProxy:BaseUrl or AuthBaseUrl in appsettings.json");
                }
                if (gameBaseUrl.IsNullOrWhiteSpace())
                {
                    throw new InvalidOperationException("No GameServiceProxy:BaseUrl or GameBaseUrl in appsettings.json");
                }
                authBaseUrl = authBaseUrl.EnsureEnding('/');
                gameBaseUrl = gameBaseUrl.EnsureEnding('/');
            }
            else if (!baseUrl.IsNullOrWhiteSpace())
            {
                baseUrl = baseUrl.EnsureEnding('/');
                authBaseUrl = baseUrl + "auth/";
                gameBaseUrl = baseUrl + "game/";
            }

            // If neither form is configured the URL is still empty here, and the Uri constructor
            // in ClientCreate throws.
            _httpAuth = ClientCreate(authBaseUrl);
            _httpGame = ClientCreate(gameBaseUrl);
            

        }
        // Expose connection state changes to callers (e.g., MainWindow logs)
        public event EventHandler<SignalRConnectionStateEventArgs>? ConnectionStateChanged;

        /// <summary>
        /// Before the hub is created this reports Disconnected instead of throwing.
        /// </summary>
        public HubConnectionState ConnectionState => _connection?.State ?? HubConnectionState.Disconnected;
        public bool IsConnected => _connection?.State == HubConnectionState.Connected;

        // Raise helper
        protected virtual void OnConnectionStateChanged(HubConnectionState state, Exception? error = null)
        {
            _logger.Info($"SignalR State Changed: {state} {(error != null ? $"Error: {error.Message}" : "")}");
            ConnectionStateChanged?.Invoke(this, new SignalRConnectionStateEventArgs(state, error));
        }

        // -------------------------- 
        // Disposal
        // --------------------------
        public void Dispose()
        {
            // The synchronous path blocks on the asynchronous one, so both share the same teardown
            // order.
            this.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
        // Disposal
        public async ValueTask DisposeAsync()
        {
            // Both flags are set before StopAsync so that the Closed and Reconnected handlers,
            // which run during the stop, see shutdown and do not reconnect.
            _isDisposed = true;
            _shuttingDown = true;

            try
            {
                if (_connection is not null)
                {
                    // Stop and dispose failures are swallowed so disposal always reaches the
                    // HttpClient cleanup.
                    try 
                    { 
                        await _connection.StopAsync().ConfigureAwait(false); 
                    } 
                    catch 
                    { 
                    }
                    try 
                    { 
                        await _connection.DisposeAsync().ConfigureAwait(false); 
                    } 
                    catch 
                    { 
                    }
                }
            }
            finally
            {
            
                // The finally block disposes both clients even if connection teardown throws.
                _httpAuth.Dispose();
            
                _httpGame.Dispose();
            }
        }

        // =========================================================
        // Hub (SignalR)
        // =========================================================
        // Ensures there is exactly one active HubConnection instance and it's Connected.
        // Safe to call repeatedly.
        protected async Task HubConnectionCreate()
        {
            // Creation, configuration and the first start are serialised so that concurrent
            // warm-up, login and group-join paths cannot build two connections or call StartAsync
            // twice.
            await _hubCreateGate.WaitAsync().ConfigureAwait(false);
            try
            {
                // After disposal or shutdown this becomes a no-op, so late callbacks cannot
                // resurrect a stopped connection.
                if (_isDisposed || _shuttingDown) return;

                // Resolve the Game hub base URL (from Configuration)
                string configuredGameBaseUrl = _configuration.GetValue<string>("GameServiceProxy:GameBaseUrl", "");
                // The hub URL is rebuilt from configuration with the same precedence as the
                // constructor, not taken from _httpGame.BaseAddress.
                string gameBaseUrl;
                if (configuredGameBaseUrl.IsNullOrWhiteSpace() || _configuration.GetValue<string>("GameServiceProxy:AuthBaseUrl", "").IsNullOrWhiteSpace())
                {
                    // derive from the single BaseUrl
                    string single = _configuration.GetValue<string>("GameServiceProxy:BaseUrl", "");
                    if (single.IsNullOrWhiteSpace())
                    {
                        throw new InvalidOperationException("No GameServiceProxy:BaseUrl or GameBaseUrl in appsettings.json");
                    }
                    gameBaseUrl = single.EnsureEnding('/') + "game/";
                }
                else
                {
                    gameBaseUrl = configuredGameBaseUrl.EnsureEnding('/');
                }

                // Create (or re-create) the connection object if needed
                if (_connection is null)
                {
                    _connection = new HubConnectionBuilder()
                        .WithUrl(gameBaseUrl + "hubs/game", options =>
                        {
                            // Prefer WebSockets for speed; keep fallbacks if needed
                            options.AccessTokenProvider = () => Task.FromResult(JWT);
                            options.Transports = HttpTransportType.WebSockets |
                                                 HttpTransportType.ServerSentEvents |
                                                 HttpTransportType.LongPolling;
                        })
                        .WithAutomaticReconnect(new[]
                        {
                            TimeSpan.FromSeconds(0),
                            TimeSpan.FromSeconds(2),
                            TimeSpan.FromSeconds(5),
                            TimeSpan.FromSeconds(10),
                            TimeSpan.FromSeconds(30),
                        })
                        .Build();
                }

                // ---- SignalR tunables driven by config ----
                _connection.KeepAliveInterval = _configuration.GetValue<TimeSpan>(
                    "SignalR:Client:KeepAliveInterval", TimeSpan.FromSeconds(15));
                _connection.ServerTimeout = _configuration.GetValue<TimeSpan>(
                    "SignalR:Client:ServerTimeout", TimeSpan.FromMinutes(2));
                _connection.HandshakeTimeout = _configuration.GetValue<TimeSpan>(
                    "SignalR:Client:HandshakeTimeout", TimeSpan.FromSeconds(30));

                // Wire lifecycle events once per connection instance
                if (!_hubEventsWired)
                {
                    _hubEventsWired = true;

                    _connection.Reconnecting += ex =>
                    {
                        _logger.Info($"SignalR reconnecting: {ex?.Message}");
                        OnConnectionStateChanged(HubConnectionState.Reconnecting, ex);
                        return Task.CompletedTask;
                    };

                    _connection.Reconnected += async connectionId =>
                    {
                        _logger.Info($"SignalR reconnected. ConnectionId={connectionId}");
                        OnConnectionStateChanged(HubConnectionState.Connected, null);
                        // Disposal can begin while a reconnect is in flight, so the rejoin sweep
                        // is skipped once shutdown has started.
                        if (_isDisposed || _shuttingDown) return;
                        await RejoinAllGroupsAsync().ConfigureAwait(false);
                    };

                    _connection.Closed += async ex =>
                    {
                        _logger.Info($"SignalR closed: {ex?.ToString()}");
                        OnConnectionStateChanged(HubConnectionState.Disconnected, ex);

                        // Closed also fires when DisposeAsync stops the connection. The flags set
                        // there stop this handler from starting the connection again.
                        if (_isDisposed || _shuttingDown) return;

                        // Limited persistent retries after abrupt close
                        var delays = new[] { 2, 5, 10, 30, 60 };
                        for (int i = 0; i < delays.Length; i++)
                        {
                            // The flags are checked again before each wait because disposal can
                            // happen during the long delays.
                            if (_isDisposed || _shuttingDown) return;
                            int seconds = delays[i];
                            _logger.Info($"SignalR: reconnect attempt {i + 1}/{delays.Length} in {seconds}s...");
                            await Task.Delay(TimeSpan.FromSeconds(seconds)).ConfigureAwait(false);
                            try
                            {
                                // EnsureConnectedAsync also returns without error when the state
                                // is Connecting or Reconnecting. In that case success is logged
                                // without this handler having started anything.
                                await EnsureConnectedAsync().ConfigureAwait(false); // starts if disconnected + rejoins groups
                                _logger.Info($"SignalR: reconnect succeeded on attempt {i + 1}");
                                return;
                            }
                            catch (Exception ex2)
                            {
                                _logger.Info($"SignalR: reconnect attempt {i + 1} failed: {ex2.Message}");
                            }
                        }
                        _logger.Info("SignalR: all reconnect attempts exhausted.");
                    };
                }

                // CRITICAL: only StartAsync if currently Disconnected
                if (_connection.State == HubConnectionState.Disconnected)
                {
                    // Simulated-poor-connection mode: one-shot delay before the first successful connect.
                    if (_simulateSlowConnectMs > 0 && !_slowConnectApplied)
                    {
                        // The flag is set before the delay, so the simulated latency is applied
                        // only once even if this first start then fails.
                        _slowConnectApplied = true;
                        _logger.Warn($"SIMULATED SLOW CONNECT: delaying first SignalR connect by {_simulateSlowConnectMs}ms (-slowConnectMs).");
                        await Task.Delay(_simulateSlowConnectMs).ConfigureAwait(false);
                    }
                    _logger.Info("SignalR Starting!!");
                    await _connection.StartAsync().ConfigureAwait(false);
                    // The connection does not raise Reconnected for a manual start, so the state
                    // change is announced here before groups are rejoined.
                    OnConnectionStateChanged(HubConnectionState.Connected, null);
                    await RejoinAllGroupsAsync().ConfigureAwait(false);
                    _logger.Info("SignalR connected.");
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown. Callers such as NotifyGroupsAdd and the
                // Closed handler supply their own retry schedule.
                _logger.Info($"SignalR start failed: {ex.ToStringFull()}");
                // Let callers choose retry/backoff; don't duplicate StartAsync here.
                throw;
            }
            finally
            {
                _hubCreateGate.Release();
            }

        }


        // Rejoin after reconnect
        private async Task RejoinAllGroupsAsync()
        {
            // The sweep needs a Connected hub and is skipped otherwise. A later start, reconnect
            // or force-reconnect runs it again, so the recorded set is the source of truth.
            if (_connection is null || _connection.State != HubConnectionState.Connected) return;

            await _groupGate.WaitAsync();
            try
            {
                // A snapshot of the keys is taken so that joins and leaves recorded while the
                // sweep runs do not disturb the iteration.
                var ids = _groupMembership.Keys.ToArray();
                _logger.Info($"SignalR: Rejoining {ids.Length} groups...");

                foreach (var id in ids)
                {
                    // Each group is tried on its own, so one failed GroupJoin is logged and the
                    // remaining groups are still rejoined.
                    try
                    {
                        // Use a string name in hub methods, not Guid
                        await _connection.InvokeAsync("GroupJoin", id.ToString("D"));
                        _logger.Info($"SignalR: Rejoined group {id}");
                    }
                    catch (Exception ex)
                    {
                        _logger.Info($"SignalR: Failed to rejoin group {id}: {ex.Message}");
                    }
                }
            }
            finally
            {
                _groupGate.Release();
            }
        }
        // =========================================================
        // HTTP Client Helpers
        // =========================================================

        // ---- HttpClient factory ----
        private HttpClient ClientCreate(string baseUrl)
        {
            // Each HttpClient gets its own handler and connection pool. Disposing one client does
            // not affect the other.
            var handler = new HttpClientHandler();

            var http = new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = _configuration.GetValue<TimeSpan>(
                    "GameServiceProxy:Http:RequestTimeout", TimeSpan.FromSeconds(60))
            };
            return http;
        }
        
        private async Task EnsureConnectedAsync()
        {
            // This gate is shared with ForceReconnectAsync, so a forced stop and start cannot
            // interleave with an ensure-start. It is separate from _hubCreateGate.
            await _connectGate.WaitAsync();
            try
            {
                if (_connection is null) return;
                if (_shuttingDown) return;
                // A connection that is already starting or reconnecting is left alone, because
                // StartAsync would reject it in those states.
                if (_connection.State is HubConnectionState.Connected or HubConnectionState.Connecting or HubConnectionState.Reconnecting) return;                
                _logger.Info("SignalR: EnsureConnectedAsync starting connection...");

                await _connection.StartAsync();
                OnConnectionStateChanged(HubConnectionState.Connected, null);
                await RejoinAllGroupsAsync();
            }
            finally
            {
                _connectGate.Release();
            }
        }

        // Pre-warm the SignalR connection so it is already Connected before the user presses Play.
        // Fire-and-forget friendly: never throws (callers ignore the result). HubConnectionCreate
        // is itself gated/idempotent, so a concurrent EnsureConnectedAsync cannot double-start it.
        public async Task WarmUpConnectionAsync()
        {
            if (_isDisposed || _shuttingDown) return;
            try
            {
                // Warm-up only creates or starts the connection when it is missing or
                // Disconnected. Any other state is left to the library's own reconnect.
                if (_connection is null || _connection.State == HubConnectionState.Disconnected)
                {
                    _logger.Info("SignalR: warming up connection ahead of play.");
                    await HubConnectionCreate().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn($"WarmUpConnectionAsync: {ex.Message}");
            }
        }

        // Make sure the SignalR connection has actually TRANSITIONED to Connected before the
        // caller issues a hub invoke (e.g. NotifyGroupsAdd → GroupJoin)
        private async Task WaitForConnectedAsync(TimeSpan timeout, CancellationToken ct)
        {
            // A null connection returns at once. The caller must recheck the state, because this
            // method also returns silently when the timeout expires.
            if (_connection is null) return;
            if (_connection.State == HubConnectionState.Connected) return;

            var deadline = DateTime.UtcNow + timeout;
            while (_connection is not null
                && _connection.State != HubConnectionState.Connected
                && DateTime.UtcNow < deadline
                && !ct.IsCancellationRequested)
            {
                // The state is polled every 100 ms. Cancelling ct during the delay throws
                // OperationCanceledException instead of returning.
                await Task.Delay(100, ct).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// A forced reconnect stops a Connected hub and starts it again, then rejoins every
        /// recorded group. It reports failure through ConnectionStateChanged instead of throwing.
        /// </summary>
        public async Task ForceReconnectAsync()
        {
            if (_isDisposed || _shuttingDown) return;
            _logger.Info("SignalR: Force reconnect requested");

            await _connectGate.WaitAsync();
            try
            {
                if (_connection is not null && _connection.State == HubConnectionState.Connected)
                {
                    await _connection.StopAsync();
                }

                // Only a Disconnected connection is started. If the hub was Connecting or
                // Reconnecting, nothing is stopped or started.
                if (_connection is not null && _connection.State == HubConnectionState.Disconnected)
                {
                    await _connection.StartAsync();
                    OnConnectionStateChanged(HubConnectionState.Connected, null);
                    await RejoinAllGroupsAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.Info($"SignalR: Force reconnect failed: {ex.Message}");
                OnConnectionStateChanged(HubConnectionState.Disconnected, ex);
                // Let the UI decide (show modal/backoff/etc.)
            }
            finally
            {
                _connectGate.Release();
            }
        }

        // small helper
        private static TimeSpan RandomJitter(int minMs, int maxMs) =>
            TimeSpan.FromMilliseconds(Random.Shared.Next(minMs, maxMs));
        public string ConnectionId => _connection?.ConnectionId ?? string.Empty;

        // Registers a typed hub handler for a callback method. Returns the IDisposable
        // from HubConnection.On so the caller can unsubscribe on shutdown/teardown.
        // Connection isn't awaited inside On<>: SignalR queues handler registration
        // until the connection becomes Connected, so subscribing pre-connect is fine.
        public IDisposable? NotifyCallbackAdd(EnumCallbackMessage message, Action handler)
        {
            // Registration requires the connection object to exist. It does not need to be
            // connected.
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            // The handler is keyed by the enum's name string. The server must send that exact
            // method name for the handler to run.
            return _connection?.On(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T>(EnumCallbackMessage message, Action<T> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection?.On<T>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2>(EnumCallbackMessage message, Action<T1, T2> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection?.On<T1, T2>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2, T3>(EnumCallbackMessage message, Action<T1, T2, T3> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection?.On<T1, T2, T3>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2, T3, T4>(EnumCallbackMessage message, Action<T1, T2, T3, T4> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection?.On<T1, T2, T3, T4>(message.ToStringFast(), handler);
        }
        // Async handler overloads — SignalR awaits the returned Task before dispatching
        // the next message for this connection. Use these when the handler needs to do
        // a remote call (e.g. subscribed/ack reply to the server) so messages don't pile
        // up or overlap while the handler is mid-work.
        public IDisposable? NotifyCallbackAdd(EnumCallbackMessage message, Func<Task> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection.On(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T>(EnumCallbackMessage message, Func<T, Task> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection.On<T>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2>(EnumCallbackMessage message, Func<T1, T2, Task> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection.On<T1, T2>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2, T3>(EnumCallbackMessage message, Func<T1, T2, T3, Task> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }
            return _connection.On<T1, T2, T3>(message.ToStringFast(), handler);
        }
        public IDisposable? NotifyCallbackAdd<T1, T2, T3, T4>(EnumCallbackMessage message, Func<T1, T2, T3, T4, Task> handler)
        {
            if (_connection is null)
            {
                throw new InvalidOperationException("Call HubConnectionCreate() before registering callbacks.");
            }

            return _connection.On<T1, T2, T3, T4>(message.ToStringFast(), handler);
        }
        // =========================================================
        // HTTP Method Setups
        // =========================================================
        // Sends a server message to one or all connected clients through the game service.
        // Receiving clients register typed callbacks through
        // NotifyCallbackAdd; when `group` is non-empty the message is scoped to that
        // SignalR group (clients join with NotifyGroupsAdd), otherwise it fans out to
        // every connected client.
        // `cancellationToken` must be the FIRST trailing argument if supplied.
        public async Task NotifyClients(
            EnumCallbackMessage message,
            Guid? group,
            params object[] args)
        {
            CancellationToken cancellationToken = default;
            // The token is recognised only in args[0]. It is stripped before serialising so it
            // never appears in the payload. A token placed anywhere else is sent to the server as
            // an ordinary argument.
            if (args.Length > 0 && args[0] is CancellationToken ct)
            {
                cancellationToken = ct;
                args = args.Skip(1).ToArray();
            }

            // A null group and Guid.Empty both produce an empty group name, which makes the server
            // fan the message out to every connected client instead of one group.
            string groupName = (group.HasValue && group.Value != Guid.Empty)
                ? group.Value.ToString()
                : string.Empty;

            var req = new NotifyClientsRequest
            {
                Message = message.ToString(),
                Group = groupName,
                args = args
            };

            using var resp = await _httpGame.PostAsJsonAsync(
                "Game/NotifyClients",
                req,
                cancellationToken
            ).ConfigureAwait(false);

            resp.EnsureSuccessStatusCode();
        }

        // Explicit group membership lets the server's NotifyClients(message, { groupId }, ...)
        // target this desktop process. Recorded first so ensure-connected / reconnect
        // code paths can rejoin too if the initial invoke races a reconnect window.
        public async Task NotifyGroupsAdd(Guid groupId, CancellationToken ct = default)
        {
            string name = groupId.ToString();
            // Membership is recorded before any join attempt and is not removed when this method
            // throws or returns on cancellation. A later reconnect therefore still rejoins the
            // group through RejoinAllGroupsAsync.
            _groupMembership.TryAdd(groupId, 0);

            // Retry the WHOLE join sequence (start/await → wait-Connected → invoke) with
            // short backoff. A transient reconnect race or a just-flipped state can fail any
            // single attempt.
            int[] delaysMs = { 0, 500, 1500 };
            // The outer loop repeats the three-attempt cycle until one of three things happens: a
            // join is confirmed, cancellation is seen, or the shared retry policy declines. One
            // cycle waits 0 + 500 + 1500 ms between attempts, plus up to 10 s per attempt in
            // WaitForConnectedAsync, so it can take about 32 s.
            while (true)
            {
                for (int attempt = 0; attempt < delaysMs.Length; attempt++)
                {
                    // Cancellation observed here returns quietly without throwing. Cancellation
                    // that lands during Task.Delay, WaitForConnectedAsync or the gate wait
                    // surfaces as OperationCanceledException instead.
                    if (ct.IsCancellationRequested) return;
                    if (delaysMs[attempt] > 0)
                        await Task.Delay(delaysMs[attempt], ct).ConfigureAwait(false);

                    // (Re)establish the connection if it isn't usable right now.
                    if (_connection is null || _connection.State == HubConnectionState.Disconnected)
                    {
                        // A failed start is only logged, so the attempt still goes on to wait and
                        // check the state. Another caller may have connected in the meantime.
                        try { await HubConnectionCreate().ConfigureAwait(false); }
                        catch (Exception ex) when (!ct.IsCancellationRequested)
                        {
                            _logger.Warn($"NotifyGroupsAdd({groupId}) attempt {attempt + 1}/{delaysMs.Length}: SignalR start failed: {ex.Message}");
                        }
                    }

                    // Give it a bounded window to actually reach Connected.
                    await WaitForConnectedAsync(TimeSpan.FromSeconds(10), ct).ConfigureAwait(false);

                    // This gate is the same one RejoinAllGroupsAsync and NotifyGroupsRemove take,
                    // so a join never interleaves with a rejoin sweep or a leave for the same
                    // connection.
                    await _groupGate.WaitAsync(ct);
                    bool joined = false;
                    try
                    {
                        // The state is checked again inside the gate because WaitForConnectedAsync
                        // can return on timeout with the connection still not Connected.
                        if (_connection is not null && _connection.State == HubConnectionState.Connected)
                        {
                            try
                            {
                                await _connection.InvokeAsync("GroupJoin", name, ct).ConfigureAwait(false);
                                joined = true;
                            }
                            catch (Exception ex) when (!ct.IsCancellationRequested)
                            {
                                _logger.Warn($"NotifyGroupsAdd({groupId}) attempt {attempt + 1}/{delaysMs.Length}: GroupJoin invoke failed: {ex.Message}");
                            }
                        }
                        else
                        {
                            _logger.Warn($"NotifyGroupsAdd({groupId}) attempt {attempt + 1}/{delaysMs.Length}: SignalR state is {_connection?.State.ToString() ?? "null"} — skipping invoke.");
                        }
                    }
                    finally
                    {
                        _groupGate.Release();
                    }

                    if (joined) return; // confirmed joined
                }

                // Exhausted all attempts without a confirmed join: ask the retry policy whether
                // to start over; otherwise surface the failure to the caller.
                var msg = $"NotifyGroupsAdd({groupId}): exhausted {delaysMs.Length} attempts — client is not confirmed in the SignalR group.";
                _logger.Warn( msg );
                // INTERFACE ABSTRACTION FAIL LOUDLY --ask caller if they want to retry
                var http = new HttpRequestException(msg);
                // The failure is wrapped as an HttpRequestException so the retry policy can
                // classify it like a transport error. Cancellation always ends the loop with this
                // exception rather than another cycle.
                if (ct.IsCancellationRequested || Retry.ShouldRetry(http) == false) 
                {
                    throw http;   
                }
                _logger.Info($"NotifyGroupsAdd({groupId}): user chose to retry group join.");
            }
        } 

        public async Task NotifyGroupsRemove(Guid groupId, CancellationToken ct = default)
        {
            // The group is dropped from the desired set first, so a reconnect that races this call
            // will not rejoin it. When there is no live connection there is nothing to leave on
            // the server, and the method returns.
            _groupMembership.TryRemove(groupId, out _);

            if (_connection is null || ConnectionState != HubConnectionState.Connected || string.IsNullOrWhiteSpace(ConnectionId))
                return;

            var name = groupId.ToString(); 

            await _groupGate.WaitAsync(ct);
            try
            {
                // The state is checked again under the gate because the connection may have
                // dropped while this call waited behind a join or a rejoin sweep.
                if (_connection is not null && ConnectionState == HubConnectionState.Connected)
                    await _connection?.InvokeAsync("GroupLeave", name, ct);
            }
            finally
            {
                _groupGate.Release();
            }
        }
        // =========================================================
        // HTTP Method Setups
        // =========================================================

        // Configures the base address for the HttpClient used by this proxy.
        public void ConfigureBaseAddress(string baseUrl)
        {
            // Only the auth client is re-pointed. The game client and the hub URL keep their
            // configured addresses.
            if (string.IsNullOrWhiteSpace(baseUrl)) return;

            _httpAuth.BaseAddress = new Uri(baseUrl);
        }

        // Gets the version string of the remote game service.
        public async Task<string> Version(CancellationToken ct = default)
        {
            using var resp = await _httpAuth.GetAsync("Session/version", ct);
            resp.EnsureSuccessStatusCode();
            var result = await resp.Content.ReadFromJsonAsync<VersionResult>(ct).ConfigureAwait(false);

            // A missing or empty body is reported as "Unknown" instead of throwing. A non-success
            // status still throws.
            return result?.Version ?? "Unknown";
        }

        public async Task<bool> TokenCreateAsync(string userName, string password, CancellationToken ct = default)
        {
            var request = new LoginRequest { UserName = userName, Password = password };
            return await TokenCreateAsync(request, ct);
        }
        // Attempts to login/create a session. Returns true if successful.
        public async Task<bool> TokenCreateAsync(LoginRequest request, CancellationToken ct = default)
        {
            return  await Retry.ExecuteAsync(async () => 
            {
                bool retval = false;
                using var resp = await _httpAuth.PostAsJsonAsync("Session/create", request, ct).ConfigureAwait(false);

                if (resp.IsSuccessStatusCode)
                {
                    var result = await resp.Content.ReadFromJsonAsync<TokenResult>(ct).ConfigureAwait(false);
                    // The JWT property is assigned further down, only after a non-blank token arrives.
                    var token = result?.Token;

                    if (token is not null && token.IsNotNullOrWhiteSpace())
                    {
                        retval = true;
  
                        // Set for non-HttpClientFactory paths

                        _httpGame.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        _httpAuth.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        JWT = token;
                        // The hub is started only after JWT is set, so its token provider supplies
                        // the new token. A hub start failure propagates out of the login even
                        // though the headers are already set.
                        await this.HubConnectionCreate();
                     }
                }
                else
                {
                    // Treat 401 as "no" (invalid creds); bubble up other errors
                    if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        return false;

                    var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                    throw new HttpRequestException(
                        $"Login failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. {body}");
                }

                // This is false when the server answered success but sent no usable token.
                return retval; 
            }).ConfigureAwait(false);          
        }
        // Ping the game service to keep session alive. Returns the server response message.
        public async Task<string> Ping(CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.GetAsync("Session/ping/", ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<PingResult>(ct).ConfigureAwait(false);
                return result?.message;
            }, retryTransient: true).ConfigureAwait(false);
        }
        public async Task<bool> UserIsAdminAsync(CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.GetAsync("Session/isadmin", ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        public async Task<bool> UserDeleteAsync(Guid userId, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                // The id is sent on the query string in the default Guid format.
                using var resp = await _httpAuth.GetAsync($"Session/userdelete/?userId={Uri.EscapeDataString(userId.ToString())}", ct);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public async Task<bool> UserCheckNameExists(string userName, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                // Send the raw username as a JSON string body (the server model-binds [FromBody] string).
                using var resp = await _httpAuth.PostAsJsonAsync("Session/usercheckname", userName, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        public async Task<bool> UserRegisterAsync(string eMail, string displayName, string password, CancellationToken ct = default)
        {
            var request = new UserRegisterRequest
            {
                DisplayName = displayName,
                Email = eMail,
                Password = password
            };

            return await UserRegisterAsync(request, ct);
        }
        public async Task<bool> UserRegisterAsync(UserRegisterRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.PostAsJsonAsync("Session/userregister", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        public async Task<bool> UserPasswordResetAsync(string email)
        {
            // Reset needs only the email. The other fields are sent as empty strings.
            var request = new UserRegisterRequest();
            request.DisplayName = "";
            request.Email = email;
            request.Password = "";

            return await UserPasswordResetAsync(request);
        }
        public async Task<bool> UserPasswordResetAsync(UserRegisterRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.PostAsJsonAsync("Session/userpasswordreset", request, ct);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct);
            }).ConfigureAwait(false);
        }
        public async Task<bool> UserPasswordUpdateAsync(string currentPassword, string newPassword)
        {
            var request = new UserPasswordUpdateRequest();
            request.CurrentPassword = currentPassword;
            request.Password = newPassword;

            return await UserPasswordUpdateAsync(request);
        }
        // Update the current user's password
        public async Task<bool> UserPasswordUpdateAsync(UserPasswordUpdateRequest request)
        {
             return await Retry.ExecuteAsync(async () =>
             {
                 using var resp = await _httpAuth.PostAsJsonAsync("Session/userpasswordupdate", request);
                 resp.EnsureSuccessStatusCode();
                 return await resp.Content.ReadFromJsonAsync<bool>();
             }).ConfigureAwait(false);
        }
        // Update current user's profile (DisplayName, MessageIsPrivate, GameOrientationLandscape, LevelOfGame)
        public async Task<bool> UserUpdateAsync(UserUpdateRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.PostAsJsonAsync("Session/userupdate", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                 return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
             }).ConfigureAwait(false);
        }
        // Admin update: change another user's profile (DisplayName / Email / admin level)
        public async Task<bool> UserAdminUpdateAsync(UserUpdateRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.PostAsJsonAsync("Session/useradminupdate", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        // Sets only another user's admin level. Atomic upsert on the server — mutates ONLY
        // the admin flag, leaving display name / email / orientation / privacy untouched, so
        // it sidesteps the unique-index collision that a full UserAdminUpdateAsync causes.
        public async Task<bool> UserAdminSetAsync(Guid userId, bool isAdmin, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                // Only Id and IsAdmin are set. Every other field is sent at its default, and the
                // server is relied on to ignore them.
                var request = new UserUpdateRequest { Id = userId, IsAdmin = isAdmin };
                using var resp = await _httpAuth.PostAsJsonAsync("Session/useradminset", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public async Task<UsersGetAllResult> UsersGetAllAsync(CancellationToken ct = default)
        {
            return  await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.GetAsync("Session/usersgetall", ct);
                resp.EnsureSuccessStatusCode();
                var user = await resp.Content.ReadFromJsonAsync<UsersGetAllResult>(ct);
                return user ?? throw new InvalidOperationException(
                    $"Session/usersgetall returned no content or could not be deserialized.");
            }).ConfigureAwait(false);
        }

        // Get the currently signed-in user (server derives identity from the JWT — no userId needed)
        public async Task<UserGetResult> UserGetCurrentAsync(CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpAuth.GetAsync($"Session/userget", ct);
                resp.EnsureSuccessStatusCode();
                var user = await resp.Content.ReadFromJsonAsync<UserGetResult>(ct);
                return user ?? throw new InvalidOperationException(
                    $"Session/userget returned no content or could not be deserialized.");

            }).ConfigureAwait(false);
        }
        // Create a new table/game
        public async Task<TableMeta> TableCreateAsync(TableCreateRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/tablecreate", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<TableMeta>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        // Persist create-time settings (name/orientation/level/maxsize) from the editor dialog
        public async Task TableMetaUpdateAsync(TableMetaUpdateRequest request, CancellationToken ct = default)
        {
            // This call is not wrapped in the retry policy, so a single failure goes straight to
            // the caller.
            using var resp = await _httpGame.PostAsJsonAsync("Game/tablemetaupdate", request, ct).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();
        }
        // Persist the roster (players/seat occupancy and startability) after an edit dialog
        public async Task TableUpsertAsync(TableBase table, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/tableupsert", table, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Creator policy when a player leaves while at least two others remain (see PlayerLeave
        /// response: continue, pause, or cancelled). Returns the raw TableGameState on the server.
        /// </summary>
        public async Task<int> PlayerLeaveAsync(Guid tableId, int playerNum, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var request = new PlayerLeaveRequest { Id = tableId, PlayerNum = playerNum };
                using var resp = await _httpGame.PostAsJsonAsync("Game/PlayerLeave", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<int>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        /// <summary>Reconnect: cancel GameLeaving on a paused table when the missing player returns.</summary>
        public async Task PlayerRejoinAsync(Guid tableId, int playerNum, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                var request = new PlayerRejoinRequest { Id = tableId, PlayerNum = playerNum };
                using var resp = await _httpGame.PostAsJsonAsync("Game/PlayerRejoin", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }

        // Delete a table/game
        // Accepts either an id or a strongly-typed table reference
        public async Task TableDeleteAsync(DbEltavan.Reference<TableBase> tableRef, CancellationToken ct = default)
        {
            await TableDeleteAsync(tableRef.Id, ct);
        }
        // Accepts either an id or a table instance
        public async Task TableDeleteAsync(TableBase table, CancellationToken ct = default)
        {
            await TableDeleteAsync(table.Id, ct);
        }
        public async Task TableDeleteAsync(Guid id, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                var req = new TableChangeRequest { Id = id };
                using var resp = await _httpGame.PostAsJsonAsync("Game/tabledelete/", req, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }
        // Get the current reships table/game
        // accepts either an id or a table instance
        public async Task<TableHandAndFoot?> TableGetAsync(DbEltavan.Reference<TableBase> tableRef, CancellationToken ct = default)
        {
            // A Reference is reduced to its Id, and the result comes from the Guid overload, which
            // never returns null.
            return await TableGetAsync(tableRef.Id, ct);
        }
        // Gets a table/game by id
        public async Task<TableHandAndFoot> TableGetAsync(Guid id, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync($"Game/tableget?tableId={Uri.EscapeDataString(id.ToString())}", ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TableHandAndFoot>(ct);
                // A null body throws, so callers can rely on a non-null table.
                return result ?? throw new InvalidOperationException(
                    $"Game/tableget returned no content or could not be deserialized.");
            }, retryTransient: true).ConfigureAwait(false);
        }
        // Notify server that a player's turn is complete (cards have been played and discarded)
        // We no longer ever pass a completed, fully dealt hand.
        public async Task TurnCompleteAsync(TurnCompleteRequest request, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/TurnComplete", request, ct).ConfigureAwait(false);

                // 409 Conflict = the server already applied a TurnComplete for this exact turn
                // (hand+player); accept it and let the caller resync.
                if (resp.StatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    _logger.Warn($"TurnComplete hand#{request.NewHandNumber} P{request.PlayerNum}: server reports 409 (already applied) — accepting, will resync.");
                    return;
                }

                resp.EnsureSuccessStatusCode();
            }, cancellationToken: ct, retryTransient: true).ConfigureAwait(false);
        }
        /// <summary>
        /// Notify server that a round has ended: foot has been viewed and a new round should start.
        /// Server instantly completes all this player's remaining hands with no rewards, does not
        /// advance TurnNumber, and sets PlayerStatus = NextRoundWaitingForOthers.
        /// </summary>
        public async Task RoundOverAsync(RoundOverRequest request, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/RoundOver", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Set up the deal: seed one player's incoming deck (and optionally the stock pile) on the server.
        /// Called by the dealer only. See DealSetupManager.
        /// </summary>
        public async Task DealSetupAsync(DealSetupRequest request, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/DealSetup", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Notify server that all cards have been dealt to all players — transitions game to Playing.
        /// </summary>
        public async Task CardsDealtAsync(CardsDealtRequest request, CancellationToken ct = default)
        {
            await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/CardsDealt", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }).ConfigureAwait(false);
        }

        // Tell the server this seat finished subscribing to TurnCompleted and is ready to receive
        // hosted cards. Returns the convergence snapshot: AllSubscribed (every PLAYING seat in) or
        // GameStarted.
        public async Task<PlayerSubscribedResponse> PlayerSubscribedAsync(Guid tableId, int playerNum, CancellationToken ct = default)
        {
            PlayerSubscribedResponse? last = null;
            // The whole acknowledgement is re-sent up to PlayerSubscribedMaxAttempts times. Each
            // send is also wrapped in the shared retry policy, so one attempt here can itself
            // involve several HTTP requests.
            for (int attempt = 1; attempt <= PlayerSubscribedMaxAttempts; attempt++)
            {
                last = await Retry.ExecuteAsync(async () =>
                {
                    var request = new PlayerSubscribedRequest(tableId, playerNum);
                    using var resp = await _httpGame.PostAsJsonAsync("Game/PlayerSubscribed", request, ct).ConfigureAwait(false);
                    resp.EnsureSuccessStatusCode();
                    var result = await resp.Content.ReadFromJsonAsync<PlayerSubscribedResponse>(ct);
                    return result ?? throw new InvalidOperationException(
                        "Game/PlayerSubscribed returned no content or could not be deserialized.");
                }).ConfigureAwait(false);

                // The method returns as soon as either convergence flag is set. Otherwise it keeps
                // re-acking so the server can see this seat again while other seats catch up.
                if (last.AllSubscribed || last.GameStarted) return last;

                if (attempt < PlayerSubscribedMaxAttempts)
                {
                    // The mask is logged in base 2, left-padded to four digits, so a
                    // SubscribedMask of 5 prints as 0b0101 and 12 prints as 0b1100. A mask wider
                    // than four bits prints in full, because PadLeft never truncates.
                    _logger.Info($"PlayerSubscribed P{playerNum} attempt {attempt}/{PlayerSubscribedMaxAttempts}: mask=0b{Convert.ToString(last.SubscribedMask, 2).PadLeft(4, '0')} all={last.AllSubscribed} gameStarted={last.GameStarted}; re-acking.");
                    // The back-off grows by 200 ms per attempt and is capped at 1000 ms: 200, 400,
                    // 600, 800, then 1000 for attempts 5 to 7. The guard above skips the wait
                    // after the eighth and final attempt, so the caller is never delayed for
                    // nothing.
                    await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(1000, 200 * attempt)), ct).ConfigureAwait(false);
                }
            }
            // After the loop, last holds the final snapshot even when neither flag was set. The
            // caller must check AllSubscribed and GameStarted itself, because a return from here
            // does not mean the table converged.
            return last ?? throw new InvalidOperationException("Game/PlayerSubscribed returned no response.");
        }
        /// <summary>
        /// Record this player's vote to begin the next round after a foot view. The server holds the
        /// next round until every active player has voted and sets NextRoundConsensus when complete.
        /// </summary>
        public async Task<VoteNextRoundResponse> VoteNextRoundAsync(Guid tableId, int playerNum, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var request = new VoteNextRoundRequest(tableId, playerNum);
                using var resp = await _httpGame.PostAsJsonAsync("Game/VoteNextRound", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<VoteNextRoundResponse>(ct);
                return result ?? throw new InvalidOperationException(
                    "Game/VoteNextRound returned no content or could not be deserialized.");
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Atomically claim the table's empty bot-flagged seats for this client (legacy fallback).
        /// Returns the seat numbers won (possibly empty if every empty seat beat us to it).
        /// </summary>
        public async Task<BotSeatsClaimResponse> BotSeatsClaimAsync(Guid tableId, Guid claimantId, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var request = new BotSeatsClaimRequest(tableId, claimantId);
                using var resp = await _httpGame.PostAsJsonAsync("Game/BotSeatsClaim", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<BotSeatsClaimResponse>(ct);
                return result ?? throw new InvalidOperationException(
                    "Game/BotSeatsClaim returned no content or could not be deserialized.");
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Hand & Foot: the dealer seats a bot at the given empty seat (server-side seating authority,
        /// no claim race). Returns the updated table.
        /// </summary>
        public async Task<TableHandAndFoot> HandAndFootBotsSeatAsync(Guid tableId, int seatNumber, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var request = new HandAndFootBotsSeatRequest(tableId, seatNumber);
                using var resp = await _httpGame.PostAsJsonAsync("Game/HandAndFootBotsSeat", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TableHandAndFoot>(ct);
                return result ?? throw new InvalidOperationException(
                    "Game/HandAndFootBotsSeat returned no content or could not be deserialized.");
            }).ConfigureAwait(false);
        }

        public async Task<TableStateResponse> TableStateGetAsync(Guid tableId, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync($"Game/TableState?tableId={Uri.EscapeDataString(tableId.ToString())}", ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TableStateResponse>(ct);
                return result ?? throw new InvalidOperationException(
                    $"Game/TableState returned no content or could not be deserialized.");
            }, retryTransient: true).ConfigureAwait(false);
        }


        // Sit at a table with validation
        public async Task<TableHandAndFoot> TableSitAsync(Guid id, int seatNumber, Guid playerId, string playerName, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var req = new TableSitRequest
                {
                    Id = id,
                    SeatNumber = seatNumber,
                    PlayerId = playerId,
                    PlayerName = playerName
                };
                using var resp = await _httpGame.PostAsJsonAsync("Game/tablesit", req, ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TableHandAndFoot>(ct);
                return result ?? throw new InvalidOperationException(
                    $"tablesit returned no content or could not be deserialized.");
            });
        }
        // Seat occupant toggles readiness (desired); when all playing seats are Ready the hub may start
        public async Task<TableHandAndFoot> TableReadyAsync(Guid id, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                var req = new TableReadyRequest { Id = id };
                using var resp = await _httpGame.PostAsJsonAsync("Game/tableready", req, ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TableHandAndFoot>(ct);
                return result ?? throw new InvalidOperationException(
                    $"tableready returned no content or could not be deserialized.");
            });
        }
        // Get all tables
        public async Task<TablesAndGames> TablesGetAsync(CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync("Game/tablesget", ct);
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<TablesAndGames>(ct);
                return result ?? throw new InvalidOperationException(
                    $"Game/tablesget returned no content or could not be deserialized.");
            });
        }
        // Reset the cards before each game hand (required to start)
        public async Task CardsResetAsync(Guid tableId, CancellationToken ct = default)
        {
            // The reset runs once, without the retry policy.
            var req = new TableChangeRequest { Id = tableId };
            using var resp = await _httpGame.PostAsJsonAsync("Game/CardsReset/", req, ct);
            resp.EnsureSuccessStatusCode();
        }
        // Turn draw: Player must draw num_cards
        public async Task<(List<int> indecies, int total)> CardsTurnDrawAsync(Guid tableId, int playerNum, int roundNumber, int handNumber, int numcards, CancellationToken ct = default)
        {
            // The draw runs once, without the retry policy, so a lost response is not replayed
            // against the deck.
            using var resp = await _httpGame.PostAsync(
                $"Game/CardsTurnDraw?tableId={tableId:D}&playerNum={playerNum}&roundNumber={roundNumber}&handNumber={handNumber}&numcards={numcards}",
                null, ct).ConfigureAwait(false);

            resp.EnsureSuccessStatusCode();
            var result = await resp.Content.ReadFromJsonAsync<CardsGetResult>(ct).ConfigureAwait(false);
            // A null body yields an empty list and a total of 0, the same shape as an empty deck.
            return (result?.CardIndecies ?? new List<int>(), result?.CardTotals ?? 0);
        }
        // Take the whole discard pile into hand (active player only); one API instead of many draws.
        public async Task<PileTakeResult> CardsPileTakeAsync(Guid tableId, int playerNum, int roundNumber, int handNumber, CancellationToken ct = default)
        {
            // 409: the take could have half-applied, so it is surfaced to the caller instead
            // of being replayed blindly.
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsync(
                    $"Game/CardsPileTake?tableId={tableId:D}&playerNum={playerNum}&roundNumber={roundNumber}&handNumber={handNumber}",
                    null, ct).ConfigureAwait(false);

                // 409: the turn state advanced on the server (or this hand is burned); not retryable.
                if (resp.StatusCode == HttpStatusCode.Conflict)
                {
                    var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                    throw new InvalidOperationException(body);
                }
                resp.EnsureSuccessStatusCode();
                var result = await resp.Content.ReadFromJsonAsync<PileTakeResult>(ct).ConfigureAwait(false);
                return result ?? throw new InvalidOperationException(
                    "The server sent back no cards for the discard pile.");
            }, cancellationToken: ct, retryTransient: true).ConfigureAwait(false);
        }

        
        // Takes the last N cards off the shoe (a three's replacement) -- Can return 0 cards
        public async Task<(List<int> indecies, int total)> CardsGetAsync(Guid tableId, int num_cards, CancellationToken ct = default)
        {
            using var resp = await _httpGame.GetAsync($"Game/CardsGet/?tableId={Uri.EscapeDataString(tableId.ToString())}&numcards={Uri.EscapeDataString(num_cards.ToString())}", ct);
            resp.EnsureSuccessStatusCode();

            var result = await resp.Content.ReadFromJsonAsync<CardsGetResult>(ct);
            // A null body yields an empty list and a total of 0.
            return (result?.CardIndecies ?? new List<int>(), result?.CardTotals ?? 0);
        }
        // Returns the first N cards and then REMOVE them from the single-deck player
        // You should really get result.Count back but maybe 0 if deck is empty
        public async Task<(List<int> indecies, int total)> CardsDealAsync(Guid tableId, int playerNum, int roundNumber, int num_cards, CancellationToken ct = default)
        {
            // Safe to retry: a dropped response just re-attempts the same deal.
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync($"Game/CardsDeal/?tableId={Uri.EscapeDataString(tableId.ToString())}&playerNum={playerNum}&roundNumber={roundNumber}&numcards={Uri.EscapeDataString(num_cards.ToString())}", ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();

                var result = await resp.Content.ReadFromJsonAsync<CardsGetResult>(ct).ConfigureAwait(false);
                // A null body yields an empty list and a total of 0. That result cannot be told
                // apart from an empty deck.
                return (result?.CardIndecies ?? new List<int>(), result?.CardTotals ?? 0);
            }, cancellationToken: ct, retryTransient: true).ConfigureAwait(false);
        }

        // Send heartbeat
        public async Task<bool> HeartbeatAsync(Guid tableId, Guid playerId, CancellationToken ct = default)
        {
            // The heartbeat is sent once, without retry, so a missed beat surfaces to the caller.
            using var resp = await _httpGame.GetAsync($"Game/heartbeat/?tableId={Uri.EscapeDataString(tableId.ToString())}&playerId={Uri.EscapeDataString(playerId.ToString())}", ct);
            resp.EnsureSuccessStatusCode();
            return await resp.Content.ReadFromJsonAsync<bool>(ct).ConfigureAwait(false);
        }

        // Get stats by userId
        public async Task<GameStatsHandAndFoot?> StatsGetAsync(Guid userId, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync($"Game/statsget?userId={Uri.EscapeDataString(userId.ToString())}", ct);
                resp.EnsureSuccessStatusCode();
                // The result may be null when the body is empty. The get-or-create variant below
                // throws instead.
                return await resp.Content.ReadFromJsonAsync<GameStatsHandAndFoot>(ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        public async Task<GameStatsHandAndFoot> StatsGetOrCreateAsync(Guid userId, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.GetAsync($"Game/statsgetorcreate?userId={Uri.EscapeDataString(userId.ToString())}", ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<GameStatsHandAndFoot>(ct).ConfigureAwait(false)
                    ?? throw new InvalidOperationException("Game/statsgetorcreate returned no content or could not be deserialized.");
            });
        }

        // Unified stats update — single round-trip applies any combination of increments.
        // Use the Record* convenience methods below for common "winner/loser" flows.
        public async Task<GameStatsHandAndFoot> StatsUpdateAsync(StatsUpdateRequest request, CancellationToken ct = default)
        {
            return await Retry.ExecuteAsync(async () =>
            {
                using var resp = await _httpGame.PostAsJsonAsync("Game/statsupdate", request, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadFromJsonAsync<GameStatsHandAndFoot>(ct).ConfigureAwait(false)
                    ?? throw new InvalidOperationException("Game/statsupdate returned no content or could not be deserialized.");
            }).ConfigureAwait(false);
        }

        // Convenience: record a win (games won += 1, games played += 1, optional game score)
        public Task<GameStatsHandAndFoot> StatsRecordWinAsync(Guid userId, int? gameScore = null, CancellationToken ct = default)
            => StatsUpdateAsync(new StatsUpdateRequest(userId, Wins: 1, Losses: 0, RoundsPlayed: 0, RoundsWon: 0, FootViewed: 0, TotalGameScore: gameScore ?? 0, GamesStarted: 1, UpdateLastPlayed: true), ct);

        // Convenience: record a loss (games lost += 1, games played += 1, optional game score)
        public Task<GameStatsHandAndFoot> StatsRecordLossAsync(Guid userId, int? gameScore = null, CancellationToken ct = default)
            => StatsUpdateAsync(new StatsUpdateRequest(userId, Wins: 0, Losses: 1, RoundsPlayed: 0, RoundsWon: 0, FootViewed: 0, TotalGameScore: gameScore ?? 0, GamesStarted: 1, UpdateLastPlayed: true), ct);

        // Convenience: record a round result; optionally also counts foot-viewed
        public Task<GameStatsHandAndFoot> StatsRecordRoundAsync(Guid userId, bool won, bool viewedFoot = false, CancellationToken ct = default)
            => StatsUpdateAsync(new StatsUpdateRequest(userId, Wins: 0, Losses: 0, RoundsPlayed: 1, RoundsWon: won ? 1 : 0, FootViewed: viewedFoot ? 1 : 0, TotalGameScore: 0, GamesStarted: 0, UpdateLastPlayed: true), ct);

    }
    
}
