/*
 * Checks that GPIO reports failure for every request made before a device is opened, and for
 * one-pin requests at an index equal to the pin count. Failed reads give 2 or 0 and failed writes
 * give false. The second test captures console output to check which calls print a message and in
 * what order.
 */
using System;
using System.IO;
using Advantech.Win32.Driver;
using Xunit;

namespace GPIOExample.Tests
{
    // The error paths of GPIO, in-process on the device stand-in.
    public class GPIOTests
    {
        /// <summary>
        /// Value GetDirInOut and GetIOStatus are expected to return when a request fails.
        /// </summary>
        const uint GET_IO_STATUS_FAILED = 2;

        [Fact]
        public void EveryRequest_BeforeOpenDevice_Fails()
        {
            // OpenDevice is not called, so every request below runs with no open device.
            var drv = new GPIO();

            Assert.Equal(0u, drv.GetGPIOCount());
            Assert.Equal(GET_IO_STATUS_FAILED, drv.GetDirInOut(0));
            Assert.False(drv.SetDirInOut(0, true));
            Assert.Equal(GET_IO_STATUS_FAILED, drv.GetIOStatus(0));
            Assert.False(drv.SetIOStatus(0, true));
            Assert.Equal(0u, drv.GetAllDirInOut());
            Assert.False(drv.SetAllDirInOut(0));
            Assert.Equal(0u, drv.GetIOAllStatus());
            Assert.False(drv.SetIOAllStatus(0));
        }

        [Fact]
        public void OnePinRequests_PastTheLastPin_Fail()
        {
            var drv = new GPIO();
            drv.OpenDevice("\\\\.\\AdvGPIODev");
            // Pins are numbered from 0, so the count is the first index past the last pin; a count
            // of 8 gives pin 8.
            var pin = drv.GetGPIOCount();
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(GET_IO_STATUS_FAILED, drv.GetDirInOut(pin));
                Assert.Equal(GET_IO_STATUS_FAILED, drv.GetIOStatus(pin));
                Assert.False(drv.SetDirInOut(pin, true));
                Assert.False(drv.SetIOStatus(pin, true));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the console redirected
                // for later tests.
                Console.SetOut(console);
                drv.CloseDevice();
            }
            // Only the two get calls print a message, in call order; both set calls fail without
            // printing.
            Assert.Equal("Failed To Get Direction!!" + Environment.NewLine + "Failed To Get Status!!" + Environment.NewLine, output.ToString());
        }
    }
}
