/*
 * Runs a demo session against a reader on a local network port and prints every reply the SDK
 * sends back. Main registers one callback, opens a connection that addresses CAN ids 1 and 2, then
 * issues version, power, parameter and single-inventory calls. Their results arrive through
 * OnReply rather than as return values. OnReply also keeps the payload of the latest cmd 22 reply,
 * and Main polls for it for up to about a second. If a payload arrives, Main uses it as the EPC
 * for a write and a read of the same tag; if not, those two calls are skipped. The session ends
 * with a short continuous inventory on id 2 and closes the connection.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace UHFReader.Example
{
    class Program
    {
        // Kept in a field so that the delegate stays alive while the SDK calls it.
        static readonly r101l_api.CallbackDelegate callback = OnReply;
        /// <summary>
        /// Written by OnReply and polled by Main's wait loop; volatile makes each poll read the
        /// field again instead of reusing an earlier value.
        /// </summary>
        static volatile byte[] foundEpc;

        static void OnReply(int fd, int canId, byte cmd, int err_code, int len, IntPtr data)
        {
            // The len bytes at data are copied into a managed array so that they stay usable after
            // the callback returns; with len 0 the array is empty and the copy is skipped.
            byte[] bytes = new byte[len];
            if (len > 0)
            {
                Marshal.Copy(data, bytes, 0, len);
            }
            if (cmd == 22)
            {
                foundEpc = bytes;
            }
            Console.WriteLine($"  fd={fd} canId={canId} cmd={cmd} err_code={err_code} data={Convert.ToHexString(bytes)}");
        }

        static void Main()
        {
            r101l_api.sdk_init(0, callback);
            int[] canIds = { 1, 2 };
            int fd = r101l_api.openNetPort("127.0.0.1", 4001, canIds, canIds.Length);
            Console.WriteLine($"openNetPort: fd={fd}");

            Console.WriteLine("getReaderVersion:");
            r101l_api.getReaderVersion(fd, 1);
            Console.WriteLine("setPower 20, getBasicParam:");
            r101l_api.setPower(fd, 20, 1);
            r101l_api.getBasicParam(fd, 1);
            Console.WriteLine("inventoryOnce:");
            r101l_api.inventoryOnce(fd, 1);
            // The inventory's reply may come through the callback after inventoryOnce returns.
            for (int i = 0; i < 20 && foundEpc == null; i++)
            {
                // Twenty waits of 50 ms bound the wait at about one second.
                Thread.Sleep(50);
            }

            // One copy, so that a later tag report cannot send the write and the read to different tags.
            byte[] epc = foundEpc;
            // Four zero bytes, passed as the access password of both tag calls.
            byte[] password = new byte[4];
            if (epc == null)
            {
                Console.WriteLine("no tag in range: writeTagData and readTagData skipped");
            }
            else
            {
                Console.WriteLine("writeTagData to user memory, readTagData:");
                // Bank 3, word offset 0, two words: the four data bytes fill two 16-bit words, and
                // the read below asks for the same range.
                r101l_api.writeTagData(fd, epc.Length, epc, password, 3, 0, 2, new byte[] { 0xCA, 0xFE, 0xBE, 0xEF }, 1);
                r101l_api.readTagData(fd, epc.Length, epc, password, 3, 0, 2, 1);
            }

            Console.WriteLine("inventoryStart, inventoryStop:");
            r101l_api.inventoryStart(fd, 2);
            // The 150 ms pause gives the continuous rounds time to report before inventoryStop.
            Thread.Sleep(150);
            r101l_api.inventoryStop(fd, 2);
            r101l_api.closeNetPort(fd);
            Console.WriteLine("closeNetPort");
        }
    }
}
