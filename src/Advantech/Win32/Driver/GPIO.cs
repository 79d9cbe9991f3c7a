/*
 * Wraps a GPIO device driver with per-pin and 32-pin calls to read the pin count and read or set
 * pin direction and level. Each method follows the same sequence: fill a request struct, copy it
 * into an unmanaged buffer from AllocHGlobal, pass it to DeviceIoControl with an IOCTL code from
 * GPIOCTL, copy a reply back where there is one, and free the buffer in a finally block. The
 * device handle, OpenDevice, CloseDevice and DeviceIoControl come from the CommFunction base
 * class. The handle must already be open, because every method compares it to INVALID_HANDLE_VALUE
 * before calling the driver. Getters turn a failure into a sentinel return value, and setters
 * return the driver call's Boolean result.
 */
using System;
using System.Runtime.InteropServices;

namespace Advantech.Win32.Driver
{
    public class GPIO : CommFunction
    {
        //
        // Define GPIO structures
        //
        public struct GPIO_COUNT_DATA		//GPIO Number
        {
            /// <summary>
            /// Filled in by the driver. The request sends the zero from the default constructor.
            /// </summary>
            public UInt32 Count;	//total GPIOs number
        }

        /// <summary>
        /// Used both as a request (which pin) and as a reply (its direction). The same layout
        /// travels in both directions through one buffer.
        /// </summary>
        public struct GPIO_DIR_DATA			//set and get GPIO direction
        {
            public UInt32 PinNumber;	//SW GPIO Pin number
            /// <summary>
            /// Without U1, the marshaler would write Boolean as a four-byte Win32 BOOL. U1 keeps
            /// the flag to one byte after the four-byte pin number, so the buffer size from
            /// Marshal.SizeOf matches this layout.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean Direction;			//GPIO direction, 0 = Output, 1 = Input
        }

        /// <summary>
        /// Has the same pin-number-plus-one-byte-flag shape as GPIO_DIR_DATA. It carries a pin's
        /// level instead of its direction.
        /// </summary>
        public struct GPIO_STATUS_DATA		//set and get GPIO status
        {
            public UInt32 PinNumber;	//SW GPIO Pin number
            /// <summary>
            /// One-byte marshaling, for the same layout reason as the Direction flag.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean Status;			//Hardware Matching
        }

        /// <summary>
        /// Shares the layout of the status struct: a pin number followed by a one-byte flag.
        /// </summary>
        public struct GPIO_INV_DATA			//set and get GPIO invert flag
        {
            public UInt32 PinNumber;	//SW GPIO Pin number
            [MarshalAs(UnmanagedType.U1)]
            public Boolean Status;			//0 = Not invert, 1 = Invert
        }

        /// <summary>
        /// The mask is copied to and from the driver as a single UInt32. This class does no bit
        /// arithmetic on it, so its meaning per bit is whatever the driver defines.
        /// </summary>
        public struct GPIO_ALL_DIR_DATA     // 32 bits direction
        {
            public UInt32 Direction;  //32 bits represents 32 pins' direction
        }

        /// <summary>
        /// Like the direction mask, the status mask is passed through unchanged in both directions.
        /// </summary>
        public struct GPIO_ALL_STATUS_DATA  // 32 bits status
        {
            public UInt32 Status;  //32 bits represents 32 pins' status
        }

        ////////////////////////////////////////////////////////////////////////
        // Member functions
        internal const Int32 INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Get GPIO count
        /// </summary>
        /// <returns> GPIO count </returns>
        public uint GetGPIOCount()
        {
            // The default struct has Count zero. Only the driver's reply gives it a real value.
            GPIO_COUNT_DATA GPIOCount = new GPIO_COUNT_DATA();
            Boolean state = false;
            uint OutCount = 0;
            // A closed or failed handle skips the driver and returns 0, the same value as a real
            // count of zero.
            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                // The buffer is sized from the struct, so the length passed to the driver matches
                // the marshaled layout.
                IntPtr OutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOCount));
                if (OutBuffer.Equals(null))
                {
                    return 0;
                }

                // Copying the struct in first makes the input half of the call carry defined bytes
                // rather than whatever the new allocation held.
                Marshal.StructureToPtr(GPIOCount, OutBuffer, false);

