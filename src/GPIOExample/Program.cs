/*
 * Runs a console menu that opens the GPIO driver and lets the user read and change one selected
 * pin or all pins at once. It tries a second device path if the first open fails. After the open
 * succeeds, it reads the pin count and pin 0's direction and level, then loops until option 0
 * closes the device. Every option that changes hardware re-reads the selected pin's direction and
 * level, so the menu shows what the driver reports rather than what was requested.
 */
using System;
using System.Globalization;
using Advantech.Win32.Driver;

namespace GPIOExample
{
    class Program
    {
        internal const Int32 INVALID_HANDLE_VALUE = -1;

        static void Main(string[] args)
        {
            // The handle is only valid after OpenDevice succeeds. Every GPIO call below depends on
            // that.
            GPIO drv = new GPIO();
            drv.OpenDevice("\\\\.\\AdvGPIODev");
            // If the first path does not open, the second path is tried. A failure on both prints
            // a hint and falls through, so the program ends.
            if (drv.handle == (IntPtr)INVALID_HANDLE_VALUE)
            {
                drv.OpenDevice("\\\\.\\AdvEcGpio");
                if (drv.handle == (IntPtr)INVALID_HANDLE_VALUE)
                {
                    Console.WriteLine("The driver not exist or this kind of device not support GPIO.\nReinstall the driver may solve this problem.\n");
                    Console.Write("Press ENTER to continue. ");
                    Console.ReadLine();
                }
            }
            // Re-checked here because either open above may have succeeded.
            if (drv.handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                // This is used only to bound pin selection. A driver failure makes it 0.
                UInt32 uTotalCount = drv.GetGPIOCount();       // Get GPIO counts
                Boolean loop = true;

                string inchar = "";
                UInt32 uPinNumber;
                string dirstate, pinstate;
                UInt32 pin = 0;

                // Both displayed values start from pin 0. They hold GPIOCTL codes as text, so "2"
                // means the read failed.
                UInt32 stat = drv.GetDirInOut(pin);    // Get Pin 0 direction
                dirstate = stat.ToString();

                stat = drv.GetIOStatus(pin);           // Get Pin 0 state
                pinstate = stat.ToString();

                do
                {
                    Console.Clear();
                    Console.WriteLine("**********************************************");
                    Console.WriteLine("**                 GPIO demo                **");
                    Console.WriteLine("**********************************************");
                    Console.WriteLine("\nGPIO: Pin " + pin + "\n");
                    Console.WriteLine("0) Terminate this program");
                    Console.WriteLine("1) Select GPIO pin");
                    Console.WriteLine("2) Direction : " + dirstate);
                    Console.WriteLine("3) Level     : " + pinstate);
                    Console.WriteLine("4) Get/Refresh all values");
                    Console.WriteLine("5) Get all pins' direction");
                    Console.WriteLine("6) Set all pins' direction");
                    Console.WriteLine("7) Get all pins' status");
                    Console.WriteLine("8) Set all pins' status\n");

                    Console.Write("Select the item you want to set: ");
                    inchar = Console.ReadLine();

                    UInt32 Dir;
                    UInt32 Level;
                    UInt32 AllDir;
                    UInt32 AllStatus;

                    switch (inchar)
                    {
                        // Closing the device here is the only path that ends the loop.
                        case "0":
                            loop = false;
                            drv.CloseDevice();
                            break;

                        case "1":
                            /* Input Pin */
                            do
                            {
                                Console.Write("\nPin Number (0 ~ " + (uTotalCount - 1) + "): ");
                                // Text that does not parse is replaced by uTotalCount, which is
                                // one past the last valid pin, so the prompt repeats. With 8 pins,
                                // only 0 to 7 are accepted.
                                if (!UInt32.TryParse(Console.ReadLine(), out uPinNumber))
                                    uPinNumber = uTotalCount;
                            } while (uPinNumber < 0 || uPinNumber > uTotalCount - 1);
                            // Changing the pin refreshes both displayed values, so the menu never
                            // shows another pin's state.
                            pin = uPinNumber;
                            stat = drv.GetDirInOut(pin);             // Get pin direction
                            dirstate = stat.ToString();

                            stat = drv.GetIOStatus(pin);     // Get pin status
                            pinstate = stat.ToString();
                            break;
                        case "2":
                            do
                            {
                                Console.WriteLine("\nSet Direction:\n");
                                Console.Write("Set Value (0 or 1): ");
                                // Text that does not parse becomes 2, which fails the 0/1 test and
                                // repeats the prompt.
                                if (!UInt32.TryParse(Console.ReadLine(), out Dir))
                                    Dir = 2;
                            } while ((Dir != 0) && (Dir != 1));

                            // Entering 1 passes true (input) and 0 passes false (output),
                            // following the driver struct's convention.
                            drv.SetDirInOut(pin, Dir == 1);

                            // The value is read back instead of assuming the set worked. A
                            // rejected set shows the old direction, and a failed read shows 2.
                            stat = drv.GetDirInOut(pin);
                            dirstate = stat.ToString();
                            stat = drv.GetIOStatus(pin);
                            pinstate = stat.ToString();
                            break;
                        case "3":
                            do
                            {
                                Console.WriteLine("\nSet Level:\n");
                                Console.Write("Set Value (0 or 1): ");
                                if (!UInt32.TryParse(Console.ReadLine(), out Level))
                                    Level = 2;
                            } while ((Level != 0) && (Level != 1));
                            // 1 drives the pin high and 0 drives it low. The read-back below shows
                            // the result.
                            drv.SetIOStatus(pin, Level == 1);

                            stat = drv.GetDirInOut(pin);
                            dirstate = stat.ToString();
                            stat = drv.GetIOStatus(pin);
                            pinstate = stat.ToString();
                            break;

                        case "4":
                            // Re-reads the pin without changing it, picking up changes made by
                            // other software or by the hardware.
                            stat = drv.GetDirInOut(pin);
                            dirstate = stat.ToString();
                            stat = drv.GetIOStatus(pin);
                            pinstate = stat.ToString();
                            break;

                        case "5":
                            // Printed in hex so each bit lines up with a pin. A failed read also
                            // prints 0x0.
                            Console.WriteLine("\nAll Pins' Directions: 0x{0:X}\n", drv.GetAllDirInOut());
                            Console.Write("Press ENTER to continue. ");
                            Console.ReadLine();
                            break;

                        case "6":
                            AllDir = 0;
                            do
                            {
                                Console.WriteLine("\nSet Direction:\n");
                                Console.Write("Set Value (0x0 or 0xFF): ");
                                inchar = Console.ReadLine();
                                // TryParse with HexNumber does not accept a 0x prefix, so it is
                                // stripped first. For example, "0xFF" becomes "FF", which parses
                                // to 255.
                                if (inchar != null && inchar.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                                    inchar = inchar.Substring(2);
                            } while (!UInt32.TryParse(inchar, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out AllDir));

                            // After the whole mask is set, the selected pin is re-read because it
                            // was included in the mask.
                            drv.SetAllDirInOut(AllDir);
                            stat = drv.GetDirInOut(pin);
                            dirstate = stat.ToString();
                            stat = drv.GetIOStatus(pin);
                            pinstate = stat.ToString();
                            break;

                        case "7":
                            // Same hex display as option 5. The driver's all-pin status mask is
                            // shown in one value.
                            Console.WriteLine("\nAll Pins' Status: 0x{0:X}\n", drv.GetIOAllStatus());
                            Console.Write("Press ENTER to continue. ");
                            Console.ReadLine();
                            break;

                        case "8":
                            AllStatus = 0;
                            do
                            {
                                Console.WriteLine("\nSet Level:\n");
                                Console.Write("Set Value (0x0~0xFF): ");
                                inchar = Console.ReadLine();
                                // Strips the prefix for the same reason as option 6, so both
                                // "0x1F" and "1f" parse to 31.
                                if (inchar != null && inchar.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                                    inchar = inchar.Substring(2);
                            } while (!UInt32.TryParse(inchar, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out AllStatus));

                            // Writing all levels can change the selected pin, so its values are
                            // refreshed afterwards.
                            drv.SetIOAllStatus(AllStatus);
                            stat = drv.GetDirInOut(pin);
                            dirstate = stat.ToString();
                            stat = drv.GetIOStatus(pin);
                            pinstate = stat.ToString();
                            break;

                        // Any other input waits for ENTER so the message can be read before the
                        // screen is cleared. The same applies to null from the end of input.
                        default:
                            Console.WriteLine("\nUnknown choice！\n");
                            Console.Write("Press ENTER to continue. ");
                            Console.ReadLine();
                            break;
                    }
                } while (loop);
            }
        }
    }
}
