using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace UHFReader.Tests
{
    public record Reply(int Fd, int CanId, byte Cmd, int Err, byte[] Data);

    // Starts the SDK once with a callback that keeps every reply; each test reads the replies of its own fd.
    public static class Sdk
    {
        /// <summary>
        /// Filled from the SDK's thread while tests read it; it is never cleared, so replies are
        /// always picked out by fd.
        /// </summary>
        static readonly ConcurrentQueue<Reply> replies = new ConcurrentQueue<Reply>();
        /// <summary>
        /// The field keeps the delegate alive as long as native code may call it.
        /// </summary>
        static readonly r101l_api.CallbackDelegate callback = OnReply;

        static Sdk()
        {
            // The static constructor runs before the first use of Sdk, so sdk_init runs once for
            // the whole test run.
            r101l_api.sdk_init(0, callback);
        }

        static void OnReply(int fd, int canId, byte cmd, int err_code, int len, IntPtr data)
        {
            byte[] bytes = new byte[len];
            if (len > 0)
            {
                Marshal.Copy(data, bytes, 0, len);
            }
            replies.Enqueue(new Reply(fd, canId, cmd, err_code, bytes));
        }

        public static int Open(params int[] canIds)
        {
            int fd = r101l_api.openNetPort("127.0.0.1", 4001, canIds, canIds.Length);
            // openNetPort returns -1 when it refuses; any positive fd is taken as success.
            Assert.True(fd > 0);
            return fd;
        }

        public static Reply[] Of(int fd)
        {
            // A snapshot in arrival order; replies arriving later are not in it.
            return replies.Where(r => r.Fd == fd).ToArray();
        }

        // The newest reply of fd, which must answer cmd.
        public static Reply Last(int fd, byte cmd)
        {
            // Throws if fd has no reply yet.
            Reply reply = Of(fd).Last();
            Assert.Equal(cmd, reply.Cmd);
            return reply;
        }
    }
}
