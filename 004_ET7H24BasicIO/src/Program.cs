/*
 * Console demo that asks for an IPv4 address until one matches the pattern, opens a device handle
 * for it, runs exactly one menu action picked by a single key press, then releases the handle. The
 * address string goes to Sys.HS_Device_Create, and the returned handle is passed to every IO call.
 * diValue and doValue are filled only through ReadDIO's ref parameters.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using HSDAQNet;

namespace ET7H24_Basic_IO
{
    class Program
    {
        public static bool IsIP(string ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        static void Main(string[] args)
        {
            bool isIP = false;
            bool ipEntered = false;
            string IP = "";
            UInt64 diValue = 0, doValue = 0;
            IntPtr device = IntPtr.Zero;

            Console.WriteLine("!!This demo is about how to use the DI, DO and AO functions of ET-7H24!!");
            Console.WriteLine("ET-7H24 has 3 DI channel , 4 DO channel , 2 AO channel");
            while (!ipEntered)
            {
                Console.WriteLine("Please Enter IP!!");
                IP = Console.ReadLine();
                isIP = IsIP(IP);
                if (!isIP)
                {
                    Console.WriteLine("Please enter the correct IP");
                }
                else
                {
                    ipEntered = true;
                    //Sleep for 0.1s to create UDP/TCP connection
                    Thread.Sleep(100);
                }
            }

            device = Sys.HS_Device_Create(IP);
            // A zero handle means creation failed, so the program exits here before any IO call
            // uses the handle.
            if (device == IntPtr.Zero)
            {
                Console.WriteLine("Connect Fail");
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
                return;
            }

            Console.WriteLine("1) Read DI/DO");
            Console.WriteLine("2) Write DO");
            Console.WriteLine("3) Clear DO");
            Console.WriteLine("4) Write AO");
            Console.WriteLine("Q) Quit");
            // ReadKey returns after one key press without waiting for Enter, so the menu is shown
            // and acted on only once per run.
            ConsoleKeyInfo c = Console.ReadKey();
            switch (c.Key)
            {
                case ConsoleKey.D1:
                case ConsoleKey.NumPad1:
                    IO.ReadDIO(device, ref diValue, ref doValue);
                    Console.WriteLine("\nDI value : " + diValue.ToString());
                    Console.WriteLine("DO value : " + doValue.ToString());
                    break;
                case ConsoleKey.D2:
                case ConsoleKey.NumPad2:
                    //write all port
                    IO.WriteDO(device, 0x7);
                    IO.ReadDIO(device, ref diValue, ref doValue);
                    Console.WriteLine("\nWrite DO value : " + doValue.ToString());
                    // Clearing all outputs first means the next read shows only the bit set for
                    // channel 1.
                    IO.WriteDO(device, 0);
                    //write one port
                    int doChannel = 1;
                    IO.WriteDOBit(device, doChannel, true);
                    IO.ReadDIO(device, ref diValue, ref doValue);
                    Console.WriteLine("Write DO bit value : " + doValue.ToString());
                    break;
                case ConsoleKey.D3:
                case ConsoleKey.NumPad3:
                    IO.WriteDO(device, 0);
                    break;
                case ConsoleKey.D4:
                case ConsoleKey.NumPad4:
                    int aoChannel = 1;
                    int aoRangeIndex = 0;
                    float aoValue = 2.3f;
                    IO.WriteAO(device, aoChannel, aoRangeIndex, aoValue);
                    Console.WriteLine("\nPlease use an electric meter to measure the analog output!");
                    break;
                case ConsoleKey.Q:
                    // Q releases the handle and returns at once, skipping the close prompt; any
                    // other key, including unlisted ones, reaches the release below.
                    Sys.HS_Device_Release(device);
                    return;
            }

            Sys.HS_Device_Release(device);
            Console.WriteLine("\nPress any key to close...");
            Console.ReadKey();
        }
    }
}
