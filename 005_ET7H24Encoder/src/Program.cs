/*
 * Console demo that reads encoder channel 0 of an ET-7H24 over the network. It asks for an address
 * until IsIP accepts it, opens the device with HS_Device_Create and clears the channel. A menu
 * then collects the input, low-pass filter and XOR settings, which are held only in locals until
 * Run sends them together with HS_SetEncoderMode. After Run it polls the count every half second
 * until Q is pressed, then clears the channel and releases the handle.
 */
using HSDAQNet;
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace ET7H24_Encoder
{
    class Program
    {
        public static bool IsIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
        static void Main(string[] args)
        {
            // ET-7H24 encoder count channel - 0
            int CH_index = 0;

            // The same flag ends two loops: first the address prompt, then the settings menu.
            bool bOuterloopFlag = false, IpChk = false;
            string inputIP = "";
            IntPtr device = IntPtr.Zero;


            // Using the encoder parameter
            int InputMode = 0, LpfMode = 0, XorMode = 0;

            // store the encader count value
            uint ENC_value = 0;

            Console.WriteLine("!!This demo is about how to use the encoder functions of ET-7H24!!");
            Console.WriteLine("ET-7H24 has 1 encoder channel");
            while (!bOuterloopFlag)
            {
                Console.WriteLine("Please Enter IP!!");
                // Key in ET-7H24 ip address
                inputIP = Console.ReadLine();
                IpChk = IsIP(inputIP);
                if (!IpChk)
                {
                    Console.WriteLine("Please enter the correct IP");
                }
                else
                {
                    bOuterloopFlag = true;
                    Thread.Sleep(100);
                }
            }
            // Resetting the flag is required, or the menu loop would be skipped and reading would
            // start without any settings being sent.
            bOuterloopFlag = false;
            // Connecting to ET-7H24.
            device = HSDAQNet.Sys.HS_Device_Create(inputIP);
            // A zero handle means the device could not be created, so there is nothing to release
            // on this path.
            if (device == IntPtr.Zero)
            {
                    Console.WriteLine("Connect Fail");
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
            }
            else
            {
                // Clear encoder
                HSDAQNet.IO.HS_ClearEncoder(device, CH_index);

                while (!bOuterloopFlag)
                {
                    Console.WriteLine("1) Set Mode");
                    Console.WriteLine("2) Set Low pass filter");
                    Console.WriteLine("3) Set Xor");
                    Console.WriteLine("9) Run");
                    Console.WriteLine("Q) Quit");

                    ConsoleKeyInfo KeyMessage = Console.ReadKey();


                    // Any key not listed below matches no case, so the menu is printed again with
                    // no change.
                    switch (KeyMessage.Key)
                    {
                        case ConsoleKey.D1:
                        case ConsoleKey.NumPad1:
                            Console.WriteLine("\nInput Mode 0 ~ 2");
                            Console.WriteLine("[0] CW/CCW");
                            Console.WriteLine("[1] DIR/PLS");
                            Console.WriteLine("[2] A/B Phase");

                            // An empty or non-numeric line keeps the mode as it was. No range check
                            // is made, so any integer is passed on as the mode.
                            if (int.TryParse(Console.ReadLine(), out int mode))
                                InputMode = mode;
                            break;
                        case ConsoleKey.D2:
                        case ConsoleKey.NumPad2:
                            Console.WriteLine("\nInput LPF Mode 0 ~ 8");
                            Console.WriteLine("[0] Disable");
                            Console.WriteLine("[1] 3.6 MHz");
                            Console.WriteLine("[2] 1.8 MHz");
                            Console.WriteLine("[3] 950 KHz");
                            Console.WriteLine("[4] 480 KHz");
                            Console.WriteLine("[5] 240 KHz");
                            Console.WriteLine("[6] 120 KHz");
                            Console.WriteLine("[7] 60  KHz");
                            Console.WriteLine("[8] 60  KHz");
                            if (int.TryParse(Console.ReadLine(), out int lpf))
                                LpfMode = lpf;
                            break;
                        case ConsoleKey.D3:
                        case ConsoleKey.NumPad3:
                            Console.WriteLine("\nInput Xor Mode 0 ~ 3");
                            Console.WriteLine("[0] A disable , B disable");
                            Console.WriteLine("[1] A enable  , B disable");
                            Console.WriteLine("[2] A disable , B enable");
                            Console.WriteLine("[3] A enable  , B enable");
                            if (int.TryParse(Console.ReadLine(), out int xor))
                                XorMode = xor;
                            break;
                        // Settings reach the device only here, all three in one call. A setting
                        // the user never chose is sent as its initial 0.
                        case ConsoleKey.D9:
                        case ConsoleKey.NumPad9:
                            bOuterloopFlag = true;
                            HSDAQNet.IO.HS_SetEncoderMode(device, CH_index, InputMode, LpfMode, XorMode);
                            break;
                        case ConsoleKey.Q:
                            // Returning here releases the handle and skips both the reading loop
                            // and the closing prompt.
                            HSDAQNet.Sys.HS_Device_Release(device);
                            return;
                    }
                }


                Console.WriteLine("\nPress 'Q' to stop...");
                // Each pass reads the count through the ref argument and uses \r to overwrite one
                // console line. Because of the 500 ms sleep, a Q press can take up to half a
                // second to take effect. KeyAvailable keeps the loop from blocking on input.
                // ReadKey(true) consumes the key without echoing it, and keys other than Q are
                // dropped.
                while (true)
                {
                    HSDAQNet.IO.HS_ReadEncoder(device, CH_index, ref ENC_value);
                    Console.Write("\rENC value : " + ENC_value);
                    Thread.Sleep(500);
                    if (Console.KeyAvailable)
                    {
                        ConsoleKeyInfo key = Console.ReadKey(true);
                        if (key.Key == ConsoleKey.Q)
                        {
                            // The channel is cleared before leaving the loop, so the count is
                            // reset before the handle is released.
                            HSDAQNet.IO.HS_ClearEncoder(device, CH_index);
                            break;
                        }
                    }
                }
                // The handle is released only after the reading loop ends.
                HSDAQNet.Sys.HS_Device_Release(device);
                Console.WriteLine("\nPress any key to close...");
                Console.ReadKey();
            }
        }
    }
}
