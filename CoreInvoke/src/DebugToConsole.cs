/*
 * Sends Trace output to Console.Out, adding the "console" listener only once.
 */
using System.Diagnostics;

namespace Core.Invoke;

public static class DebugToConsole
{
    public static void Enable()
    {
        if (Trace.Listeners["console"] == null)
        {
            // Captures the current Console.Out writer, so it must run after the streams are
            // rebound.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out) { Name = "console" });
        }

        Trace.AutoFlush = true;
    }
}
