/*
 * Streams an HTTP GET response body into a file and reports progress as it goes. The body is read
 * chunk by chunk into a temporary ".download" file beside the destination. When the read finishes,
 * that file replaces the destination; if anything fails or is cancelled, the temporary file is
 * deleted. Progress reports are throttled by elapsed time through a local function that shares the
 * byte counters and the stopwatch with the read loop.
 */
namespace Core;

public sealed class DownloadProgress
{
    public long BytesReceived { get; init; }
    public long? TotalBytes { get; init; }

    /// <summary>
    /// Percent is null when the length is unknown or zero; for example, 50 bytes out of 200 gives
    /// 25.0.
    /// </summary>
    public double? Percent => TotalBytes is > 0
        ? BytesReceived * 100.0 / TotalBytes.Value
        : null;

    public double? BytesPerSecond { get; init; }
}

public static class HttpDownloader
{
    public static async Task DownloadFileAsync(
        HttpClient http,
        Uri requestUri,
        string destinationPath,
        IProgress<DownloadProgress>? progress = null,
        int bufferSize = 128 * 1024,
        TimeSpan? progressInterval = null,
        CancellationToken cancellationToken = default)
    {
        if (http is null) throw new ArgumentNullException(nameof(http));
        if (requestUri is null) throw new ArgumentNullException(nameof(requestUri));
        if (string.IsNullOrWhiteSpace(destinationPath))
            throw new ArgumentException("Destination is required.", nameof(destinationPath));
        if (bufferSize <= 0) throw new ArgumentOutOfRangeException(nameof(bufferSize));

        // With no interval given, at most one unforced report is sent every 100 ms.
        progressInterval ??= TimeSpan.FromMilliseconds(100);

        var destDir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(destDir))
            Directory.CreateDirectory(destDir);

        // Any leftover temporary file is removed first, because FileMode.CreateNew below fails if
        // the file exists; if the delete fails, that error is ignored and the open throws instead.
        var tempPath = destinationPath + ".download";
        try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }

        using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
        // rather than buffered in memory.
        using var response = await http.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            cancellationToken).ConfigureAwait(false);

        response.EnsureSuccessStatusCode();

        // ContentLength is null when the server sends no length, and then TotalBytes and Percent
        // stay null.
        long? totalBytes = response.Content.Headers.ContentLength;
        long totalRead = 0;

        var sw = System.Diagnostics.Stopwatch.StartNew();
        long lastReportedBytes = 0;
        long lastReportMs = 0;

        try
        {
            using (var contentStream = await response.Content
                .ReadAsStreamAsync(cancellationToken)
                .ConfigureAwait(false))
            using (var fileStream = new FileStream(
                tempPath,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                bufferSize: bufferSize,
                useAsync: true))
            {
                var buffer = new byte[bufferSize];

                while (true)
                {
                    var read = await contentStream.ReadAsync(
                        buffer.AsMemory(0, buffer.Length),
                        cancellationToken).ConfigureAwait(false);

                    if (read == 0) break;

                    await fileStream.WriteAsync(
                        buffer.AsMemory(0, read),
                        cancellationToken).ConfigureAwait(false);

                    totalRead += read;

                    ReportIfDue(force: false);
                }

                await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }

            // The forced report runs after the file stream is closed, so the final byte count is
            // reported even if the interval has not passed.
            ReportIfDue(force: true);

            // An existing destination is deleted so that File.Move can take its name.
            if (File.Exists(destinationPath))
                File.Delete(destinationPath);

            File.Move(tempPath, destinationPath);
        }
        catch
        {
            // Cleanup errors are swallowed so that the original exception, including a
            // cancellation, is the one rethrown.
            try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            throw;
        }


        void ReportIfDue(bool force = false)
        {
            if (progress is null) return;

            var elapsedMs = sw.ElapsedMilliseconds;
            // Unforced calls return until progressInterval has passed since the last report.
            if (!force && (elapsedMs - lastReportMs) < progressInterval.Value.TotalMilliseconds)
                return;

            var deltaBytes = totalRead - lastReportedBytes;
            var deltaSeconds = (elapsedMs - lastReportMs) / 1000.0;

            double? bps = null;
            // No rate is given on a report while lastReportMs is still 0. For example, with a
            // previous report at 1000 ms and 100000 bytes, and this one at 1500 ms and 300000
            // bytes, the rate is 200000 / 0.5 = 400000 bytes per second.
            if (lastReportMs > 0 && deltaSeconds > 0)
                bps = deltaBytes / deltaSeconds;

            progress.Report(new DownloadProgress
            {
                BytesReceived = totalRead,
                TotalBytes = totalBytes,
                BytesPerSecond = bps
            });

            lastReportedBytes = totalRead;
            lastReportMs = elapsedMs;
        }
    }
}
