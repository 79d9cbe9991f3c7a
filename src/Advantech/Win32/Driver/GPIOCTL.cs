/*
 * Holds the control codes the GPIO wrapper passes to DeviceIoControl, and the small status codes
 * its getters return. Each code is built by CTL_CODE from a device type, a function number, a
 * transfer method and an access value.
 */
using System;

namespace Advantech.Win32.Driver
{
    class GPIOCTL
    {
        //
        // Define the various device type values.
        //
        const UInt32 METHOD_BUFFERED = 0x00000000;
        const UInt32 FILE_ANY_ACCESS = 0x00000000;
        const UInt32 FILE_WRITE_ACCESS = 0x00000002;   // file & pipe

        const UInt32 FILE_DEVICE_UNKNOWN = 0x00000022;

        /// <summary>
        /// Packs the four fields into one 32-bit code. The device type goes in bits 16 and up,
        /// access in bits 14–15, the function from bit 2, and the method in the lowest two bits.
        /// For example, device type 0x22 with function 0x900 and method and access both 0 gives
        /// 0x220000 | 0x2400 = 0x222400.
        /// </summary>
        static UInt32 CTL_CODE(UInt32 DeviceType, UInt32 Function, UInt32 Method, UInt32 Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | (Method));
        }

        /// <summary>
        /// Every code uses buffered transfer and any access. Only the function number differs,
        /// rising by one from 0x900 to 0x909.
        /// </summary>
        public static UInt32 IOCTL_ADVGPIO_GET_COUNT = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x900, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_GET_DIR = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x901, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_SET_DIR = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x902, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_GET_STATUS = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x903, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_SET_STATUS = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x904, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_GET_POLARITY = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x905, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_GET_ALL_DIR = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x906, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_SET_ALL_DIR = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x907, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_GET_ALL_STATUS = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x908, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static UInt32 IOCTL_ADVGPIO_SET_ALL_STATUS = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x909, METHOD_BUFFERED, FILE_ANY_ACCESS);


        /// <summary>
        /// Low/high and output/input share the values 0 and 1.
        /// </summary>
        public static UInt32 IO_STATUS_LOW = 0;

        public static UInt32 IO_STATUS_HIGH = 1;

        public static UInt32 IO_STATUS_OUTPUT = 0;

        public static UInt32 IO_STATUS_INPUT = 1;
   
        /// <summary>
        /// A value of 2 fits beside any 0/1 result in the same uint, so one return value can carry
        /// either the pin's value or the failure.
        /// </summary>
        public static UInt32 GET_IO_STATUS_FAILED = 2;   
    }
}
