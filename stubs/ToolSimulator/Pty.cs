// Stands in for the torque tool: its end of the USB serial line, a pseudo-terminal whose slave the app opens as the port.
using System.Runtime.InteropServices;

namespace ToolSimulator;

/// <summary>
/// The master of a pty in raw mode, its slave linked at the port path. The slave is kept open here as well, so the
/// app closing its port does not hang up the line; <see cref="Close"/> unplugs the tool (both ends closed, link gone).
/// </summary>
internal sealed class Pty(string linkPath)
{
    private const short PollIn = 1;
    private readonly Lock _writeLock = new();
    private int _master = -1, _slave = -1;

    public string LinkPath => linkPath;

    public string? SlavePath { get; private set; }

    public bool IsOpen => _master >= 0;

    public void Open()
    {
        if (openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            throw new IOException($"openpty failed, errno {Marshal.GetLastPInvokeError()}");

        var termios = new byte[256]; // larger than struct termios
        tcgetattr(_slave, termios);
        cfmakeraw(termios);
        tcsetattr(_slave, 0, termios);

        SlavePath = Marshal.PtrToStringAnsi(ttyname(_slave));
        DeleteLink();
        File.CreateSymbolicLink(linkPath, SlavePath!);
    }

    /// <summary>
    /// Waits up to <paramref name="timeoutMs"/> for bytes from the app; returns none on timeout or when closed.
    /// </summary>
    public byte[] Read(int timeoutMs)
    {
        if (_master < 0)
        {
            Thread.Sleep(timeoutMs);
            return [];
        }

        var fds = new PollFd { Fd = _master, Events = PollIn };
        if (poll(ref fds, 1, timeoutMs) <= 0 || (fds.Revents & PollIn) == 0)
            return [];

        var buffer = new byte[4096];
        var count = read(_master, buffer, buffer.Length);
        return count > 0 ? buffer[..count] : [];
    }

    public void Write(byte[] data)
    {
        lock (_writeLock)
        {
            if (_master >= 0)
                write(_master, data, data.Length);
        }
    }

    public void Close()
    {
        lock (_writeLock)
        {
            DeleteLink();
            close(_slave);
            close(_master);
            _master = _slave = -1;
        }
    }

    /// <summary>
    /// Removes the link of an earlier run; any other file at the port path is left alone (the link then fails).
    /// </summary>
    private void DeleteLink()
    {
        var link = new FileInfo(linkPath);
        if (link.LinkTarget is not null)
            link.Delete();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);

    [DllImport("libc")]
    private static extern int tcgetattr(int fd, byte[] termios);

    [DllImport("libc")]
    private static extern void cfmakeraw(byte[] termios);

    [DllImport("libc")]
    private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

    [DllImport("libc")]
    private static extern IntPtr ttyname(int fd);

    [DllImport("libc")]
    private static extern int poll(ref PollFd fds, uint count, int timeoutMs);

    [DllImport("libc")]
    private static extern int read(int fd, byte[] buffer, int count);

    [DllImport("libc")]
    private static extern int write(int fd, byte[] buffer, int count);

    [DllImport("libc")]
    private static extern int close(int fd);
}
