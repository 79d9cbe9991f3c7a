using System;
using System.Runtime.InteropServices;

namespace Advantech.Win32.Driver
{
    /// <summary>
    /// Holds one device handle; derived classes send their DeviceIoControl requests on it.
    /// </summary>
    public class CommFunction
    {
        const UInt32 GENERIC_READ = 0x80000000;
        const UInt32 GENERIC_WRITE = 0x40000000;
        const UInt32 OPEN_EXISTING = 3;

        public IntPtr handle = (IntPtr)(-1);   //INVALID_HANDLE_VALUE until a device is open

        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode,
            IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        static extern Boolean CloseHandle(IntPtr hObject);

        [DllImport("kernel32", SetLastError = true)]
        protected static extern Boolean DeviceIoControl(IntPtr hDevice, UInt32 dwIoControlCode,
            IntPtr lpInBuffer, UInt32 nInBufferSize, IntPtr lpOutBuffer, UInt32 nOutBufferSize,
            ref UInt32 lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Open the device; handle stays INVALID_HANDLE_VALUE when there is no such device
        /// </summary>
        /// <param name="DeviceName">Device path, such as \\.\AdvGPIODev</param>
        public void OpenDevice(string DeviceName)
        {
            // Share mode 0 opens the device exclusively, so a second open while this handle is
            // live fails and leaves handle at -1.
            handle = CreateFile(DeviceName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Close the device
        /// </summary>
        public void CloseDevice()
        {
            CloseHandle(handle);
            // Reset so the object again reads as having no open device.
            handle = (IntPtr)(-1);
        }
    }
}
