/*
 * Gives managed code one set of static calls into a native reader library that ships as separate
 * 32-bit and 64-bit DLLs. Each public method in r101l_api asks Is64Bit whether the process is
 * 64-bit, using IntPtr.Size. It then forwards its arguments unchanged to the same-named extern in
 * r101l_api_64 or r101l_api_32 and returns the native int where there is one. The two extern
 * classes hold matching cdecl declarations that differ only in the DLL they bind, so all three
 * lists must change together. sdk_init is the one call that hands managed code to the native side,
 * as a callback delegate, and no managed state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace UHFReader
{
    /// <summary>
    /// Public facade over the two binding classes. Every method except Is64Bit re-checks the
    /// process bitness on each call instead of caching it, which costs only a size read. The two
    /// extern classes below have no access modifier and so are internal, which means code outside
    /// this assembly reaches the native functions only through these wrappers.
    /// </summary>
    public class r101l_api
    {
        /// <summary>
        /// Declared cdecl so the function pointer made from it matches the calling convention the
        /// native library uses for callbacks; a mismatch in convention or parameter order would
        /// corrupt the stack on each callback. data_IntPtr arrives as a raw unmanaged pointer that
        /// the runtime neither copies nor converts, so a handler must read from it itself, for
        /// example with Marshal.Copy, and only within what the native side provides for that call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegate(int fd, int canId, byte cmd, int err_code, int len, IntPtr data_IntPtr);

        /// <summary>
        /// The delegate is handed to native code as a function pointer, and that pointer stays
        /// valid only while the delegate object is alive. If the library keeps it for later
        /// callbacks, the caller must hold a reference to pfnCallback, for instance in a static
        /// field, for as long as callbacks can arrive. Otherwise a garbage-collected delegate
        /// leaves the native side calling freed memory.
        /// </summary>
        public static void sdk_init(int mode, CallbackDelegate pfnCallback)
        {
            // Extern methods bind their DLL lazily on first call, and bitness never changes within
            // a process. So only the library for the current bitness has to be present beside the
            // program, and the other branch's DLL is not loaded.
            if (Is64Bit())
            {
                r101l_api_64.sdk_init(mode, pfnCallback);
            }
            else
            {
                r101l_api_32.sdk_init(mode, pfnCallback);
            }
        }

        /// <summary>
        /// Returns true only in a 64-bit process, where IntPtr.Size is 8; a 32-bit process gives 4.
        /// This reflects the process, not the OS. An AnyCPU build with Prefer 32-bit running on
        /// 64-bit Windows gets false and uses r101l_api_32.dll. The DLL must match the process
        /// bitness, or loading it fails with BadImageFormatException.
        /// </summary>
        public static bool Is64Bit()
        {
            return 8 == IntPtr.Size;
        }

        /// <summary>
        /// The string is marshaled with the DllImport default character set, ANSI, as a
        /// null-terminated char pointer. The int array is pinned and passed as a pointer to its
        /// first element without its length, so canNum must not exceed canId.Length. With canId =
        /// {1, 2, 3} and canNum = 2, the native side gets the address of the 1 and the count 2.
        /// </summary>
        public static int openNetPort(string nTargetAddress, int nTargetPort, int[] canId, int canNum)
        {
            // The -1 is overwritten on both branches, so the value returned is the native
            // function's own result. The same holds for every wrapper below that uses this
            // pattern.
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.openNetPort(nTargetAddress, nTargetPort, canId, canNum);
            }
            else
            {
                ret = r101l_api_32.openNetPort(nTargetAddress, nTargetPort, canId, canNum);
            }
            return ret;
        }

        /// <summary>
        /// The native close has no return value, so the caller cannot tell from this call whether
        /// fd was open or the close succeeded.
        /// </summary>
        public static void closeNetPort(int fd)
        {
            if (Is64Bit())
            {
                r101l_api_64.closeNetPort(fd);
            }
            else
            {
                r101l_api_32.closeNetPort(fd);
            }
        }

        /// <summary>
        /// Like the other get wrappers that take only fd and address, this has no output parameter.
        /// The only value handed back to the caller is the native int.
        /// </summary>
        public static int getReaderVersion(int fd,int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getReaderVersion(fd, address);
            }
            else
            {
                ret = r101l_api_32.getReaderVersion(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// canID is forwarded as a plain int alongside the reader address and is not checked or
        /// range-limited on the managed side. Any rejection of a bad value happens in native code
        /// and shows only in the returned int.
        /// </summary>
        public static int setCanId(int fd, int canID,int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setCanId(fd, canID, address);
            }
            else
            {
                ret = r101l_api_32.setCanId(fd, canID, address);
            }
            return ret;
        }

        /// <summary>
        /// baudRate is forwarded without validation, so which numbers are accepted is decided by
        /// the native layer.
        /// </summary>
        public static int setCanBaudRate(int fd, int baudRate, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setCanBaudRate(fd, baudRate, address);
            }
            else
            {
                ret = r101l_api_32.setCanBaudRate(fd, baudRate, address);
            }
            return ret;
        }

        /// <summary>
        /// Takes only fd and address; no CAN identifier is passed back through any argument, only
        /// through whatever int the native call returns.
        /// </summary>
        public static int getCanId(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getCanId(fd, address);
            }
            else
            {
                ret = r101l_api_32.getCanId(fd, address);
            }
            return ret;
        }

        public static int getCanBaudRate(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getCanBaudRate(fd, address);
            }
            else
            {
                ret = r101l_api_32.getCanBaudRate(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// Argument order matters here: new_address comes before address, and both are plain ints.
        /// Swapping them still compiles and is passed through unchanged.
        /// </summary>
        public static int setAddress(int fd, int new_address,int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setAddress(fd, new_address, address);
            }
            else
            {
                ret = r101l_api_32.setAddress(fd, new_address, address);
            }
            return ret;
        }

        /// <summary>
        /// Shares the shape of the setters down to setWorkMode: one int setting followed by the
        /// reader address, forwarded with no checks or conversion.
        /// </summary>
        public static int setBaudRate(int fd, int nBaudRate, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setBaudRate(fd, nBaudRate, address);
            }
            else
            {
                ret = r101l_api_32.setBaudRate(fd, nBaudRate, address);
            }
            return ret;
        }

        /// <summary>
        /// power is forwarded as is; any clamping or rejection of out-of-range values is left to
        /// native code.
        /// </summary>
        public static int setPower(int fd, int power, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setPower(fd, power, address);
            }
            else
            {
                ret = r101l_api_32.setPower(fd, power, address);
            }
            return ret;
        }

        /// <summary>
        /// region is an int whose meaning the native library defines; no enum or check ties it to
        /// particular values here.
        /// </summary>
        public static int setRegion(int fd, int region, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setRegion(fd, region, address);
            }
            else
            {
                ret = r101l_api_32.setRegion(fd, region, address);
            }
            return ret;
        }

        public static int setWorkMode(int fd, int workmode, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setWorkMode(fd, workmode, address);
            }
            else
            {
                ret = r101l_api_32.setWorkMode(fd, workmode, address);
            }
            return ret;
        }

        /// <summary>
        /// No parameter carries settings back, so this wrapper alone returns nothing but the native
        /// int.
        /// </summary>
        public static int getBasicParam(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getBasicParam(fd, address);
            }
            else
            {
                ret = r101l_api_32.getBasicParam(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// ref passes the address of the caller's struct, and ref parameters marshal in both
        /// directions. The native side reads the fields the caller set, and any field it writes is
        /// visible in pParam after return. The struct's managed layout must match the native struct
        /// for the DLL of the running bitness.
        /// </summary>
        public static int setBasicParam(int fd, ref tagReaderBasicParam pParam, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setBasicParam(fd, ref pParam, address);
            }
            else
            {
                ret = r101l_api_32.setBasicParam(fd, ref pParam, address);
            }
            return ret;
        }

        /// <summary>
        /// Like getBasicParam, only the native int comes back; contrast setAutoParam, which
        /// exchanges a struct.
        /// </summary>
        public static int getAutoParam(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getAutoParam(fd, address);
            }
            else
            {
                ret = r101l_api_32.getAutoParam(fd, address);
            }
            return ret;
        }

        public static int setDefault(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setDefault(fd, address);
            }
            else
            {
                ret = r101l_api_32.setDefault(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same two-way ref struct marshaling as setBasicParam, here with
        /// tagReaderAutoParam.
        /// </summary>
        public static int setAutoParam(int fd, ref tagReaderAutoParam pParam, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setAutoParam(fd, ref pParam, address);
            }
            else
            {
                ret = r101l_api_32.setAutoParam(fd, ref pParam, address);
            }
            return ret;
        }

        /// <summary>
        /// Frequency is forwarded as a plain int; which values are valid is decided natively.
        /// </summary>
        public static int setFrequency(int fd, int Frequency, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setFrequency(fd, Frequency, address);
            }
            else
            {
                ret = r101l_api_32.setFrequency(fd, Frequency, address);
            }
            return ret;
        }

        /// <summary>
        /// bool is marshaled by default as a 4-byte Win32 BOOL, so true arrives as a nonzero int
        /// and false as 0. Both extern declarations use the same default, so the two DLLs see the
        /// same encoding.
        /// </summary>
        public static int turnOnAutoMode(int fd, bool onOroff, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.turnOnAutoMode(fd, onOroff, address);
            }
            else
            {
                ret = r101l_api_32.turnOnAutoMode(fd, onOroff, address);
            }
            return ret;
        }

        /// <summary>
        /// Takes no struct, unlike setInvParam, so no InvParam values are returned through this
        /// call.
        /// </summary>
        public static int getInvParam(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getInvParam(fd, address);
            }
            else
            {
                ret = r101l_api_32.getInvParam(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// Same two-way ref marshaling as setBasicParam, with InvParam; the caller's fields are
        /// sent and any native writes come back.
        /// </summary>
        public static int setInvParam(int fd, ref InvParam pParam, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setInvParam(fd, ref pParam, address);
            }
            else
            {
                ret = r101l_api_32.setInvParam(fd, ref pParam, address);
            }
            return ret;
        }

        /// <summary>
        /// The struct is passed by ref, so the native call can fill gpioinfo and the caller sees
        /// those values after return. Pass an initialized struct, since its current fields are also
        /// sent in.
        /// </summary>
        public static int getGpio(int fd, ref gpioinfo_s gpioinfo, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.getGpio(fd, ref gpioinfo, address);
            }
            else
            {
                ret = r101l_api_32.getGpio(fd, ref gpioinfo, address);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same by-ref struct as getGpio, so fields the native side writes are copied back
        /// into gpioinfo here too.
        /// </summary>
        public static int setGpio(int fd, ref gpioinfo_s gpioinfo, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.setGpio(fd, ref gpioinfo, address);
            }
            else
            {
                ret = r101l_api_32.setGpio(fd, ref gpioinfo, address);
            }
            return ret;
        }

        /// <summary>
        /// inventoryOnce, inventoryStart and inventoryStop each forward only fd and address. None
        /// of them has an argument through which tag data could come back.
        /// </summary>
        public static int inventoryOnce(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.inventoryOnce(fd, address);
            }
            else
            {
                ret = r101l_api_32.inventoryOnce(fd, address);
            }
            return ret;
        }

        public static int inventoryStart(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.inventoryStart(fd, address);
            }
            else
            {
                ret = r101l_api_32.inventoryStart(fd, address);
            }
            return ret;
        }

        public static int inventoryStop(int fd, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.inventoryStop(fd, address);
            }
            else
            {
                ret = r101l_api_32.inventoryStop(fd, address);
            }
            return ret;
        }

        /// <summary>
        /// Byte arrays are pinned and passed as bare pointers with no length, so epcLen must not
        /// exceed epc.Length. password's size is set by the native side and is not checked here.
        /// With a 12-byte epc and epcLen = 12, the native side receives a pointer to epc[0] and 12.
        /// No output buffer is passed, so read data does not come back through this call's
        /// arguments.
        /// </summary>
        public static int readTagData(int fd, int epcLen, byte[] epc,
                                        byte[] password, int bank,
                                        int offset, int len, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.readTagData(fd, epcLen, epc,password, bank, offset, len, address);
            }
            else
            {
                ret = r101l_api_32.readTagData(fd, epcLen, epc, password, bank, offset, len, address);
            }
            return ret;
        }

        /// <summary>
        /// data goes to the native side as a pointer with no length, and len is a separate int.
        /// Keeping len consistent with data.Length is therefore the caller's job, as with epcLen
        /// and epc.
        /// </summary>
        public static int writeTagData(int fd, int epcLen, byte[] epc,
                                byte[] password, int bank,
                                int offset, int len,
                                byte[] data, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.writeTagData(fd, epcLen, epc,
                                                        password, bank,
                                                        offset, len,
                                                        data,address);
            }
            else
            {
                ret = r101l_api_32.writeTagData(fd, epcLen, epc,
                                                        password, bank,
                                                        offset, len,
                                                        data, address);
            }
            return ret;
        }

        /// <summary>
        /// Takes an epc with epcLen plus offset and len, but no password or bank, unlike the tag
        /// read and write calls.
        /// </summary>
        public static int inventorySelectStart(int fd, int epcLen, byte[] epc,
                                                int offset, int len, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.inventorySelectStart(fd, epcLen, epc,
                                                        offset, len, address);
            }
            else
            {
                ret = r101l_api_32.inventorySelectStart(fd, epcLen, epc,
                                                        offset, len, address);
            }
            return ret;
        }

        /// <summary>
        /// flag is forwarded as an int, and its meaning is defined by the native library, not here.
        /// </summary>
        public static int lockTag(int fd, int epcLen, byte[] epc,
                                    byte[] password, int flag, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.lockTag(fd, epcLen, epc,
                                                password, flag, address);
            }
            else
            {
                ret = r101l_api_32.lockTag(fd, epcLen, epc,
                                                password, flag, address);
            }
            return ret;
        }

        /// <summary>
        /// Passes epc and password as pointers, as readTagData does, but without bank, offset or
        /// length.
        /// </summary>
        public static int killTag(int fd, int epcLen, byte[] epc,
                                        byte[] password, int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.killTag(fd, epcLen, epc,password, address);
            }
            else
            {
                ret = r101l_api_32.killTag(fd, epcLen, epc,password, address);
            }
            return ret;
        }

        /// <summary>
        /// Matches readTagData argument for argument, so the same rule applies: epcLen and len are
        /// trusted as given, because array lengths are never sent.
        /// </summary>
        public static int blockEraseTagData(int fd,
                                        int epcLen, byte[] epc,
                                        byte[] password,
                                        int bank,
                                        int offset, int len,
                                        int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.blockEraseTagData(fd, epcLen, epc, password, bank, offset, len,   address);
            }
            else
            {
                ret = r101l_api_32.blockEraseTagData(fd, epcLen, epc, password, bank, offset, len, address);
            }
            return ret;
        }
        /// <summary>
        /// Matches writeTagData argument for argument; epc, password and data all go as length-less
        /// pinned pointers.
        /// </summary>
        public static int blockWriteTagData(int fd,
                        int epcLen, byte[] epc,
                        byte[] password,
                        int bank,
                        int offset, int len,
                        byte[] data,
                        int address)
        {
            int ret = -1;
            if (Is64Bit())
            {
                ret = r101l_api_64.blockWriteTagData(fd, epcLen, epc, password,
                                    bank, offset, len, data, address);
            }
            else
            {
                ret = r101l_api_32.blockWriteTagData(fd, epcLen, epc, password,
                                    bank, offset, len, data, address);
            }
            return ret;
        }
    }

    /// <summary>
    /// Bindings for the 32-bit library. Every signature must stay in step with r101l_api_64 and
    /// with the wrapper, because the wrapper passes its arguments positionally to either class.
    /// </summary>
    class r101l_api_32
    {
        /// <summary>
        /// Cdecl must match how the DLL's functions expect the stack to be cleaned. The export is
        /// looked up by the method name, so renaming a method here fails with
        /// EntryPointNotFoundException on its first call.
        /// </summary>
        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sdk_init(int mode, r101l_api.CallbackDelegate pfnCallback);

        /// <summary>
        /// Default marshaling applies: the string goes as an ANSI char pointer and the int[] is
        /// pinned and passed as a pointer to its first element.
        /// </summary>
        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openNetPort(string nTargetAddress, int nTargetPort, int[] canId, int canNum);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void closeNetPort(int fd);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getReaderVersion(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setCanId(int fd, int canID, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setCanBaudRate(int fd, int baudRate, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCanId(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCanBaudRate(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setAddress(int fd, int new_address, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setBaudRate(int fd, int nBaudRate, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPower(int fd, int power, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setRegion(int fd, int region, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setWorkMode(int fd, int workmode, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getBasicParam(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setBasicParam(int fd, ref tagReaderBasicParam pParam, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getAutoParam(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setDefault(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setAutoParam(int fd, ref tagReaderAutoParam pParam, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setFrequency(int fd, int Frequency, int address);

        /// <summary>
        /// bool has no MarshalAs attribute, so it goes out as a 4-byte BOOL, the same as in the
        /// 64-bit declaration.
        /// </summary>
        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int turnOnAutoMode(int fd, bool onOroff, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getInvParam(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setInvParam(int fd, ref InvParam pParam, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getGpio(int fd, ref gpioinfo_s gpioinfo, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setGpio(int fd, ref gpioinfo_s gpioinfo, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryOnce(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryStart(int fd, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryStop(int fd, int address);

        /// <summary>
        /// The byte[] parameters are blittable arrays, pinned only for the duration of the call.
        /// Native code must not keep these pointers after it returns, because the arrays may move
        /// afterwards.
        /// </summary>
        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int readTagData(int fd, int epcLen, byte[] epc,
                                        byte []password,int bank,
                                        int offset,int len,int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int writeTagData(int fd, int epcLen, byte[] epc,
                                        byte[] password, int bank,
                                        int offset, int len, 
                                        byte[] data, int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventorySelectStart(int fd, int epcLen, byte[] epc,
                                                int offset, int len,int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lockTag(int fd, int epcLen, byte[] epc,
                                byte[] password,int flag,int address);

        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int killTag(int fd, int epcLen, byte[] epc,
                                byte[] password, int address);


        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int blockEraseTagData(int fd,
                                int epcLen, byte[] epc,
                                byte[] password,
                                int bank,
                                int offset, int len,
                                int address);
        [DllImport("r101l_api_32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int blockWriteTagData(int fd,
                        int epcLen, byte[] epc,
                        byte[] password,
                        int bank,
                        int offset, int len,
                        byte[] data,
                        int address);
    }

    /// <summary>
    /// The same declarations as r101l_api_32, bound to r101l_api_64.dll instead; only the Is64Bit
    /// branch calls them.
    /// </summary>
    class r101l_api_64
    {
        /// <summary>
        /// Every parameter here is int, byte[], string, bool, a ref struct or the delegate, so the
        /// declared signatures match the 32-bit ones even though native pointers are 8 bytes wide
        /// here.
        /// </summary>
        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sdk_init(int mode, r101l_api.CallbackDelegate pfnCallback);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openNetPort(string nTargetAddress, int nTargetPort, int[] canId, int canNum);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void closeNetPort(int fd);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getReaderVersion(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setCanId(int fd, int canID, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setCanBaudRate(int fd, int baudRate, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCanId(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCanBaudRate(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setAddress(int fd, int new_address, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setBaudRate(int fd, int nBaudRate, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPower(int fd, int power, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setRegion(int fd, int region, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setWorkMode(int fd, int workmode, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getBasicParam(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setBasicParam(int fd, ref tagReaderBasicParam pParam, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getAutoParam(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setDefault(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setAutoParam(int fd, ref tagReaderAutoParam pParam, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setFrequency(int fd, int Frequency, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int turnOnAutoMode(int fd, bool onOroff, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getInvParam(int fd, int address);

        /// <summary>
        /// The InvParam layout must match the 64-bit native struct; if that struct holds
        /// pointer-sized fields, its padding can differ from the 32-bit build.
        /// </summary>
        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setInvParam(int fd, ref InvParam pParam, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getGpio(int fd, ref gpioinfo_s gpioinfo, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setGpio(int fd, ref gpioinfo_s gpioinfo, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryOnce(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryStart(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventoryStop(int fd, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int readTagData(int fd, int epcLen, byte[] epc,
                                byte[] password, int bank,
                                int offset, int len, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int writeTagData(int fd, int epcLen, byte[] epc,
                                        byte[] password, int bank,
                                        int offset, int len,
                                        byte[] data, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inventorySelectStart(int fd, int epcLen, byte[] epc,
                                        int offset, int len, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lockTag(int fd, int epcLen, byte[] epc,
                                byte[] password, int flag, int address);

        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int killTag(int fd, int epcLen, byte[] epc,
                                        byte[] password, int address);


        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int blockEraseTagData(int fd,
                                                int epcLen, byte[] epc,
                                                byte[] password,
                                                int bank,
                                                int offset, int len,
                                                int address);
        /// <summary>
        /// Adding a native function means adding it here, in r101l_api_32 with the same signature,
        /// and as a wrapper in r101l_api with the same bitness switch.
        /// </summary>
        [DllImport("r101l_api_64.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int blockWriteTagData(int fd,
                        int epcLen, byte[] epc,
                        byte[] password,
                        int bank,
                        int offset, int len,
                        byte[] data,
                        int address);
    }
}
