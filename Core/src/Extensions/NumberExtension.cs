using System.Globalization;

namespace Core.Extensions;

public static class NumberExtension
{
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    /// <summary>
    /// A byte count in the largest unit that keeps it at 1 or more, e.g. 1536 is "1.5 KB".
    /// </summary>
    public static string ToComputerSize(this long bytes)
    {
        double size = bytes;
        int unit = 0;
        while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return unit == 0
            ? bytes.ToString(CultureInfo.InvariantCulture) + " B"
            : size.ToString("0.#", CultureInfo.InvariantCulture) + " " + Units[unit];
    }

    /// <summary>
    /// Bytes per second as a rate, e.g. 2048.0 is "2 KB/s".
    /// </summary>
    public static string ToTransferRate(this double bytesPerSecond)
        => ((long)Math.Round(bytesPerSecond)).ToComputerSize() + "/s";
}
