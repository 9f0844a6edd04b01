/*
 * Wraps a native data-acquisition library through P/Invoke in three classes: Config for device
 * settings, ErrHandling for error codes and text, and HSIO for analog scans, triggers, event
 * callbacks and synchronized multi-type input. None of the classes share managed state. Each has
 * its own static constructor, which picks a platform subfolder and file name from the OS and
 * process architecture. That constructor loads the file from Native/<folder> beside the executing
 * assembly before the class's first extern call can run. On an unsupported OS or architecture,
 * that class's static constructor throws. The runtime then reports a TypeInitializationException,
 * and the class cannot be used for the rest of the process.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using System;
using System.IO;
using System.Text;


namespace HSDAQNet
{
    public class DaqPlaceholder
    {
    }

    /// <summary>
    /// Raw get/set entry points for device configuration; every bool result is the native one-byte
    /// return read through the I1 marshal attribute.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Pairs a subfolder name under Native with the file names to load from it;
        /// GetNativeLibraryInfo builds one and the static constructor consumes it.
        /// </summary>
        internal class PlatformDlls
        {
            public string Path { get; set; }
            public string[] DllNames { get; set; }
        }

        /// <summary>
        /// Library name that every DllImport in this class binds against.
        /// </summary>
        private const string nativedllname = "hsdaq";

        /// <summary>
        /// The setting is written back through the by-reference settingval; check the bool result
        /// before trusting it.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetConfig")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetConfig(nint hobj, int configtype, int param, ref int settingval);

        /// <summary>
        /// The caller owns the byte buffer; maxstr is passed by reference, so the native side can
        /// both read it and update it.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetConfigString")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetConfigString(nint hobj, int configtype, int param, byte[] settingstr, ref int maxstr);

        [DllImport(nativedllname, EntryPoint = "HS_SetConfig")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetConfig(nint hobj, int configtype, int param, int settingval);

        [DllImport(nativedllname, EntryPoint = "HS_SetConfigString")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetConfigString(nint hobj, int configtype, int param, byte[] settingstr, ref int maxstr);

        /// <summary>
        /// Reads, for one channel and gain index, an unsigned 16-bit gain and a signed 16-bit
        /// offset through the two by-reference parameters.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_ReadGainOffset")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ReadGainOffset(nint hobj, int ch, int gain, ref ushort gainVal, ref short offsetVal);

        /// <summary>
        /// Runs once, before the first use of any static member of Config, including the extern
        /// methods. An exception here, either from the platform check or from NativeLibrary.Load on
        /// a missing file, leaves the whole class unusable.
        /// </summary>
        static Config()

        {
            PlatformDlls platformDlls = GetNativeLibraryInfo();
            // Directory of this managed assembly; on 64-bit Windows the loaded path becomes <that
            // directory>/Native/Win64/HSDAQ.dll.
            string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string dllName in platformDlls.DllNames)
            {
                string dllPath = Path.Combine(executingAssemblyPath, "Native", platformDlls.Path, dllName);
                NativeLibrary.Load(dllPath);
            }
        }

        /// <summary>
        /// Tests OS and process architecture in a fixed order, and the first match wins. Windows
        /// maps to Win64 or Win32 with HSDAQ.dll. Linux maps to Linux64, LinuxArm64, LinuxArm or
        /// Linux32 with libhsdaq.so. Any other OS, or an unlisted architecture, reaches the
        /// throwing branch.
        /// </summary>
        private static PlatformDlls GetNativeLibraryInfo()
        {
            PlatformDlls platformDlls = new PlatformDlls();

            // ProcessArchitecture is the architecture of the running process, so a 32-bit process
            // on 64-bit Windows takes the Win32 branch.
            if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Win64";
                platformDlls.DllNames = new string[] { "HSDAQ.dll"};
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Win32";
                platformDlls.DllNames = new string[] { "HSDAQ.dll" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Linux64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.Arm64))
            {
                platformDlls.Path = "LinuxArm64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.Arm))
            {
                platformDlls.Path = "LinuxArm";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Linux32";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else
            {
                // Only a Linux process with an unmatched architecture prints the platform name
                // before the exception; other OSes throw silently.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    Console.WriteLine("OSPlatform=" + OSPlatform.Linux.ToString());
                throw new Exception("Unsupported OSPlatform, can't locate sapnwrfc library.");
            }

            return platformDlls;
        }
    }

    /// <summary>
    /// Access to the native library's error state, plus a managed helper that returns the message
    /// text for a code as a string.
    /// </summary>
    public class ErrHandling
    {
        internal class PlatformDlls
        {
            public string Path { get; set; }
            public string[] DllNames { get; set; }
        }

        private const string nativedllname = "hsdaq";

        /// <summary>
        /// Raw entry point; the StringBuilder is marshalled as a writable character buffer, so its
        /// capacity must be set before the call, as the string overload below does.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetErrorMessage")]
        public static extern void GetErrorMessage(uint dwMessageID, StringBuilder lpBuffer);

        /// <summary>
        /// Reads the error code held by the native library; pass it to GetErrorMessage(uint) for
        /// text.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetLastError")]
        public static extern uint GetLastError();

        /// <summary>
        /// Stores an error code in the native library's error state.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_SetLastError")]
        public static extern void SetLastError(uint errno);

        /// <summary>
        /// Resets the native library's error state.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_ClearLastError")]
        public static extern void ClearLastError();


        /// <summary>
        /// Same loading steps as Config, done independently, so a process that touches several of
        /// these classes calls NativeLibrary.Load once per class.
        /// </summary>
        static ErrHandling()

        {
            PlatformDlls platformDlls = GetNativeLibraryInfo();
            string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string dllName in platformDlls.DllNames)
            {
                string dllPath = Path.Combine(executingAssemblyPath, "Native", platformDlls.Path, dllName);
                NativeLibrary.Load(dllPath);
            }
        }

        /// <summary>
        /// Same platform table as Config, except that the fallback branch throws without printing
        /// anything.
        /// </summary>
        private static PlatformDlls GetNativeLibraryInfo()
        {
            PlatformDlls platformDlls = new PlatformDlls();

            if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Win64";
                platformDlls.DllNames = new string[] { "HSDAQ.dll" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Win32";
                platformDlls.DllNames = new string[] { "HSDAQ.dll" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Linux64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.Arm64))
            {
                platformDlls.Path = "LinuxArm64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
            (RuntimeInformation.ProcessArchitecture == Architecture.Arm))
            {
                platformDlls.Path = "LinuxArm";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
            (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Linux32";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }
            else
            {
                throw new Exception("Unsupported OSPlatform, can't locate sapnwrfc library.");
            }

            return platformDlls;
        }

        /// <summary>
        /// Retrieves the message text for the specified message identifier from the message-table resource in a module.
        /// HS_ErrHandling_GetErrorMessage
        /// </summary>
        public static string GetErrorMessage(uint dwMessageID)
        {
            // Gives the native call a 512-character buffer to write into.
            StringBuilder lpBuffer = new StringBuilder(512);

            //call native function
            GetErrorMessage(dwMessageID, lpBuffer);
            //pick str
            string[] str = lpBuffer.ToString().Split('\0');

            // Split on NUL keeps only the text before the first terminator; "Timeout\0junk" yields
            // "Timeout". An empty buffer still splits into one empty string, so index 0 always
            // exists.
            return str[0];
        }

    }

    /// <summary>
    /// Analog-input scanning, buffer reads, analog and delay triggers, event callbacks and the
    /// synchronized multi-type input scan, all as raw externs plus a bit-test helper.
    /// </summary>
    public class HSIO
    {
        /// <summary>
        /// Input type codes 0x0 to 0xB. The sync-in externs take UInt16[] arrays, so values are
        /// cast down when filling InChTypeArray; all of them fit in 16 bits.
        /// </summary>
        public enum SYNC_IN_TYPE : UInt32
        {
            SYNC_IN_AI = 0x0,
            SYNC_IN_AI_HEX = 0x1,
            SYNC_IN_WORD_DI_CNT = 0x2,
            SYNC_IN_WORD_CNT = 0x3,
            SYNC_IN_DWORD_DI_CNT = 0x4,
            SYNC_IN_DWORD_CNT = 0x5,
            SYNC_IN_DI = 0x6,
            SYNC_IN_DO = 0x7,
            SYNC_IN_UD_BYTE = 0x8,
            SYNC_IN_UD_WORD = 0x9,
            SYNC_IN_UD_DWORD = 0xA,
            SYNC_IN_UD_FLOAT = 0xB
        }
        /// <summary>
        /// Two-state flag, 0 for disabled and 1 for enabled.
        /// </summary>
        public enum SYNC_STATUS : int
        {
            SYNC_DISABLE = 0,     //InSyncIn_DISENABLE
            SYNC_ENABE = 1,        //InSyncIn_ENABLE
        }

        internal class PlatformDlls
        {
            public string Path { get; set; }
            public string[] DllNames { get; set; }
        }

        private const string nativedllname = "hsdaq";

        //AI N-SCAN
        [DllImport(nativedllname, EntryPoint = "HS_SetAIScanParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetAIScanParam(nint hobj, short pacerChCnt, short pacerGain, short triggerMode, int sampleRate, uint targetCnt, short DataTransMethod, short AutoRun);

        /// <summary>
        /// Mirrors HS_SetAIScanParam, with every parameter filled by the native side.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIScanParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIScanParam(nint hobj, ref short pacerChCnt, ref short pacerGain, ref short triggerMode, ref int sampleRate, ref uint targetCnt, ref short DataTransMethod, ref short AutoRun);

        /// <summary>
        /// Returns a status word and the count of data waiting in the AI buffer.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIBufferStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIBufferStatus(nint hobj, ref ushort wBufferStatus, ref uint dwDataCountOnBuffer);

        /// <summary>
        /// The caller allocates wBuffer, and the native side fills it in place during the call;
        /// dwBufferSize is passed alongside it, and the return value is the native uint result.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIBufferHex")]
        public static extern uint HS_GetAIBufferHex(nint hobj, UInt32[] wBuffer, UInt32 dwBufferSize);
                
        /// <summary>
        /// Float counterpart of HS_GetAIBufferHex, with the same caller-owned buffer.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIBuffer")]
        public static extern uint HS_GetAIBuffer(nint hobj, float[] fBuffer, uint dwBufferSize);

        /// <summary>
        /// The managed name HS_ClearAIBuff differs from the exported HS_ClearAIBuffer; EntryPoint
        /// keeps them linked, so rename only the managed side.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_ClearAIBuffer")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ClearAIBuff(nint hobj);

        /// <summary>
        /// Starts acquisition with the parameters set earlier through HS_SetAIScanParam.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_StartAIScan")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StartAIScan(nint hobj);

        /// <summary>
        /// Stops a scan begun by HS_StartAIScan.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_StopAIScan")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StopAIScan(nint hobj);

        /// <summary>
        /// Returns a total read count and a trigger status through the by-reference parameters.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetTotalSamplingStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetTotalSamplingStatus(nint hobj, ref uint totalReadCnt, ref uint triggerStatus);

        /// <summary>
        /// Wraps the exported HS_TransmitDataCmd; the only argument is the device handle.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_TransmitDataCmd")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_TransmitDataCmd(nint hobj);

        /// <summary>
        /// The delegate is marshalled to a native function pointer that the marshaller does not
        /// keep alive. The caller must hold a reference to it until HS_RemoveEventCallback runs, or
        /// native code may call into a collected delegate. Returns a UInt16 code, not bool.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_SetEventCallback")]
        public static extern UInt16 HS_SetEventCallback(nint hobj, UInt16 wEventType, UInt16 EventParam, CallBackFun CallbackFunction, nint pdwCallBackParameter);

        /// <summary>
        /// Unregisters the callback for one event type.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_RemoveEventCallback")]
        public static extern UInt16 HS_RemoveEventCallback(nint hobj, UInt16 wEventType);

        //InSyncIn_*********************************************************************************************
        [DllImport(nativedllname, EntryPoint = "HS_SetSyncInScanParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetSyncInScanParam(nint hobj, UInt32 SyncInheader, UInt16[] InChNumArray, UInt16[] InChTypeArray, UInt16 Arraycount, UInt32 Options, UInt32 Reserved);

        /// <summary>
        /// The caller supplies both arrays sized to Arraycount, and the native side reports how
        /// many it filled through ActualArrayAmout.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetSyncInScanParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetSyncInScanParam(IntPtr hobj, ref UInt32 SyncInheader, UInt16[] InChNumArray, UInt16[] InChTypeArray, UInt16 Arraycount, ref UInt16 ActualArrayAmout, ref UInt32 Options, ref UInt32 Reserved);

        /// <summary>
        /// Each IntPtr[] is marshalled as an array of pointers, so the caller must allocate and
        /// later free the native memory each pointer refers to. The CharSet and best-fit settings
        /// have no effect here, because no parameter is a string.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetSyncInBuffer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern uint HS_GetSyncInBuffer(IntPtr hobj, IntPtr packetheader, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] wfAIBuffer,
            IntPtr bDIBuffer, IntPtr bDOBuffer, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pDICNTbuffer,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pCNTbuffer, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pUDbuffer1, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pUDbuffer2,
            uint dwFrameDataNumber);

        /// <summary>
        /// En_Channel, hightriglevel and lowtriglevel are per-channel arrays, with totalSetchannel
        /// as their count; leftsidecnt and rightsidecnt are passed as counts alongside them.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_SetAIAnalogTriggerParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetAIAnalogTriggerParam(nint hobj, int analogmode, byte[] En_Channel, float[] hightriglevel, float[] lowtriglevel, int totalSetchannel, UInt32 leftsidecnt, UInt32 rightsidecnt, UInt32 RESERVED);

        /// <summary>
        /// Mirrors the analog trigger setter; the caller passes arrays sized to totalSetchannel for
        /// the native side to fill.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIAnalogTriggerParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIAnalogTriggerParam(nint hobj, ref int analogmode, byte[] En_Channel, float[] hightriglevel, float[] lowtriglevel, int totalSetchannel, ref UInt32 leftsidecnt, ref UInt32 rightsidecnt, ref UInt32 RESERVED);

        /// <summary>
        /// Sets a single delay value plus a reserved word.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_SetAIDelayTriggerParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetAIDelayTriggerParam(nint hobj, uint delaytime, UInt32 RESERVED);

        /// <summary>
        /// Reads back the delay value and reserved word set by HS_SetAIDelayTriggerParam.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetAIDelayTriggerParam")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIDelayTriggerParam(nint hobj, ref uint delaytime, ref UInt32 RESERVED);

        /// <summary>
        /// Binds to the LV export and takes flat managed arrays, one per data kind. Unlike
        /// HS_GetSyncInBuffer, no native memory has to be allocated or freed by hand.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetSyncInBufferLV")]
        public static extern uint HS_GetSyncInBuffer1D(IntPtr hobj, UInt32[] packetheader,
                UInt32[] wfAIBuffer, UInt16[] bDIBuffer, UInt16[] bDOBuffer, UInt32[] pDICNTbuffer,
                UInt32[] pCNTbuffer, UInt32[] pUDbuffer1, UInt32[] pUDbuffer2, UInt32 dwFrameDataNumber);

        /// <summary>
        /// Returns a status word and the number of frames waiting, which tells the caller how many
        /// frames to request from a buffer read.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetSyncInBufferStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetSyncInBufferStatus(IntPtr hobj, ref UInt16 wBufferStatus, ref UInt32 dwFrameCountOnBuffer);

        /// <summary>
        /// Counterpart of HS_ClearAIBuff for the sync-in buffer.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_ClearSyncInBuffer")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ClearSyncInBuffer(nint hobj);

        /// <summary>
        /// Sync-in counterpart of HS_GetTotalSamplingStatus.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_GetSyncInTotalSamplingStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetSyncInTotalSamplingStatus(nint hobj, ref uint totalReadCnt, ref uint SamplingStatus);

        //***************************************************************************************************


        static HSIO()
        {
            // Same per-class loading as Config; it must finish before any extern in HSIO can be
            // called.
            PlatformDlls platformDlls = GetNativeLibraryInfo();
            string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string dllName in platformDlls.DllNames)
            {
                string dllPath = Path.Combine(executingAssemblyPath, "Native", platformDlls.Path, dllName);
                NativeLibrary.Load(dllPath);
            }
        }

        /// <summary>
        /// Same platform table as ErrHandling, with a silent throw for unmatched combinations.
        /// </summary>
        private static PlatformDlls GetNativeLibraryInfo()
        {
            PlatformDlls platformDlls = new PlatformDlls();

            if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Win64";
                platformDlls.DllNames = new string[] { "HSDAQ.dll" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Win32";
                platformDlls.DllNames = new string[] { "HSDAQ.dll" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X64))
            {
                platformDlls.Path = "Linux64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.Arm64))
            {
                platformDlls.Path = "LinuxArm64";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.Arm))
            {
                platformDlls.Path = "LinuxArm";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else if ((RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) &&
                (RuntimeInformation.ProcessArchitecture == Architecture.X86))
            {
                platformDlls.Path = "Linux32";
                platformDlls.DllNames = new string[] { "libhsdaq.so" };
            }

            else
            {
                throw new Exception("Unsupported OSPlatform, can't locate sapnwrfc library.");
            }

            return platformDlls;
        }

        /// <summary>
        /// Tests one bit of value. With value 5 (binary 101), index 2 gives 5 &amp; 4 = 4, so true,
        /// and index 1 gives 5 &amp; 2 = 0, so false. C# masks an int shift count to its low five
        /// bits, so index 32 tests bit 0, and index 31 tests the sign bit.
        /// </summary>
        public static bool GetBit(int value, int index)
        {
            if ((value & (1 << index)) == 0)
                return false;
            else
                return true;
        }
    }


}
