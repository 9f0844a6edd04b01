/*
 * Console program that asks for a device IP, configures and starts an analog-input scan through
 * the HSDAQNet SDK, and reads one batch of samples. The flow is strictly ordered: create the
 * device handle, set and read back the scan parameters, read per-channel calibration, start the
 * scan, poll the buffer status until the sample count reaches the target, read the buffer, then
 * stop the scan and release the handle.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using HSDAQNet;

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

            Console.WriteLine("SDK=" + Sys.GetSDKVersion());
            string msg = "";
            bool b = false;
            bool ex = false;
            bool quit = false;
            IntPtr hDevice;
            UInt16 slope = 0;
            Int16 offset = 0;
            UInt16[] slopeList = new UInt16[8];
            Int16[] offsetList = new Int16[8];

            Int16 chIndex = 8;
            Int16 gainIndex = 0;
            UInt16 bufferStatus = 0;
            UInt32 dataCount = 0;
            Int16 trigMode = 0;
            UInt32 targetCnt = 10000;
            int sampleRate = 35000;
            UInt32 readBuffer = 0;
            // Sized for 10000 samples times 8 channels times 2, i.e. 160000 floats, so a read of
            // targetCnt values always fits.
            float[] pgDatabuf = new float[targetCnt * 8 * 2];
            Int16 dataTransMethod = 0;
            Int16 autoRun = 0;
      
            // Repeats the prompt until IsIP accepts the input, so msg holds a well-formed address
            // when the device is created.
            while (!ex)
            {
                Console.WriteLine("Please Enter IP!!");
                msg = Console.ReadLine();

                b = IsIP(msg);
                if (!b)
                {
                    Console.WriteLine("Please enter the correct IP");
                }
                else
                {
                    ex = true;
                    Thread.Sleep(100);
                }
            }

            hDevice = Sys.HS_Device_Create(msg);

            Console.WriteLine("HSDAQ SDK Ver= " + Sys.GetSDKVersion().ToString());
            Console.WriteLine("ET7H16 Firmware Ver= " + Sys.GetFirmwareVersion(hDevice).ToString());

            b = HSIO.HS_SetAIScanParam(hDevice, chIndex, gainIndex, trigMode, sampleRate, targetCnt, dataTransMethod, autoRun);
            // Overwrites the local settings with the values the device reports, so the printout
            // and the later checks against targetCnt use the device's values rather than the
            // requested ones.
            HSIO.HS_GetAIScanParam(hDevice, ref chIndex, ref gainIndex, ref trigMode, ref sampleRate, ref targetCnt, ref dataTransMethod, ref autoRun);
            Console.WriteLine("Ch=" + chIndex + ",Gain=" + gainIndex + ",TrigMode=" + trigMode + ",sampleRate=" + sampleRate + ",targetCnt=" + targetCnt);
            for (int i = 0; i < 8; i++)
            {
                // Calibration is read for the gain index the device reported, once for each of
                // channels 0 to 7.
                Config.HS_ReadGainOffset(hDevice, i, gainIndex, ref slope, ref offset);
                slopeList[i] = slope;
                offsetList[i] = offset;
                Console.WriteLine("[ch" + i + "]Gain = " + slope.ToString() + " , Offset = " + offset.ToString());
            }

            // Scanning starts only if setting the parameters succeeded; otherwise only the error
            // code is printed.
            if (!b)
            {
                Console.WriteLine("Error code1 0x" + ErrHandling.GetLastError().ToString("x8"));
            }
            else
            {
                b = HSIO.HS_StartAIScan(hDevice);
                if (!b)
                {
                    Console.WriteLine("Error code2 0x" + ErrHandling.GetLastError().ToString("x8"));
                }
                else
                {
                    Console.WriteLine("Start capturing data by pressing any key other than 'Q', then press 'Q' to stop capturing data");
                }

                // Polls without delay. A failed status call sets b to false, which ends the loop
                // after the error is printed.
                while (!quit && b)
                {
                    b = HSIO.HS_GetAIBufferStatus(hDevice, ref bufferStatus, ref dataCount);
                    if (!b)
                    {
                        Console.WriteLine("Error code3 0x" + ErrHandling.GetLastError().ToString("x8"));
                    }
                    else
                    {
                        // Any status above 2 is treated as an error and ends polling before a read
                        // is attempted.
                        if (bufferStatus > 2)
                        {
                            Console.WriteLine("BufferStatus Error<" + bufferStatus.ToString() + ">," + dataCount.ToString());
                            break;
                        }
                    }
                    // The buffer is read only when the reported count exactly equals targetCnt.
                    // The following break means at most one read attempt is made, whether or not
                    // it returns the full count.
                    if (dataCount == targetCnt)
                    {
                        readBuffer = HSIO.HS_GetAIBuffer(hDevice, pgDatabuf, targetCnt);

                        if (readBuffer == targetCnt)
                        {
                            quit = true;
                        }
                        else
                        {
                            Console.WriteLine("readsize = " + readBuffer.ToString() + "\r\nGet AI buffer error");
                        }
                        break;
                    }
                }

                // The scan is stopped before the handle is released, because stopping needs a live
                // handle.
                HSIO.HS_StopAIScan(hDevice);
                Sys.HS_Device_Release(hDevice);

              
                // readBuffer stays 0 if no read happened.
                Console.WriteLine("\r\nAP total read = " + readBuffer.ToString() + "\r\n");
            }

            Console.WriteLine("Press 'Q' to quit program");
            // ReadKey(true) hides the pressed key and keeps the window open until Q is pressed.
            while (Console.ReadKey(true).Key != ConsoleKey.Q)
            {

            }
        }
    }
}
