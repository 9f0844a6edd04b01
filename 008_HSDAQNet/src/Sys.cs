using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Text;


namespace HSDAQNet
{
    /// <summary>
    /// The driver calls this with the callback parameter that was handed to
    /// HSIO.HS_SetEventCallback.
    /// </summary>
    public delegate void CallBackFun(nint pdwCallBackParameter);

    /// <summary>
    /// Channel count for HSIO.HS_SetAIScanParam.
    /// </summary>
    public enum AI_CH : short
    {
        CH_4 = 4,
    }

    /// <summary>
    /// Gain index for HSIO.HS_SetAIScanParam.
    /// </summary>
    public enum AI_GAIN : short
    {
        X1 = 0,
    }

    /// <summary>
    /// Bits of the status word that HSIO.HS_GetAIBufferStatus returns.
    /// </summary>
    public enum MASK_BUFFER_STATUS : ushort
    {
        AI_BUFFER_OVERRUN = 0x20,
    }

    /// <summary>
    /// Connection and identity calls into the native driver.
    /// </summary>
    public class Sys
    {
        private const string nativedllname = "hsdaq";

        /// <summary>
        /// Returns IntPtr.Zero when no module answers at ip.
        /// </summary>
        [DllImport(nativedllname, EntryPoint = "HS_Device_Create")]
        public static extern nint HS_Device_Create(string ip);

        [DllImport(nativedllname, EntryPoint = "HS_Device_Release")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_Device_Release(nint hobj);

        [DllImport(nativedllname, EntryPoint = "HS_GetSDKVersion")]
        private static extern void GetSDKVersionNative(StringBuilder lpBuffer);

        [DllImport(nativedllname, EntryPoint = "HS_GetFirmwareVersion")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool GetFirmwareVersionNative(nint hobj, StringBuilder lpBuffer);

        [DllImport(nativedllname, EntryPoint = "HS_GetModelName")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool GetModelNameNative(nint hobj, StringBuilder lpBuffer);

        static Sys()
        {
            // HSIO's static constructor loads the driver file for this platform.
            RuntimeHelpers.RunClassConstructor(typeof(HSIO).TypeHandle);
        }

        /// <summary>
        /// Hands the driver a text buffer to fill, and picks the text as ErrHandling.GetErrorMessage
        /// does.
        /// </summary>
        private static string ReadText(Action<StringBuilder> fill)
        {
            StringBuilder lpBuffer = new StringBuilder(512);
            fill(lpBuffer);
            return lpBuffer.ToString().Split('\0')[0];
        }

        public static string GetSDKVersion()
        {
            return ReadText(lpBuffer => GetSDKVersionNative(lpBuffer));
        }

        public static string GetFirmwareVersion(nint hobj)
        {
            return ReadText(lpBuffer => GetFirmwareVersionNative(hobj, lpBuffer));
        }

        public static string HS_GetModelName(nint hobj)
        {
            return ReadText(lpBuffer => GetModelNameNative(hobj, lpBuffer));
        }

        /// <summary>
        /// The version of this assembly, HSDAQNet.
        /// </summary>
        public static string GetHSDAQNetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    /// <summary>
    /// Digital and analog output and encoder calls into the native driver.
    /// </summary>
    public class IO
    {
        private const string nativedllname = "hsdaq";

        [DllImport(nativedllname, EntryPoint = "HS_ReadDIO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadDIO(nint hobj, ref ulong diValue, ref ulong doValue);

        [DllImport(nativedllname, EntryPoint = "HS_WriteDO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteDO(nint hobj, uint doValue);

        [DllImport(nativedllname, EntryPoint = "HS_WriteDOBit")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteDOBit(nint hobj, int channel, [MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(nativedllname, EntryPoint = "HS_WriteAO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteAO(nint hobj, int channel, int rangeIndex, float volts);

        [DllImport(nativedllname, EntryPoint = "HS_ClearEncoder")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ClearEncoder(nint hobj, int channel);

        [DllImport(nativedllname, EntryPoint = "HS_SetEncoderMode")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetEncoderMode(nint hobj, int channel, int mode, int lpf, int xor);

        [DllImport(nativedllname, EntryPoint = "HS_ReadEncoder")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ReadEncoder(nint hobj, int channel, ref uint count);

        static IO()
        {
            // HSIO's static constructor loads the driver file for this platform.
            RuntimeHelpers.RunClassConstructor(typeof(HSIO).TypeHandle);
        }
    }
}
