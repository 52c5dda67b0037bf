using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Models.DTO;

namespace Core.Web;

/// <summary>
/// Ships the local spool files to the service on a 30-second timer. It is best-effort end to end - a batch the service is unreachable for stays on disk
/// (the per-file high-water mark does not move) to go the next time. Every attempt is wrapped whole-body so nothing here throws into the caller. It uses
/// the session JWT as the bearer, so nothing ships while not signed in.
/// </summary>
public sealed class ClientLogShipper : IDisposable
{
    /// <summary>Time between timer ticks, and before the first one.</summary>
    private static readonly TimeSpan ShipInterval = TimeSpan.FromSeconds(30);
    /// <summary>Bytes read from a file per chunk; only the complete lines within it are shipped.</summary>
    private const int ChunkBytes = 256 * 1024;
    /// <summary>Max entries per POST body.</summary>
    private const int MaxBatch = 2000;
    /// <summary>Suffix for the per-spool-file high-water sidecar (the .clog's name + this).</summary>
    private const string SidecarSuffix = ".sent";
    /// <summary>
    /// Default options, so property names are matched as the spool serializes them, with the same
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new();
    private readonly Func<string> _jwtGet;
    private readonly Func<bool> _enabledGet;
    private readonly string _spoolDirectory;
    private readonly HttpClient _http;
    private System.Threading.Timer? _timer;
    private volatile bool _disposed;

    /// <summary>
    /// Set to true once by <see cref="ForceEnable"/>, turning shipping on for the rest of the process regardless of the enabled flag. It never resets.
    /// </summary>
    private volatile bool _forced;

    /// <summary>
    /// Exclusive while a ship pass is reading/posting/advancing, so a timer tick cannot collide with the one in flight. A pass the service is down for can
    /// sit mid-flight for as long as HttpClient's 30s timeout - a tick that would otherwise start another pass while one is running just skips.
    /// </summary>
    private readonly SemaphoreSlim _pass = new(1, 1);

    /// <param name="gameBaseUrl">The service's base address; blank leaves shipping unavailable.</param>
    /// <param name="jwtGet">The current session JWT, or a blank string when not signed in; read on every attempt so a sign-in or sign-out is picked up.</param>
    /// <param name="enabledGet">Whether timer-driven shipping is enabled, re-read on every pass; ignored once <see cref="ForceEnable"/> was called.</param>
    /// <param name="spoolDirectory">The directory holding the spool and its sidecars - the same path ClientLogSpool writes.</param>
    public ClientLogShipper(string gameBaseUrl, Func<string> jwtGet, Func<bool> enabledGet, string spoolDirectory)
    {
        // Null delegates become "never signed in" and "never enabled", so later calls need no null
        // checks.
        _jwtGet = jwtGet ?? (() => string.Empty);
        _enabledGet = enabledGet ?? (() => false);
        _spoolDirectory = spoolDirectory;
        string url = string.IsNullOrWhiteSpace(gameBaseUrl) ? "" : gameBaseUrl;
        // A trailing slash is required so the relative "Logs/client" path appends under the base
        // path and does not replace its last segment.
        if (url.Length > 0 && !url.EndsWith('/'))
            url += "/";
        // No base address when the URL is blank; ShipCoreAsync reports Unavailable on that.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        if (url.Length > 0)
            _http.BaseAddress = new Uri(url);
    }

    /// <summary>The sidecar path beside spool file (its name plus the suffix); callable by the retention sweep without instance state.</summary>
    public static string SidecarPathFor(string spoolPath) => spoolPath + SidecarSuffix;

    /// <summary>
    /// Arms the 30-second timer with a FIRST tick after the same interval - NOT an immediate ship-on-start.
    /// </summary>
    public void Start()
    {
        // Stopping first means a second Start never leaves two timers ticking.
        Stop();
        _timer = new Timer(ShipTick, null, ShipInterval, ShipInterval);
    }

    /// <summary>Stops the timer; an in-flight HTTP send still completes, but nothing re-arms it.</summary>
    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>
    /// Fire-and-forget is used because ShipCoreAsync catches everything, so the discarded task
    /// never faults.
    /// </summary>
    private void ShipTick(object? state) => _ = ShipAsync();

    /// <inheritdoc cref="ShipCoreAsync"/>
    public async Task ShipAsync() => await ShipCoreAsync(force: false).ConfigureAwait(false);

