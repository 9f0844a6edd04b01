/*
 * Asks for an IP address, opens the device at it through HSDAQNet, sets up a four-channel analog
 * input scan with an analog trigger, then polls the buffer status until enough samples are ready
 * or an overrun is flagged. The scan parameters are read back by reference after being set, so
 * later code uses the device-reported channel and targetCount. After the loop, the first samples
 * are printed as comma-separated rows of one value per channel, and the device handle is released
 * before the final key press.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using HSDAQNet;

namespace ET7H24_AI_Trigger
{
    class Program
    {
        /// <summary>
        /// Bit masks tested against ovStatus with a bitwise AND; 32 is bit 5 and 128 is bit 7, so
        /// both flags can be set at once.
        /// </summary>
        const ushort cOVStatus_CtrlDataOverrun = 32;
        const ushort cOVStatus_BufferReady = 128;

        /// <summary>
        /// Check IP format
        /// </summary>
        public static bool IsIP(string ip)
        {
            // Each octet must be 0 to 255: 255 matches 25[0-5] and 256 matches no branch, so it
            // fails; up to three digits with leading zeros, such as 010, are accepted.
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        
        static void Main(string[] args)
        {
            #region variable declaration

            bool isDone = false;
            bool m_bStatus;
            string DAQip = "";
            IntPtr m_hDevice = IntPtr.Zero;
            UInt16 ovStatus = 0;
            UInt32 cnt = 0;
            #endregion

			Console.WriteLine("!!This program demonstrates how to use Analog Input Trigger!!");
            Console.WriteLine("ET-7H24 has 4 AI channel");
            #region Input IP Address

            // Only the address format is checked here; whether a device answers is found out by
            // HS_Device_Create below.
            while (false == isDone)
            {
                Console.WriteLine("Please Enter IP!!");
                DAQip = Console.ReadLine();
                m_bStatus = IsIP(DAQip);
                if (!m_bStatus)
                    Console.WriteLine("Please enter the correct IP");
                else
                {
                    isDone = true;
                    Thread.Sleep(100);
                }
            }

            // Reset so the same flag can end the scan polling loop.
            isDone = false;

            #endregion

            // A zero handle means no device was opened, so the program returns without calling
            // HS_Device_Release.
            m_hDevice = Sys.HS_Device_Create(DAQip);
            if (m_hDevice == IntPtr.Zero)
            {
                Console.WriteLine("Connect Fail");
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
                return;
            }

            String modelName = Sys.HS_GetModelName(m_hDevice);
            Console.WriteLine("Module Name      : " + modelName);
            Console.WriteLine("Firmware Version : " + Sys.GetFirmwareVersion(m_hDevice));
            Console.WriteLine("HSDAQ Version    : V." + HSDAQNet.Sys.GetSDKVersion());
            Console.WriteLine("HSDAQNet Version : V." + HSDAQNet.Sys.GetHSDAQNetVersion());

            #region variable declaration

            short channel = 4;
            short aiGainCode = 0;           //Gain code : 0 => 0~5 V
            short aiTriggerMode = 6;
            short aiDataTransMethod = 0;    //default 0
            short aiAutoRun = 0;            //don't use external clock source
            int aiSampleRate = 20000;
            int trigger_Number = 2;
            uint targetCount = 4000;
            uint offsetCount = 0;
            uint templevelCount = 4000;
            byte[] triggerlevelType = { 1, 1, 1, 1 };       //ET-7H24 only allow 0~5V, 0 for up trigger mode and 1 for down trigger mode
            float[] triggerlevel = { 2, 2, 2, 2 };          //ET-7H24
            float[] HYlevel = { 1.5f, 1.5f, 1.5f, 1.5f };
            float[] aiData = new float[targetCount];
            #endregion

            //Setting analog input coufiguration
            HSIO.HS_SetAIScanParam(m_hDevice, channel, aiGainCode, aiTriggerMode, aiSampleRate, targetCount, aiDataTransMethod, aiAutoRun);

            Thread.Sleep(10);
            // The ref arguments take the values the device reports, replacing the local ones used
            // in the printout and in the cnt >= targetCount test.
            HSIO.HS_GetAIScanParam(m_hDevice, ref channel, ref aiGainCode, ref aiTriggerMode, ref aiSampleRate, ref targetCount, ref aiDataTransMethod, ref aiAutoRun);

            // Each array holds one entry per channel, matching the four channels set above.
            m_bStatus = HSIO.HS_SetAIAnalogTriggerParam(m_hDevice, trigger_Number, triggerlevelType, triggerlevel, HYlevel, channel, offsetCount, templevelCount, 0);
            Console.WriteLine("Channel    : " + channel.ToString());
            Console.WriteLine("Gain       : " + aiGainCode.ToString());
            Console.WriteLine("Mode       : " + aiTriggerMode.ToString());
            Console.WriteLine("Samplerate : " + aiSampleRate.ToString());
            Console.WriteLine("targetcnt  : " + targetCount.ToString());
            Console.WriteLine("---------------------------------------------------------");
            #region Start scan

            Console.WriteLine("Start!");
            HSIO.HS_StartAIScan(m_hDevice);

            // Polls without any delay until the samples are read or an overrun breaks out.
            while (false == isDone)
            {
                m_bStatus = HSIO.HS_GetAIBufferStatus(m_hDevice, ref ovStatus, ref cnt);
                if (m_bStatus)
                {   //get overrun, stop and exit loop.
                    // On overrun the scan is stopped and the loop left without reading, so aiData
                    // keeps its zero values when printed.
                    if ((ovStatus & cOVStatus_CtrlDataOverrun) == cOVStatus_CtrlDataOverrun)
                    {
                        Console.WriteLine("Error code 0x" + ErrHandling.GetLastError().ToString("x8"));
                        HSIO.HS_StopAIScan(m_hDevice);
                        break;
                    }
                    Console.Write(cnt.ToString() + "\r");
                }

                // If the status call failed, cnt and ovStatus keep their last values, so this test
                // uses stale data.
                if (cnt >= targetCount && (ovStatus & cOVStatus_BufferReady) == cOVStatus_BufferReady)
                {
                    HSIO.HS_GetAIBuffer(m_hDevice, aiData, targetCount);
                    HSIO.HS_StopAIScan(m_hDevice);
                    isDone = true;
                }
            }
            #endregion

            // With channel 4, i % 4 == 3 ends a row at i = 3, 7, 11…, so the 400 values print as
            // 100 rows of four.
            for (int i = 0; i < 400; i++)
            {
                if (i % channel == channel - 1)
                    Console.Write(aiData[i].ToString("F4") + "\r\n");
                else Console.Write(aiData[i].ToString("F4") + ",");
            }

            HSDAQNet.Sys.HS_Device_Release(m_hDevice);
            // cnt is the last count the status call reported, not necessarily the number of values
            // printed.
            Console.WriteLine("\nTotal reads : " + cnt.ToString());
            Console.WriteLine("\nPress any key to close...");
            Console.ReadKey();
        }
    }
}
