// Stand-in for a serial cable to a tool, used on machines that lack one: the master end of a
// pseudo-terminal, opened through libc, whose slave path a SerialPort opens as its port.
using System;
using System.Runtime.InteropServices;

namespace ToolSimulator
{
    /// <summary>
    /// The master end of a pseudo-terminal in raw mode. The slave is kept open here too, so the
    /// master never sees a hang-up while a client closes and reopens the port.
    /// </summary>
    public sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private int master = -1;
        private int slave = -1;

        /// <summary>
        /// The path of the slave end, e.g. /dev/pts/3.
        /// </summary>
        public string SlavePath { get; private set; }

        public PseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("cannot open a pseudo-terminal, errno " + Marshal.GetLastWin32Error());
            }

            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(SlavePath, O_RDWR | O_NOCTTY);

            // termios is 60 bytes on Linux; the buffer leaves room to spare.
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
        }

        /// <summary>
        /// Waits up to timeoutMs for bytes from the client; returns them, or an empty array.
        /// </summary>
        public byte[] Read(int timeoutMs)
        {
            PollFd[] fds = { new PollFd { Fd = master, Events = POLLIN } };
            if (master < 0 || poll(fds, 1, timeoutMs) <= 0 || (fds[0].Revents & POLLIN) == 0)
            {
                return new byte[0];
            }

            byte[] buffer = new byte[4096];
            int n = (int)read(master, buffer, (IntPtr)buffer.Length);
            if (n <= 0)
            {
                return new byte[0];
            }

            Array.Resize(ref buffer, n);
            return buffer;
        }

        public void Write(byte[] data)
        {
            int done = 0;
            while (done < data.Length && master >= 0)
            {
                byte[] rest = new byte[data.Length - done];
                Array.Copy(data, done, rest, 0, rest.Length);
                int n = (int)write(master, rest, (IntPtr)rest.Length);
                if (n < 0)
                {
                    throw new InvalidOperationException("write to the pseudo-terminal failed, errno " + Marshal.GetLastWin32Error());
                }

                done += n;
            }
        }

        public void Dispose()
        {
            if (slave >= 0)
            {
                close(slave);
                slave = -1;
            }

            if (master >= 0)
            {
                close(master);
                master = -1;
            }
        }
    }
}
