using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Win32;

namespace Core.Invoke;

/// <summary>
/// Provides <see cref="Console"/> related features. This class cannot be inherited.
/// </summary>
public sealed class ConsoleEx : IDisposable
{
    private const int DefaultConsoleBufferSize = 256;

    /// <summary>
    /// Lazy gives one instance per process; the constructor opens the console on first access of
    /// Instance.
    /// </summary>
    private static readonly Lazy<ConsoleEx> __instance
        = new(() => new ConsoleEx());

    private static readonly object s_lock = new();

    /// <summary>
    /// Initializes static members of the <see cref="ConsoleEx"/> class.
    /// </summary>
    static ConsoleEx()
    {
        // Enable legacy code page 437, 852, 850, etc.
        // Reference: https://stackoverflow.com/a/24287271
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    private nint _screenBuffer = nint.Zero;

    /// <summary>
    /// The standard output and error handles from before the screen buffer took their place.
    /// </summary>
    private nint _savedStdOut = nint.Zero;
    private nint _savedStdErr = nint.Zero;

    private bool _ownsConsole;
    /// <summary>
    /// Set only by Open and cleared only by Close; it tells whether an open was attempted, not
    /// whether it succeeded.
    /// </summary>
    private bool _isOpen;
    private bool _disposed;

    /// <summary>
    /// Prevents a default instance of the <see cref="ConsoleEx"/> class from being created.
    /// </summary>
    private ConsoleEx() => Open();

    /// <summary>
    /// Gets the <see cref="ConsoleEx"/> singleton instance.
    /// </summary>
    public static ConsoleEx Instance => __instance.Value;

    /// <summary>
    /// Gets a value that indicates whether the ConsoleEx owns the console.
    /// </summary>
    public bool OwnsConsole => _ownsConsole;

    /// <summary>
    /// Gets a value that indicates whether the ConsoleEx is opened.
    /// </summary>
    public bool IsOpen => _isOpen;

    /// <summary>
    /// Gets a value that indicates whether the current process has a console window.
    /// </summary>
    public static bool HasConsoleWindow
    {
        get => Kernel32.GetConsoleWindow() != nint.Zero;
    }

    /// <summary>
    /// Opens the <see cref="ConsoleEx"/> instance.
    /// </summary>
    public bool Open()
    {
        lock (this)
        {
            if (_isOpen)
            {
                // A repeated Open does no work again and only reports whether a console window
                // exists now.
                return HasConsoleWindow;
            }

            // Marked open before any attempt, so a failed open is not retried until Close runs.
            _isOpen = true;

            // A console already exists, so it is reused and never freed by Close.
            if (HasConsoleWindow)
            {
                CreateAndActivateScreenBufferIfWanted();
                RouteStdIoToMe();
                return true;
            }
            // The WinForms check comes before attaching to the parent, so a WinForms process gets
            // a console of its own rather than the parent's.
            if (IsWinFormsProcess() == true)
            {
                // On WinForms app: allocate console window first
                // Note: The DebugToConsole should be enabled after the WinForms Application.Run
                _ownsConsole = Helpers.ConsoleAlloc() == true;

                // Check console window again...
                if (HasConsoleWindow == false)
                {
                    // Allocation failed; _isOpen stays true and _ownsConsole is false, so Close
                    // will not free a console.
                    return false;
                }

                CreateAndActivateScreenBufferIfWanted();
                RouteStdIoToMe();
                DebugToConsole.Enable();

                return true;
            }
            // -1 asks for the parent process's console; failure means this process has no console
            // to use.
            if (Kernel32.AttachConsole(-1) == false || HasConsoleWindow == false)
            {
                return false;
            }

            // An attached console belongs to the parent, so Close must not free it.
            _ownsConsole = false;

            CreateAndActivateScreenBufferIfWanted();
            RouteStdIoToMe();
            DebugToConsole.Enable();

            return true;
        }
    }

    /// <summary>
    /// Closes the <see cref="ConsoleEx"/> instance.
    /// </summary>
    public void Close()
    {
        lock (this)
        {
            if (_isOpen == false)
                return;
            _isOpen = false;
            // The screen buffer is closed before the console is freed, because the buffer handle
            // belongs to that console.
            if (_screenBuffer != nint.Zero)
            {
                // Standard output and error go back to their earlier handles before the buffer
                // they point at is closed, and the managed writers are rebuilt on them.
                Kernel32.SetStdHandle(-11, new SafeFileHandle(_savedStdOut, false));
                Kernel32.SetStdHandle(-12, new SafeFileHandle(_savedStdErr, false));
                RouteStdIoToStdHandles();
                Kernel32.CloseHandle(_screenBuffer);
                // Zero here makes Size and Cursor return false after Close.
                _screenBuffer = 0;
            }

            if (_ownsConsole == true)
            {
                Helpers.ConsoleFree();
                _ownsConsole = false;
            }
        }
    }

    /// <summary>
    /// Update the size of the screen buffer.
    /// </summary>
    public bool Size(int width, int height)
    {
        // Returns false when no screen buffer was created, without touching the console.
        return (_screenBuffer != 0 && Helpers.ConsoleSetScreenBufferSize(_screenBuffer, width, height));
    }

    /// <summary>
    /// Update the cursor coordinate of the screen buffer.
    /// </summary>
    public bool Cursor(int x, int y)
    {
        return (_screenBuffer != 0 && Helpers.ConsoleSetCursor(_screenBuffer, x, y));
    }

    /// <summary>
    /// Gets or sets the title of the console.
    /// </summary>
    public string Title
    {
        get => Console.Title ?? string.Empty;
        set => Console.Title = value;
    }

    /// <summary>
    /// Releases all the resources used by the <see cref="ConsoleEx"/> instance.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose does nothing; Close is itself guarded by _isOpen as well.
        if (_disposed == true)
        {
            return;
        }

        _disposed = true;

        lock (s_lock)
        {
            Close();
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Create and activate the screen buffer if wanted...
    /// </summary>
    private void CreateAndActivateScreenBufferIfWanted()
    {
        // On failure this stores zero, and standard output and error then stay on their existing
        // handles.
        _screenBuffer = Helpers.ConsoleCreateScreenBuffer();

        if (_screenBuffer != 0)
        {
            Helpers.ConsoleSetActiveScreenBuffer(_screenBuffer);
        }
    }

    /// <summary>
    /// Route STDIOs to the console.
    /// </summary>
    private void RouteStdIoToMe()
    {
        if (_screenBuffer != 0)
        {
            // The SafeFileHandle does not own the buffer, so the buffer handle is closed only by
            // Close.
            SafeFileHandle h = new(_screenBuffer, false);

            _savedStdOut = Kernel32.GetStdHandle(-11);
            _savedStdErr = Kernel32.GetStdHandle(-12);

            // -11 and -12 select standard output and standard error; standard input is not
            // redirected.
            Kernel32.SetStdHandle(-11, h); // STD_OUTPUT_HANDLE
            Kernel32.SetStdHandle(-12, h); // STD_ERROR_HANDLE
        }

        // The managed Console caches its readers and writers, so they must be rebuilt after the
        // standard handles change.
        RebindManagedConsoleStreams();
    }

    /// <summary>
    /// Route STDIOs to the STD handles.
    /// </summary>
    private static void RouteStdIoToStdHandles()
    {
        RebindManagedConsoleStreams();
    }

    /// <summary>
    /// Re-bind the managed Console reader/writer methods.
    /// </summary>
    private static void RebindManagedConsoleStreams()
    {
        // Standard input reader
        Stream inputStream = Console.OpenStandardInput(DefaultConsoleBufferSize);

        // If input is Stream.Null, StreamReader.Null is used, so reads return nothing and do not
        // throw.
        Console.SetIn(
            inputStream == Stream.Null
                ? StreamReader.Null
                : new StreamReader(
                    inputStream,
                    Encoding.GetEncoding(Kernel32.GetConsoleCP()),
                    false,
                    DefaultConsoleBufferSize
                )
        );

        // Standard output writer
        Stream outputStream = Console.OpenStandardOutput(DefaultConsoleBufferSize);

        // AutoFlush makes each write reach the console at once, which trace output relies on.
        Console.SetOut(
            outputStream == Stream.Null
                ? StreamWriter.Null
                : new StreamWriter(
                    outputStream,
                    Encoding.GetEncoding(Kernel32.GetConsoleOutputCP()),
                    DefaultConsoleBufferSize
                ) { AutoFlush = true }
        );

        // Standard error writer
        Stream errorStream = Console.OpenStandardError(DefaultConsoleBufferSize);

        Console.SetError(
            errorStream == Stream.Null
                ? StreamWriter.Null
                : new StreamWriter(
                    errorStream,
                    Encoding.GetEncoding(Kernel32.GetConsoleOutputCP()),
                    DefaultConsoleBufferSize
                ) { AutoFlush = true }
        );
    }

    /// <summary>
    /// Attach to parent console...
    /// Return:
    ///   - false: Not AttachConsole or error.
    ///   - true: AttachConsole ok.
    /// </summary>
    public static bool AttachToParentConsole()
    {
        return Kernel32.AttachConsole(-1);
    }

    /// <summary>
    /// Determines if the current process is a WinForms application (best effort).
    /// </summary>
    /// <remarks>
    /// This method checks whether the WinForms <c>Application</c> type is available
    /// and whether its <c>MessageLoop</c> property exists, which indicates a WinForms
    /// application context. In some early initialization scenarios (for
    /// example, before <c>Application.Run()</c> has been called), the <c>MessageLoop</c>
    /// property may exist even though the message loop is not running yet.
    /// </remarks>
    /// <returns>
    /// <c>true</c> if the process appears to be a WinForms application;
    /// otherwise, <c>false</c>.
    /// </returns>
    [UnconditionalSuppressMessage("Trimming", "IL2026")]
    [UnconditionalSuppressMessage("AOT", "IL3053")]
    private static bool IsWinFormsProcess()
    {
        try
        {
            // Loads the type by name, which returns null instead of throwing when WinForms is not
            // loaded.
            Type? t = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms", false);

            if (t == null)
            {
                return false;
            }

            if (t.GetProperty("MessageLoop") == null)
            {
                return false;
            }

            return true;
        }
        catch
        {
            // Any reflection failure is treated as not being a WinForms process.
            return false;
        }
    }
}