    /// <summary>
    /// Ships now regardless of the enabled flag, waiting up to 20 seconds for a running pass to finish, and reports what happened.
    /// </summary>
    public Task<ShipReport> ShipNowAsync() => ShipCoreAsync(force: true);

    /// <summary>
    /// One attempt: for each spool file, oldest first, read complete lines from its high-water mark, ship them, and advance the mark on success. It stops
    /// at the first file the service could not be reached for, so oldest-first order is preserved. A batch the service reported malformed advances anyway -
    /// re-sending it forever would strand the file.
    /// It is whole-body guarded: any failure reports Unreachable and the next attempt retries from the last mark.
    /// </summary>
    private async Task<ShipReport> ShipCoreAsync(bool force)
    {
        // The order of checks decides which status a caller sees: unavailable, then disabled, then
        // not signed in, then busy.
        if (_disposed || _http.BaseAddress is null)
            return new ShipReport(ShipStatus.Unavailable, 0);
        if (!force && !EnabledRead())
            return new ShipReport(ShipStatus.Disabled, 0);
        // The JWT is read once per pass, so every batch in the pass uses the same token even if
        // the session changes mid-pass.
        string jwt = _jwtGet();
        if (string.IsNullOrWhiteSpace(jwt))
            return new ShipReport(ShipStatus.NotSignedIn, 0);
        // A timer pass never waits for the semaphore; a forced pass waits up to 20 seconds, for
        // example behind a pass stalled on the 30-second HTTP timeout.
        var waitWhole = force ? TimeSpan.FromSeconds(20) : TimeSpan.Zero;
        if (!await _pass.WaitAsync(waitWhole).ConfigureAwait(false))
            return new ShipReport(ShipStatus.Busy, 0);
        int posted = 0;
        int refused = 0;
        try
        {
            foreach (string file in SpoolFiles())
            {
                // Checked between files so Dispose ends the walk after the current file.
                if (_disposed) break;
                (bool fileDone, int filePosted, int fileRefused) = await FileShipAsync(file, jwt).ConfigureAwait(false);
                posted += filePosted;
                refused += fileRefused;
                // An unreachable file ends the pass so later, newer files never ship ahead of it.
                if (!fileDone)
                    return new ShipReport(ShipStatus.Unreachable, posted);
            }
            // Refused means batches were only rejected this pass; NothingToSend means
            // nothing was read at all.
            return posted > 0 ? new ShipReport(ShipStatus.Sent, posted) : new ShipReport(refused > 0 ? ShipStatus.Refused : ShipStatus.NothingToSend, 0);
        }
        catch
        {
            // The semaphore is still released by finally, and any entries counted before the fault
            // are reported.
            return new ShipReport(ShipStatus.Unreachable, posted);
        }
        finally
        {
            _pass.Release();
        }
    }

    /// <summary>Turns timer-driven shipping on until the process exits, regardless of the enabled flag.</summary>
    public void ForceEnable() => _forced = true;

    private bool EnabledRead()
    {
        if (_forced)
            return true;
        // A throwing enabled delegate counts as disabled.
        try { return _enabledGet(); } catch { return false; }
    }

    /// <summary>The spool files oldest-first (the timestamp prefix sorts as text), skipping files another still-running process is writing.</summary>
    private IEnumerable<string> SpoolFiles()
    {
        string[] all;
        try
        {
            if (!Directory.Exists(_spoolDirectory))
                return [];
            all = Directory.GetFiles(_spoolDirectory, "*.clog");
        }
        catch
        {
            return [];
        }

        // File names start with yyyyMMdd, so ordinal text order is date order; same-day files then
        // sort by PID text.
        Array.Sort(all, StringComparer.OrdinalIgnoreCase);
        // Skipping files of live processes avoids reading a file another writer is still appending
        // to.
        return Array.FindAll(all, SpoolFileIsOurs);
    }

    /// <summary>
    /// A spool file still ours: its PID is this process's (the file the appender is writing now), no PID is recognisable, or that process has exited.
    /// </summary>
    private static bool SpoolFileIsOurs(string path)
    {
        int? pid = SpoolFileProcessId(path);
        // Files without a parseable PID are shipped.
        if (pid is null)
            return true;
        if (pid == ClientLogSpool.ProcessId)
            return true;
        return !ProcessIsRunning(pid.Value);
    }

    /// <summary>Parses the trailing "-{pid}.clog" from a spool file name; null when the shape isn't there.</summary>
    private static int? SpoolFileProcessId(string path)
    {
        string stem = Path.GetFileNameWithoutExtension(path);
        int dash = stem.LastIndexOf('-');
        // A name ending in a dash has no PID.
        if (dash < 0 || dash == stem.Length - 1)
            return null;
        return int.TryParse(stem.AsSpan(dash + 1), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int pid)
            ? pid
            : null;
    }

