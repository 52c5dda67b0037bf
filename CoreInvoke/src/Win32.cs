/*
 * Declares P/Invoke entry points for console, icon and GDI calls, and wraps the console ones in
 * Helpers. Helpers turn the program's int sizes into COORD values and the invalid-handle result
 * into 0. The structs are laid out in sequence to match the native ones field for field.
 * NativeIntZero gives nint a Zero to compare those handles against. Nothing here closes the
 * handles it returns.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Win32;

/// <summary>
/// kernel32.dll console calls. Windows only: on other systems each call throws
/// DllNotFoundException or EntryPointNotFoundException.
/// </summary>
public static class Kernel32
{
    [DllImport("kernel32.dll")]
    public static extern nint GetConsoleWindow();

    /// <summary>
    /// SetLastError keeps the Win32 error code, so Marshal.GetLastWin32Error can read why a false
    /// result came back. The Bool marshalling maps the four-byte native BOOL.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool AttachConsole(int dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool AllocConsole();

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FreeConsole();

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CloseHandle(nint hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetStdHandle(int nStdHandle, SafeFileHandle hHandle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nint GetStdHandle(int nStdHandle);

    [DllImport("kernel32.dll")]
    public static extern int GetConsoleCP();

    [DllImport("kernel32.dll")]
    public static extern int GetConsoleOutputCP();

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nint CreateConsoleScreenBuffer(uint dwDesiredAccess, uint dwShareMode,
        nint lpSecurityAttributes, uint dwFlags, nint lpScreenBufferData);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetConsoleActiveScreenBuffer(nint hConsoleOutput);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetConsoleScreenBufferSize(nint hConsoleOutput, COORD dwSize);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetConsoleCursorPosition(nint hConsoleOutput, COORD dwCursorPosition);
}

/// <summary>
/// Two 16-bit fields in this order, as in the native COORD, passed by value to the buffer-size and
/// cursor calls.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct COORD
{
    public short X;
    public short Y;
}

/// <summary>
/// The console steps ConsoleEx takes, each a kernel32 call (Windows only).
/// </summary>
public static class Helpers
{
    private const uint GENERIC_READ = 0x80000000;
    private const uint GENERIC_WRITE = 0x40000000;
    private const uint FILE_SHARE_READ = 0x1;
    private const uint FILE_SHARE_WRITE = 0x2;
    private const uint CONSOLE_TEXTMODE_BUFFER = 0x1;
    /// <summary>
    /// -1 is the value CreateConsoleScreenBuffer returns on failure.
    /// </summary>
    private static readonly nint INVALID_HANDLE_VALUE = -1;

    public static bool ConsoleAlloc() => Kernel32.AllocConsole();

    public static bool ConsoleFree() => Kernel32.FreeConsole();

    /// <summary>
    /// A new text-mode screen buffer; 0 when it could not be created.
    /// </summary>
    public static nint ConsoleCreateScreenBuffer()
    {
        // Asks for read and write access, shared for both, as a text-mode buffer, with no security
        // attributes and no buffer data.
        nint h = Kernel32.CreateConsoleScreenBuffer(GENERIC_READ | GENERIC_WRITE,
            FILE_SHARE_READ | FILE_SHARE_WRITE, 0, CONSOLE_TEXTMODE_BUFFER, 0);
        // Turns the failure value into 0, so callers test a single sentinel, the same one
        // NativeIntZero.Zero gives.
        return h == INVALID_HANDLE_VALUE ? 0 : h;
    }

    public static bool ConsoleSetActiveScreenBuffer(nint buffer) => Kernel32.SetConsoleActiveScreenBuffer(buffer);

    /// <summary>
    /// Width and height go into short fields, so they must fit a short to reach the call unchanged.
    /// For example, 120 by 9000 becomes X = 120, Y = 9000.
    /// </summary>
    public static bool ConsoleSetScreenBufferSize(nint buffer, int width, int height)
        => Kernel32.SetConsoleScreenBufferSize(buffer, new COORD { X = (short)width, Y = (short)height });

    public static bool ConsoleSetCursor(nint buffer, int x, int y)
        => Kernel32.SetConsoleCursorPosition(buffer, new COORD { X = (short)x, Y = (short)y });
}

/// <summary>
/// user32.dll ICONINFO: the bitmaps and hot spot of an icon or cursor.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ICONINFO
{
    /// <summary>
    /// Native BOOL is four bytes, hence the Bool marshalling. True marks an icon, false a cursor.
    /// </summary>
    [MarshalAs(UnmanagedType.Bool)]
    public bool fIcon;
    public int xHotspot;
    public int yHotspot;
    public IntPtr hbmMask;
    public IntPtr hbmColor;
}

/// <summary>
/// user32.dll calls (Windows only).
/// </summary>
public static class User32
{
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr CreateIconIndirect(ref ICONINFO icon);
}

/// <summary>
/// gdi32.dll calls (Windows only).
/// </summary>
public static class Gdi32
{
    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(IntPtr hObject);
}

/// <summary>
/// nint.Zero, which native ints have only on runtimes where nint is IntPtr.
/// </summary>
public static class NativeIntZero
{
    /// <summary>
    /// A static extension property, so nint.Zero compiles as an expression returning 0.
    /// </summary>
    extension(nint)
    {
        public static nint Zero => 0;
    }
}
