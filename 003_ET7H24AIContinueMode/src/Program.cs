/*
 * Connects to a data-acquisition device at an IPv4 address typed by the user, configures a
 * continuous analog-input scan, then polls and drains the device buffer until the user presses Q
 * or the buffer overruns. IsIP gates the address prompt, and Main runs the steps in order: create
 * the device handle, set and read back the scan parameters, start the scan, loop over buffer
 * reads, and release the handle. One flag, bFinish, ends both the prompt loop and the acquisition
 * loop, so it is reset between them.
 */
using System;
using HSDAQNet;
using System.Threading;
using System.Text.RegularExpressions;

namespace ET7H24_AI_Continue_Mode
{
    class Program
    {
        /// <summary>
        /// This method check the entered IP address format
        /// </summary>
        /// <param name="ip"></param>
        /// <returns>true /false</returns>
        public static bool IsIP(string ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        static void Main(string[] args)
        {
            // Shared by the IP prompt loop and the acquisition loop; it must be false on entry to
            // each.
            bool bFinish = false;
            bool bCheckIp = false;
            string input_word = "";
            IntPtr hDevice = IntPtr.Zero;
            // Running total of the counts returned by every HS_GetAIBuffer call; as a uint it
            // wraps to zero past 4294967295 in the default unchecked context.
            uint total_read = 0 ;

            Console.WriteLine("!!This program demonstrates how to use the continuous acquisition AI Buffer mode!!");
            Console.WriteLine("ET-7H24 has 4 AI channel");

            //===============IP check=====================
            while (bFinish == false)
            {
                Console.WriteLine("Please Enter IP!!");
                input_word = Console.ReadLine();
                bCheckIp = IsIP(input_word);
                if (bCheckIp == false)
                {
                    Console.WriteLine("Please enter the correct IP");
                }
                else
                {
                    bFinish = true;
                    Thread.Sleep(100);
                }
            }
            // Without this reset the acquisition loop would be skipped and the device released at
            // once.
            bFinish = false;

            //==============================================

            hDevice = Sys.HS_Device_Create(input_word);
            // A zero handle means no device was created, so the program returns without releasing
            // anything.
            if (hDevice == IntPtr.Zero)
            {
                Console.WriteLine("Connect Fail");
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
                return;
            }
            else
            {

                string module_name = Sys.HS_GetModelName(hDevice);
                Console.WriteLine("Module Name      : " + module_name);
                Console.WriteLine("Firmware Version : " + Sys.GetFirmwareVersion(hDevice));
                Console.WriteLine("HSDAQ Version    : V." + Sys.GetSDKVersion());
                Console.WriteLine("HSDAQNet Version : V." + Sys.GetHSDAQNetVersion());
                //==========================================================
                // Set scanning Parameters
                //==========================================================

                short   nChanex = (short)AI_CH.CH_4;
                short   nGainex = (short)AI_GAIN.X1;
                short   nModeex = 0;
                short   nDataTransMethod = 0;
                short   nAutoRun = 0;
                int     nSampleRate = 30000;
                uint    ulTargetCount = 0;

                HSIO.HS_SetAIScanParam(
                    hDevice,
                    nChanex,
                    nGainex,
                    nModeex,
                    nSampleRate,
                    ulTargetCount,
                    nDataTransMethod,
                    nAutoRun);

                // The same variables are passed by ref, so the values printed below are the ones
                // the device reports rather than the ones requested above.
                HSIO.HS_GetAIScanParam(
                    hDevice,
                    ref nChanex,
                    ref nGainex,
                    ref nModeex,
                    ref nSampleRate,
                    ref ulTargetCount,
                    ref nDataTransMethod,
                    ref nAutoRun);

                Console.WriteLine("Channel    : " + nChanex);
                Console.WriteLine("Gain       : " + nGainex);
                Console.WriteLine("Mode       : " + nModeex);
                Console.WriteLine("Samplerate : " + nSampleRate);
                Console.WriteLine("targetcnt  : " + ulTargetCount);
                Console.WriteLine("---------------------------------------------------------");
                Console.WriteLine("Start AI scan!");
  
                // On a failed start, setting bFinish skips the polling loop but still reaches the
                // release call below.
                if (!HSIO.HS_StartAIScan(hDevice))
                {
                    Console.WriteLine("Error code 0x" + ErrHandling.GetLastError().ToString("x8"));
                    bFinish = true;
                }

                while (bFinish == false)
                {

                    ushort bufferStatus = 0;
                    uint availableSamples = 0;

                    // get buffer status

                   HSIO.HS_GetAIBufferStatus(hDevice, ref bufferStatus, ref availableSamples);
                    
                    // The overrun flag is one bit of the status word, so it is tested by mask
                    // before any read; on overrun the scan is stopped and the loop exits without
                    // reading.
                    if((bufferStatus & (ushort)MASK_BUFFER_STATUS.AI_BUFFER_OVERRUN) == (ushort)MASK_BUFFER_STATUS.AI_BUFFER_OVERRUN)
                    {
                        Console.WriteLine("Error code 0x" + ErrHandling.GetLastError().ToString("x8"));
                        HSIO.HS_StopAIScan(hDevice);
                        break;
                    }

                    // A fresh buffer is sized from the reported sample count on every pass; a
                    // count of zero gives an empty array.
                    float[]  dblARec = new float[availableSamples];
                    // The return value, not availableSamples, is added to the total.
                    total_read += HSIO.HS_GetAIBuffer(hDevice, dblARec, availableSamples);
                    // The carriage return without a newline makes each pass overwrite the same
                    // console line with the growing count.
                    Console.Write(total_read.ToString() + "\r");

                    // KeyAvailable does not block, so buffer polling continues while no key is
                    // pressed. ReadKey(true) consumes the key without echoing it, and any key
                    // other than Q is discarded.
                    if (Console.KeyAvailable == true)//Check keyboard for any input
                    {
                        if (Console.ReadKey(true).Key == ConsoleKey.Q)
                        {
                            HSIO.HS_StopAIScan(hDevice);
                            bFinish = true;

                        }//if
                    }//if
                }

                // Reached after a Q press, an overrun or a failed start, so the handle is released
                // on every path.
                Sys.HS_Device_Release(hDevice);

                // The leading newline moves output past the line that the running count kept
                // overwriting.
                Console.WriteLine("\nTotal reads : " + total_read);
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
            }
        }
    }
}