    /// <summary>A process is running: GetProcessById returned without exception and Process.HasExited is false.</summary>
    private static bool ProcessIsRunning(int pid)
    {
        try
        {
            using var process = System.Diagnostics.Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch
        {
            // A PID that does not resolve, for example because the process exited, counts as not
            // running, so its file is shipped.
            return false;
        }
    }

    /// <summary>
    /// One file's pass: chunks until the high-water mark reaches the last complete-line boundary (or the service stops cooperating): a Retry outcome stops
    /// the whole pass; a malformed chunk advances past the offending bytes so the file doesn't strand.
    /// </summary>
    private async Task<(bool done, int posted, int refused)> FileShipAsync(string path, string jwt)
    {
        long offset = OffsetRead(path);
        int posted = 0;
        int refused = 0;
        while (!_disposed)
        {
            Chunk? chunk = ChunkRead(path, offset);
            // A null chunk means end of file, an unreadable file, or a trailing partial line; the
            // file counts as done and the partial line waits for the next pass.
            if (chunk is null || chunk.LineCount == 0)
                return (true, posted, refused);
            var entries = EntriesParse(chunk.Text);
            // A chunk whose lines all failed to parse is skipped past without posting, so bad
            // bytes never block the file.
            if (entries.Count == 0)
            {
                offset += chunk.ByteCount;
                OffsetWrite(path, offset);
                continue;
            }
            switch (await BatchPostAsync(entries, jwt).ConfigureAwait(false))
            {
                case PostOutcome.Accepted:
                    offset += chunk.ByteCount;
                    OffsetWrite(path, offset);
                    posted += entries.Count;
                    continue;
                case PostOutcome.Rejected:
                    // Rejected batches advance like accepted ones; only Retry leaves the mark
                    // where it was.
                    offset += chunk.ByteCount;
                    OffsetWrite(path, offset);
                    refused += entries.Count;
                    continue;
                case PostOutcome.Retry:
                default:
                    return (false, posted, refused);
            }
        }
        return (true, posted, refused);
    }

    /// <summary>
    /// Reads from <paramref name="path"/> at <paramref name="offset"/> up to the last newline within <see cref="ChunkBytes"/> and <see cref="MaxBatch"/> lines, decoded as UTF-8 with no BOM,
    /// matching the spool's writer.
    /// </summary>
    /// <returns>
    /// (Text: the bytes decoded to UTF8; ByteCount: bytes consumed from the file; LineCount: newline count); null when the file is empty past the offset, had
    /// no complete line within the chunk, or wasn't readable.
    /// </returns>
    private static Chunk? ChunkRead(string path, long offset)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // An offset at or beyond the length means nothing new has been written.
            if (offset >= stream.Length)
                return null;
            if (offset > 0)
                stream.Seek(offset, SeekOrigin.Begin);
            // The length minus the offset is below ChunkBytes when it is narrowed, so the cast to
            // int cannot overflow.
            int toRead = (int)Math.Min(ChunkBytes, stream.Length - offset);
            byte[] buffer = new byte[toRead];
            int n = stream.Read(buffer, 0, toRead);
            if (n <= 0)
                return null;
            // The search runs only over the n bytes actually read; for example, 1000 bytes with
            // the last newline at index 899 gives a 900-byte chunk.
            int lastLineEnd = Array.LastIndexOf(buffer, (byte)'\n', n - 1);
            // A single line longer than 256 KB never contains a newline within the chunk, so the
            // file stays at this offset.
            if (lastLineEnd < 0)
                return null;
            // The chunk ends at the MaxBatch-th line at the latest, so every line of it fits in
            // one batch and the mark never passes a line that was not posted.
            for (int i = 0, seen = 0; i < lastLineEnd; i++)
                if (buffer[i] == (byte)'\n' && ++seen == MaxBatch) { lastLineEnd = i; break; }
            int bytes = lastLineEnd + 1;
            // The cut is right after a newline byte, so no UTF-8 sequence is split.
            string text = FileEncoding.GetString(buffer, 0, bytes);
            int lines = 0;
            foreach (char c in text) if (c == '\n') lines++;
            return new Chunk { Text = text, ByteCount = bytes, LineCount = lines };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// One JSON object per line, skipping blank lines and lines that don't parse. Capped at <see cref="MaxBatch"/> so a POST body stays inside the
    /// service's limit.
    /// </summary>
    private static List<ClientLogEntry> EntriesParse(string text)
    {
        var entries = new List<ClientLogEntry>();
        foreach (string raw in text.Split('\n'))
        {
            // For example, 2500 lines yield 2000 entries.
            if (entries.Count >= MaxBatch)
                break;
            if (string.IsNullOrWhiteSpace(raw))
                continue;
            try
            {
                ClientLogEntry? entry = JsonSerializer.Deserialize<ClientLogEntry>(raw, JsonOpts);
                if (entry is not null)
                    entries.Add(entry);
            }
            catch
            {
                // Malformed line: skipped, not fatal; the file advances past the chunk either way.
            }
        }
        return entries;
    }

    /// <summary>
    /// POSTs one batch with the session JWT as the bearer. Returns the action: Accepted (any success status) lets the walk continue; Rejected (400/413/422 -
    /// the body isn't shippable, so the high-water mark moves on and the file isn't stranded forever); Retry (any other status or a transport fault) stops
    /// the walk, and the mark hasn't moved, so the next attempt resumes at the same chunk.
    /// </summary>
    private async Task<PostOutcome> BatchPostAsync(List<ClientLogEntry> entries, string jwt)
    {
        try
        {
            // The path is relative, so the base address must end with a slash.
            using var request = new HttpRequestMessage(HttpMethod.Post, "Logs/client") { Content = JsonContent.Create(new ClientLogBatch(entries.ToArray())) };
            request.Headers.Authorization = new("Bearer", jwt);
            using HttpResponseMessage response = await _http.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return PostOutcome.Accepted;
            // Only these three statuses advance the mark; for example, 401, 429 and 5xx all retry.
            return response.StatusCode switch
            {
                System.Net.HttpStatusCode.BadRequest or
                System.Net.HttpStatusCode.RequestEntityTooLarge or
                (System.Net.HttpStatusCode)422 => PostOutcome.Rejected,
                _ => PostOutcome.Retry,
            };
        }
        catch
        {
            return PostOutcome.Retry;
        }
    }

    /// <summary>A spool file's byte high-water mark, or 0 - a missing, unreadable, negative or beyond-EOF sidecar means "start at the top"; the last is the case of a spool file recreated shorter than its sidecar remembers.</summary>
    private long OffsetRead(string path)
    {
        try
        {
            string sidecar = SidecarPathFor(path);
            if (!File.Exists(sidecar))
                return 0;
            // Text that does not parse restarts the file from the top, which re-sends lines
            // already sent.
            if (!long.TryParse(File.ReadAllText(sidecar).Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long offset))
                return 0;
            if (offset < 0)
                return 0;
            long length = new FileInfo(path).Length;
            // A sidecar beyond the current length means the file was recreated, so shipping
            // restarts at the top.
            return offset > length ? 0 : offset;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// The sidecar holds just the decimal offset, written invariant, so OffsetRead parses it back
    /// exactly.
    /// </summary>
    private void OffsetWrite(string path, long offset)
    {
        try
        {
            File.WriteAllText(SidecarPathFor(path), offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        catch
        {
            // Best-effort, like every part of this: the next attempt re-ships from the last mark that stuck.
        }
    }

    /// <summary>
    /// The decoded text of a chunk with the number of bytes it covers and its newline count.
    /// </summary>
    private sealed class Chunk
    {
        public required string Text { get; init; }
        public required long ByteCount { get; init; }
        public required int LineCount { get; init; }
    }

    private enum PostOutcome { Accepted, Rejected, Retry }
    /// <summary>
    /// Without a BOM, offset 0 is the first JSON line, matching the spool writer.
    /// </summary>
    private static readonly UTF8Encoding FileEncoding = new(false);

    public void Dispose()
    {
        if (_disposed)
            return;
        Stop();
        // The final pass runs before _disposed is set so it is not turned away; the wait is capped
        // at 5 seconds and then continues.
        try { ShipAsync().Wait(TimeSpan.FromSeconds(5)); } catch { }
        // Set after the final pass so a pass still running sees it between files and chunks and
        // stops.
        _disposed = true;
        _http.Dispose();
    }

}

/// <summary>
/// The outcome of one ship attempt.
/// </summary>
/// <param name="Status">What happened in the attempt.</param>
/// <param name="EntriesSent">Entries the service accepted in the attempt.</param>
public sealed record ShipReport(ShipStatus Status, int EntriesSent);
