/*
 * Connects to a data-acquisition device at an IP address the user types, sets up an analog-input
 * scan, and pulls samples until Q is pressed or the device reports an error. Main checks the
 * address with IsIP, creates a device handle, writes and then reads back the scan settings, and
 * reads gain and offset for channels 0 to 7. It then starts the scan and polls the buffer in a
 * loop. The handle dtptr is passed to every device call, and it is released only after the scan
 * has been stopped.
 */
using System;
using System.Text.RegularExpressions;

namespace callnetcore
{
    class Program
    {
        public static bool IsIP(string ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        static void Main(string[] args)
        {
            System.Console.WriteLine("SDK=" + HSDAQNet.Sys.GetSDKVersion());

            string ip_addr = "";
            // Holds the result of the most recent device call and decides which branches and loops
            // run.
            bool b = false;
            bool IsCorrectIP = false;
            bool key_break = false;
            IntPtr dtptr;
            ushort Gain=0;
            short Offset = 0;
            ushort[] Gain_Arr = new ushort[8];
            short[] Offset_Arr = new short[8];

            /*
             * ET-7H16 Analog input parameter variable initialization
             */
            short param_ch = 8;
            short param_gain =0 ;
            int param_sampleRate = 1000;            // for all active channel 
            UInt32 param_targetCnt = 0;
            short param_startTrig = 0;
            short param_dataTransMethod = 0;
            short param_autoRun = 0;


            /*
             * ET-7H16 Analog input information initialization
             */
            UInt16 BufferStatus = 0;
            UInt32 nGetSize = 0;
            UInt32 totalRecv = 0;
            // Holds the Environment.TickCount value at the last progress dot.
            int notificationTC = 0;


            // Enter the IP address until the correct IP format is entered
            while (IsCorrectIP == false)
            {
                Console.WriteLine("Please Enter IP!!");
                ip_addr = Console.ReadLine();
                b = IsIP(ip_addr);
                if (b == false)
                {
                    Console.WriteLine("Please enter the correct IP");
                }
                else
                {
                    IsCorrectIP = true;
                    System.Threading.Thread.Sleep(100);
                }
            }

            // Device Connect
            dtptr = HSDAQNet.Sys.HS_Device_Create(ip_addr);

            Console.WriteLine("HSDAQ SDK Ver= " + HSDAQNet.Sys.GetSDKVersion().ToString());
            Console.WriteLine("ET7H16 Firmware Ver= " + HSDAQNet.Sys.GetFirmwareVersion(dtptr).ToString());

            // Set the parameter on device.
            b = HSDAQNet.HSIO.HS_SetAIScanParam(dtptr, param_ch, param_gain, param_startTrig, param_sampleRate, param_targetCnt, param_dataTransMethod, param_autoRun);

            // Get AI parameter
            HSDAQNet.HSIO.HS_GetAIScanParam(dtptr, ref param_ch, ref param_gain, ref param_startTrig, ref param_sampleRate, ref param_targetCnt, ref param_dataTransMethod, ref param_autoRun);
            Console.WriteLine("Ch=" + param_ch.ToString() + ",Gain=" + param_gain.ToString() + ",TrigMode=" + param_startTrig.ToString() + ",sampleRate=" + param_sampleRate.ToString() + ",targetCnt=" + param_targetCnt.ToString());

            // Gain and Offset are overwritten on each pass, so the arrays keep a separate copy per
            // channel. The lookup uses param_gain as read back from the device.
            for (int i = 0; i < 8; i++)
            {
                HSDAQNet.Config.HS_ReadGainOffset(dtptr, i, param_gain, ref Gain, ref Offset);
                Gain_Arr[ i ] = Gain;
                Offset_Arr[ i ] = Offset;
                Console.WriteLine("["+"ch" + i.ToString() + "]" + "Gain = " + Gain.ToString() + " , Offset = " + Offset.ToString());
            }



            // b is still the result of HS_SetAIScanParam here, because nothing reassigned it after
            // that call. The read-back and gain/offset reads above run even if setting the
            // parameters failed.
            if (b == false)
            {
                Console.WriteLine("Error code1 0x" + HSDAQNet.ErrHandling.GetLastError().ToString("x8"));
            }
            else
            {
                b = HSDAQNet.HSIO.HS_StartAIScan(dtptr);
                if (b == false)
                {
                    Console.WriteLine("Error code2 0x" + HSDAQNet.ErrHandling.GetLastError().ToString("x8"));
                }
                else
                {
                    Console.WriteLine("Start capturing data by pressing any key other than 'Q', then press 'Q' to stop capturing data");
                    notificationTC = System.Environment.TickCount;
                }

                // Start AI 
                while (key_break == false && b == true)
                {
                    // Get Buffer status
                    b = HSDAQNet.HSIO.HS_GetAIBufferStatus(dtptr, ref BufferStatus, ref nGetSize);

                    // A failed status read sets b to false, which ends the loop at the next check,
                    // but the nGetSize test below still runs once with the last size.
                    if (b == false)
                    {
                        Console.WriteLine("Error code3 0x" + HSDAQNet.ErrHandling.GetLastError().ToString("x8"));
                    }
                    else
                    {
                        // A status above 2 leaves the loop straight away. The stop and release
                        // calls after the loop still run.
                        if (BufferStatus > 2)
                        {
                            Console.WriteLine("BufferStatus Error<" + BufferStatus.ToString() + ">," + nGetSize.ToString());
                            break;
                        }
                    }

                    // Keys are checked only while data is waiting. A key other than Q uses up that
                    // pass without reading the buffer.
                    if (nGetSize != 0) // Have data
                    {
                        if (Console.KeyAvailable)
                        {
                            if (Console.ReadKey(true).Key == ConsoleKey.Q)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // The length is nGetSize * 16; for example, an nGetSize of 100 gives
                            // 1600 elements.
                            uint[] sbuffer = new uint[nGetSize * 8 * 2];

                            // totalRecv keeps only the latest return value, so the figure printed
                            // after the loop is that last value.
                            totalRecv = HSDAQNet.HSIO.HS_GetAIBufferHex(dtptr, sbuffer, nGetSize);

                            // If TickCount wraps, the int subtraction still gives the elapsed
                            // time. Starting from 10000, a dot prints at 12001 and the timer
                            // resets.
                            if (System.Environment.TickCount - notificationTC > 2000) //outputting every 2000 ms
                            {
                                Console.Write(".");
                                notificationTC = System.Environment.TickCount;
                            }
                        }
                    }

                }


                //Stop Scan
                HSDAQNet.HSIO.HS_StopAIScan(dtptr);

                // Release Device
                HSDAQNet.Sys.HS_Device_Release(dtptr);

                Console.WriteLine("\r\nAP total read = " + totalRecv + "\r\n");
            }
            Console.WriteLine("Press 'Q' to quit program");
            // ReadKey(true) does not echo the key, and every key except Q is ignored.
            while (!(Console.ReadKey(true).Key == ConsoleKey.Q))
            {
            }


        }

    }
}
