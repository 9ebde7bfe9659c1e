/*
 * Parameter blocks whose int fields are laid out sequentially, so they can be passed by ref to the
 * SDK's set and get calls and read back from reply payloads with MemoryMarshal.Read.
 */
using System.Runtime.InteropServices;

namespace UHFReader
{
    [StructLayout(LayoutKind.Sequential)]
    public struct tagReaderBasicParam
    {
        public int BaudRate;
        public int Power;
        public int Region;
        public int Frequency;
        public int WorkMode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagReaderAutoParam
    {
        public int Interval;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct InvParam
    {
        public int Interval;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct gpioinfo_s
    {
        public int Pin;
        public int Level;
    }
}
