// Stands in for a serial cable: a pseudo-terminal pair. The device stand-in holds the
// master end; PortName (the slave end, /dev/pts/N) is what the project's class opens.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SerialDevices;

public sealed class PtyLine : IDisposable
{
    [StructLayout(LayoutKind.Sequential)]
    struct PollFd { public int fd; public short events; public short revents; }

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, uint n, int timeout);
    [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
    [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
    [DllImport("libc")] static extern int close(int fd);

    const short POLLIN = 1;
    int mFd;

    public PtyLine()
    {
        mFd = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
        if (mFd < 0 || grantpt(mFd) != 0 || unlockpt(mFd) != 0)
            throw new InvalidOperationException("pty: errno " + Marshal.GetLastWin32Error());
        var termios = new byte[256];
        tcgetattr(mFd, termios);
        cfmakeraw(termios);
        tcsetattr(mFd, 0, termios);
        PortName = Marshal.PtrToStringAnsi(ptsname(mFd))!;
    }

    public string PortName { get; }

    /// <summary>Waits up to timeoutMs for bytes from the other end; empty when none came.</summary>
    public byte[] Read(int timeoutMs)
    {
        var p = new PollFd { fd = mFd, events = POLLIN };
        if (poll(ref p, 1, timeoutMs) > 0)
        {
            var buf = new byte[4096];
            long n = (long)read(mFd, buf, (IntPtr)buf.Length);
            if (n > 0)
            {
                Array.Resize(ref buf, (int)n);
                return buf;
            }
            Thread.Sleep(timeoutMs); // hang-up: the other end is not open, wait for it
        }
        return new byte[0];
    }

    public void Write(byte[] data) => write(mFd, data, (IntPtr)data.Length);

    public void Dispose()
    {
        if (mFd >= 0)
            close(mFd);
        mFd = -1;
    }
}
