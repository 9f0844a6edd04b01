/*
 * Console sample that takes an IPv4 address, opens an HSDAQ device and runs one analog-input scan
 * in N-sample buffer mode. Input is checked by IsIP until it matches, and the resulting handle is
 * passed to every later SDK call. The scan parameters are written, then read back into the same
 * locals, so the printed values and the later loop use what the device reports. The program then
 * polls the buffer status until an overrun occurs or enough values are buffered, prints them, and
 * releases the handle.
 */
using System;
using HSDAQNet;
using System.Text.RegularExpressions;
using System.Threading;


namespace ET7H24_AI_Buffre_N_Sample
{
    class Program
    {
        public static Boolean IsIP(String ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
       
        static void Main(string[] args)
        {
            bool OutofLoop = false;
            bool b_ispass = false;
            string strSelIP = "";
            IntPtr deviceHandle = IntPtr.Zero;
            uint glbReadCnt = 0;

            Console.WriteLine("!!This program demonstrates how to use the N-Sample AI Buffer mode!!");
            Console.WriteLine("ET-7H24 has 4 AI channel");

            // Repeats until the input matches; the same flag is reset below and reused as the
            // polling loop condition.
            while (!OutofLoop) {
                Console.WriteLine("Please Enter IP!!");
                strSelIP = Console.ReadLine();
                b_ispass = IsIP(strSelIP);
                if (b_ispass == false) {
                    Console.WriteLine("Please enter the correct IP");
                } else {
                    OutofLoop = true;
                    System.Threading.Thread.Sleep(100);                
                }
            }

            OutofLoop = false;
            deviceHandle = Sys.HS_Device_Create(strSelIP);

            // A zero handle means the connection failed, so there is nothing to release and the
            // program only waits for a key.
            if (deviceHandle == IntPtr.Zero)
            {
                Console.WriteLine("Connect Fail");
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
            }
            else
            {

                string module_name = Sys.HS_GetModelName(deviceHandle);
                Console.WriteLine("Module Name      : " + module_name);
                Console.WriteLine("Firmware Version : " + Sys.GetFirmwareVersion(deviceHandle));
                Console.WriteLine("HSDAQ Version    : V." + Sys.GetSDKVersion());
                Console.WriteLine("HSDAQNet Version : V." + Sys.GetHSDAQNetVersion());

                // ReadCnt is sent as the target count and also serves as the threshold for reading
                // the buffer in the loop below.
                Int16 Channel = 4;
                Int16 Gain = 0;
                Int16 Mode = 0;
                Int16 DataTransMethod = 0;
                Int16 AutoRun = 0;
                Int32 SampleRate = 80000;
                uint ReadCnt = 40;

                // set ai scan paramater
                HSIO.HS_SetAIScanParam(deviceHandle, Channel, Gain, Mode, SampleRate, ReadCnt, DataTransMethod, AutoRun);

                // get ai scan paramater
                HSIO.HS_GetAIScanParam(deviceHandle, ref Channel, ref Gain, ref Mode, ref SampleRate, ref ReadCnt, ref DataTransMethod, ref AutoRun);

                Console.WriteLine("Channel    : " + Channel.ToString());
                Console.WriteLine("Gain       : " + Gain.ToString());
                Console.WriteLine("Mode       : " + Mode.ToString());
                Console.WriteLine("Samplerate : " + SampleRate.ToString());
                Console.WriteLine("targetcnt  : " + ReadCnt.ToString());

                Console.WriteLine("---------------------------------------------------------");
                Console.WriteLine("Start AI scan!");

                HSIO.HS_StartAIScan(deviceHandle);

                // The loop is left only through one of its two break statements: on overrun, or
                // once at least ReadCnt values are available.
                while (!OutofLoop)
                {

                    UInt16 ScanStatus = 0;
                    uint AvailableScanCount = 0;

                    HSIO.HS_GetAIBufferStatus(deviceHandle, ref ScanStatus, ref AvailableScanCount);

                    // The overrun bit of the status flags a scan error; the error is reported and the
                    // scan stopped before any buffered data is read.
                    if ((ScanStatus & (ushort)MASK_BUFFER_STATUS.AI_BUFFER_OVERRUN) == (ushort)MASK_BUFFER_STATUS.AI_BUFFER_OVERRUN)
                    {
                        Console.WriteLine("Error code 0x" + ErrHandling.GetLastError().ToString("x8"));

                        // If there is an error stop the scan
                        HSIO.HS_StopAIScan(deviceHandle);
                        break;
                    }

                    if (AvailableScanCount >= ReadCnt)
                    {
                        // The array is sized by AvailableScanCount rather than ReadCnt, so the
                        // call can take everything currently buffered; its return value is kept
                        // for the final report.
                        float[] aidata = new float[AvailableScanCount];
                        glbReadCnt = HSIO.HS_GetAIBuffer(deviceHandle, aidata, AvailableScanCount);

                        // Prints the first 40 values, ending a line whenever i % Channel equals
                        // Channel - 1. With Channel 4 this gives breaks at i = 3, 7, …, 39, so 10
                        // rows of 4 comma-separated values.
                        for (int i = 0; i < 40; i++)
                        {
                            if (i % Channel == Channel - 1)
                                Console.Write(aidata[i].ToString("F4") + "\r\n");
                            else
                                Console.Write(aidata[i].ToString("F4") + ',');
                        }

                        break;
                    }
                }

                // Reached after either exit from the loop, so the handle is released in both
                // cases.
                Sys.HS_Device_Release(deviceHandle);

                // This stays 0 when the overrun path was taken, since the buffer is never read.
                Console.WriteLine("\nTotal reads : " + glbReadCnt.ToString());
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
            }
        }
    }
}