                try
                {
                    // Input and output both point at one buffer, so the driver's reply overwrites
                    // the request in place. ReturnedLength is filled in but not checked here.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_GET_COUNT,
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOCount),
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOCount),
                            ref ReturnedLength,
                            IntPtr.Zero);
                    // This read happens even when the call failed. The value is then discarded by
                    // the state check below.
                    GPIOCount = (GPIO_COUNT_DATA)Marshal.PtrToStructure(OutBuffer, typeof(GPIO_COUNT_DATA));
                    OutCount = GPIOCount.Count;
                }
                finally
                {
                    // Freeing the buffer in finally releases it even if DeviceIoControl or
                    // PtrToStructure throws.
                    Marshal.FreeHGlobal(OutBuffer);
                }

                // A failed call reports to the console and returns 0, which a caller cannot tell
                // apart from an empty device.
                if (!state)
                {
                    Console.WriteLine("Failed To Get GPIO count!!");
                    return 0;
                }
            }
            else
                return 0;


            return OutCount;
        }

        /// <summary>
        /// Get one pin direction
        /// </summary>
        /// <param name="Index">Pin number</param>
        /// <returns>Current pin direction</returns>
        public uint GetDirInOut(UInt32 Index)
        {
            GPIO_DIR_DATA GPIODirData = new GPIO_DIR_DATA();
            // The pin number is the only meaningful input. Direction is reset so the request does
            // not carry a stale value.
            GPIODirData.PinNumber = Index;
            GPIODirData.Direction = false;
            Boolean state = false;
            // GET_IO_STATUS_FAILED is 2, outside the 0/1 range of real directions, so callers can
            // test for it.
            uint stat = GPIOCTL.GET_IO_STATUS_FAILED;
            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr OutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIODirData));
                if (OutBuffer.Equals(null))
                {
                    return GPIOCTL.GET_IO_STATUS_FAILED;
                }

                Marshal.StructureToPtr(GPIODirData, OutBuffer, false);

                try
                {
                    // The driver reads PinNumber from the buffer and writes the pin's direction
                    // back into the same bytes.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_GET_DIR,
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIODirData),
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIODirData),
                            ref ReturnedLength,
                            IntPtr.Zero);
                    GPIODirData = (GPIO_DIR_DATA)Marshal.PtrToStructure(OutBuffer, typeof(GPIO_DIR_DATA));
                }
                finally
                {
                    Marshal.FreeHGlobal(OutBuffer);
                }
            }

            // An invalid handle also reaches this point with state still false, so it returns the
            // failure code after printing the message.
            if (!state)
            {
                Console.WriteLine("Failed To Get Direction!!");
                return GPIOCTL.GET_IO_STATUS_FAILED;
            }

            // Maps the flag to GPIOCTL codes: false becomes IO_STATUS_OUTPUT (0) and true becomes
            // IO_STATUS_INPUT (1). For example, a reply flag of true returns 1.
            stat = (GPIODirData.Direction == false) ? GPIOCTL.IO_STATUS_OUTPUT : GPIOCTL.IO_STATUS_INPUT;

            return stat;
        }

        /// <summary>
        /// Set one GPIO pin as Input or Output
        /// </summary>
        /// <param name="Index">Pin number</param>
        /// <param name="Dir">Set Direction 0:Output, 1:Input</param>
        /// <returns>Set direction success or not</returns>
        public bool SetDirInOut(UInt32 Index, Boolean Dir)
        {
            GPIO_DIR_DATA GPIODirData = new GPIO_DIR_DATA();
            GPIODirData.PinNumber = Index;
            // True requests input and false requests output, matching the struct's 0 = Output, 1 =
            // Input convention.
            GPIODirData.Direction = Dir;

            Boolean state = false;

            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                // A set request only sends data, so this buffer is used as input only.
                IntPtr InBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIODirData));
                if (InBuffer.Equals(null))
                {
                    return false;
                }

                Marshal.StructureToPtr(GPIODirData, InBuffer, false);

                try
                {
                    // The output pointer is IntPtr.Zero with a length of 0 because the driver
                    // sends nothing back. Success is judged only by the Boolean it returns.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_SET_DIR,
                            InBuffer,
                            (UInt32)Marshal.SizeOf(GPIODirData),
                            IntPtr.Zero,
                            0,
                            ref ReturnedLength,
                            IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(InBuffer);
                }
            }

            // False means either the handle was invalid or the driver rejected the request. No
            // message is printed on either path.
            return state;
        }

        /// <summary>
        /// Get one GPIO pin status
        /// </summary>
        /// <param name="Index">GPIO pin number</param>
        /// <returns>Pin status</returns>
        public uint GetIOStatus(UInt32 Index)
        {
            GPIO_STATUS_DATA GPIOStatusData = new GPIO_STATUS_DATA();
            Boolean state = false;

            // The request names the pin to read. Status is cleared so only the driver's reply sets
            // it.
            GPIOStatusData.PinNumber = Index;
            GPIOStatusData.Status = false;
            uint stat = GPIOCTL.GET_IO_STATUS_FAILED;
            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr OutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOStatusData));
                if (OutBuffer.Equals(null))
                {
                    return GPIOCTL.GET_IO_STATUS_FAILED;
                }

                Marshal.StructureToPtr(GPIOStatusData, OutBuffer, false);

                try
                {
                    // The request goes out and the reply comes back in the same buffer, as in
                    // GetDirInOut.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_GET_STATUS,
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOStatusData),
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOStatusData),
                            ref ReturnedLength,
                            IntPtr.Zero);
                    GPIOStatusData = (GPIO_STATUS_DATA)Marshal.PtrToStructure(OutBuffer, typeof(GPIO_STATUS_DATA));
                }
                finally
                {
                    Marshal.FreeHGlobal(OutBuffer);
                }
            }

            // Like GetDirInOut, an invalid handle and a failed call both end here and return 2.
            if (!state)
            {
                Console.WriteLine("Failed To Get Status!!");
                return GPIOCTL.GET_IO_STATUS_FAILED;
            }

            // True maps to IO_STATUS_HIGH (1) and false to IO_STATUS_LOW (0), so the return is 0,
            // 1, or 2 on failure.
            stat = (GPIOStatusData.Status == true) ? GPIOCTL.IO_STATUS_HIGH : GPIOCTL.IO_STATUS_LOW;
            return stat;
        }

        /// <summary>
        /// Set one GPIO pin status
        /// </summary>
        /// <param name="Index">Pin number</param>
        /// <param name="Status">Status 0:Low, 1:High</param>
        /// <returns>Success or not</returns>
        public bool SetIOStatus(UInt32 Index, Boolean Status)
        {
            GPIO_STATUS_DATA GPIOStatusData = new GPIO_STATUS_DATA();
            GPIOStatusData.PinNumber = Index;
            // True drives the pin high and false drives it low.
            GPIOStatusData.Status = Status;

            Boolean state = false;

            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr InBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOStatusData));
                if (InBuffer.Equals(null))
                {
                    return false;
                }

                Marshal.StructureToPtr(GPIOStatusData, InBuffer, false);

                try
                {
                    // This is input only, with no output buffer, the same pattern as SetDirInOut.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_SET_STATUS,
                            InBuffer,
                            (UInt32)Marshal.SizeOf(GPIOStatusData),
                            IntPtr.Zero,
                            0,
                            ref ReturnedLength,
                            IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(InBuffer);
                }
            }

            // Returns the driver's success flag unchanged, or false if the handle is not open.
            return state;
        }

        /// <summary>
        /// Get all pins' direction (32 pins, 1 bit represents one pin's direction)
        /// </summary>
        /// <returns>32 bits represent all 32 pins' direction</returns>
        public uint GetAllDirInOut()
        {
            // The default instance has a zero mask. Only the driver's reply fills it in.
            GPIO_ALL_DIR_DATA GPIOAllDirData = new GPIO_ALL_DIR_DATA();

            Boolean state = false;

            uint OutDir = 0xFF;
            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr OutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOAllDirData));
                if (OutBuffer.Equals(null))
                {
                    return 0;
                }

                Marshal.StructureToPtr(GPIOAllDirData, OutBuffer, false);

                try
                {
                    // The driver returns every pin's direction at once in the shared buffer.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_GET_ALL_DIR,
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllDirData),
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllDirData),
                            ref ReturnedLength,
                            IntPtr.Zero);
                    GPIOAllDirData = (GPIO_ALL_DIR_DATA)Marshal.PtrToStructure(OutBuffer, typeof(GPIO_ALL_DIR_DATA));
                    OutDir = GPIOAllDirData.Direction;
                }
                finally
                {
                    Marshal.FreeHGlobal(OutBuffer);
                }

                // A failure returns 0, the same value as a mask with every bit clear.
                if (!state)
                {
                    Console.WriteLine("Failed To Get all GPIO status!!");
                    return 0;
                }
            }
            else
                return 0;


            return OutDir;
        }

        /// <summary>
        /// Set all 32 pins' direction together
        /// </summary>
        /// <param name="Dir">Set Direction 0:Output, 1:Input</param>
        /// <returns>Set direction success or not</returns>
        public bool SetAllDirInOut(UInt32 Dir)
        {
            GPIO_ALL_DIR_DATA GPIOAllDirData = new GPIO_ALL_DIR_DATA();
            // The caller's mask goes to the driver unchanged. For example, 0xFF sends the low
            // eight bits set and all others clear.
            GPIOAllDirData.Direction = Dir;

            Boolean state = false;

            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr InBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOAllDirData));
                if (InBuffer.Equals(null))
                {
                    return false;
                }

                Marshal.StructureToPtr(GPIOAllDirData, InBuffer, false);

                try
                {
                    // The set is sent in one call, with no output buffer.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_SET_ALL_DIR,
                            InBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllDirData),
                            IntPtr.Zero,
                            0,
                            ref ReturnedLength,
                            IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(InBuffer);
                }
            }

            return state;
        }

        /// <summary>
        /// Get all GPIO pins' status together (32 pins, 1 bit represents one pin's status)
        /// </summary>
        /// <returns>32 bits of the 32 pins' status</returns>
        public uint GetIOAllStatus()
        {
            // The structure is zeroed before the driver fills in the status bits.
            GPIO_ALL_STATUS_DATA GPIOAllStatusData = new GPIO_ALL_STATUS_DATA();

            Boolean state = false;

            uint OutStatus = 0xFF;
            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr OutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOAllStatusData));
                if (OutBuffer.Equals(null))
                {
                    return 0;
                }

                Marshal.StructureToPtr(GPIOAllStatusData, OutBuffer, false);

                try
                {
                    // The request goes out and the reply comes back through one buffer, as in
                    // GetAllDirInOut.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_GET_ALL_STATUS,
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllStatusData),
                            OutBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllStatusData),
                            ref ReturnedLength,
                            IntPtr.Zero);
                    GPIOAllStatusData = (GPIO_ALL_STATUS_DATA)Marshal.PtrToStructure(OutBuffer, typeof(GPIO_ALL_STATUS_DATA));
                    OutStatus = GPIOAllStatusData.Status;
                }
                finally
                {
                    Marshal.FreeHGlobal(OutBuffer);
                }

                // As with the direction mask, 0 stands for both failure and an all-clear reply.
                if (!state)
                {
                    Console.WriteLine("Failed To Get all GPIO status!!");
                    return 0;
                }
            }
            else
                return 0;


            return OutStatus;
        }

        /// <summary>
        /// Set 32 GPIO pins' status together.
        /// </summary>
        /// <param name="Status">The bits set the pin's status together.</param>
        /// <returns>Success or not</returns>
        public bool SetIOAllStatus(UInt32 Status)
        {
            GPIO_ALL_STATUS_DATA GPIOAllStatusData = new GPIO_ALL_STATUS_DATA();

            // The whole 32-bit value is sent as is. Which bits take effect depends on the driver
            // and on each pin's direction.
            GPIOAllStatusData.Status = Status;

            Boolean state = false;

            if (handle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                uint ReturnedLength = 0;
                IntPtr InBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(GPIOAllStatusData));
                if (InBuffer.Equals(null))
                {
                    return false;
                }

                Marshal.StructureToPtr(GPIOAllStatusData, InBuffer, false);

                try
                {
                    // There is no reply buffer. Only the Boolean result tells whether the driver
                    // accepted the mask.
                    state = DeviceIoControl(base.handle, GPIOCTL.IOCTL_ADVGPIO_SET_ALL_STATUS,
                            InBuffer,
                            (UInt32)Marshal.SizeOf(GPIOAllStatusData),
                            IntPtr.Zero,
                            0,
                            ref ReturnedLength,
                            IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(InBuffer);
                }
            }

            // False also covers an invalid handle, since the driver is never called in that case.
            return state;
        }


    }
}
