/*
 * Drives the built GPIOExample program end to end. Run starts it with dotnet, writes a whole
 * script of menu answers to its standard input, then collects all output and the exit code.
 * LastScreen cuts the output at the last banner, so assertions see only the most recent menu
 * screen. Count tallies how often a prompt was printed, which shows how many answers were refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GPIOExample.Tests
{
    // Each job through the built GPIOExample, started as its own process on the device stand-in.
    public class ProgramTests
    {
        /// <summary>
        /// Printed at the top of each menu screen; used to find and count screens.
        /// </summary>
        const string Banner = "**                 GPIO demo                **";

        /// <summary>
        /// When device is given it goes in the GPIO_DEVICE environment variable; null leaves that
        /// variable unset.
        /// </summary>
        static (string Output, int ExitCode) Run(string input, string device = null)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GPIOExample.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (device != null)
                start.Environment["GPIO_DEVICE"] = device;
            using var process = Process.Start(start);
            process.StandardInput.Write(input);
            // Closing standard input ends the script, so reads past it see end of stream instead
            // of waiting.
            process.StandardInput.Close();
            // Reading starts before the wait so a full output pipe cannot stall the child while
            // the test waits for it to exit.
            var output = process.StandardOutput.ReadToEndAsync();
            // After 20 seconds the process is killed and the output gathered so far goes into the
            // exception message.
            if (!process.WaitForExit(20000))
            {
                process.Kill();
                throw new TimeoutException("GPIOExample did not end; output:\n" + output.Result);
            }
            return (output.Result, process.ExitCode);
        }

        /// <summary>
        /// Substring throws if the banner never appears, since LastIndexOf then returns -1.
        /// </summary>
        static string LastScreen(string output) => output.Substring(output.LastIndexOf(Banner));

        /// <summary>
        /// Split yields one more piece than there are matches; "a,b,c" split on "," gives 3 pieces,
        /// so 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void Start_OpensTheDeviceOrItsFallback_ElseSaysTheDriverIsMissing()
        {
            // The default device and the AdvEcGpio path both reach the pin screen; any other path
            // prints the missing-driver message, shows no menu and still exits with 0.
            Assert.Contains("GPIO: Pin 0", Run("0\n").Output);
            Assert.Contains("GPIO: Pin 0", Run("0\n", "\\\\.\\AdvEcGpio").Output);

            var (output, exitCode) = Run("\n", "\\\\.\\Other");
            Assert.Contains("The driver not exist", output);
            Assert.DoesNotContain(Banner, output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void SelectPin_ShowsTheNewPinsValues_AndAsksAgainForABadPin()
        {
            // pin 0 becomes an output at level 1; pin 5 keeps its start values
            var screen = Run("2\n0\n3\n1\n1\n8\nx\n5\n0\n").Output;

            // The prompt shows three times because 8 and x are refused before 5 is taken.
            Assert.Equal(3, Count(screen, "Pin Number (0 ~ 7): "));
            var last = LastScreen(screen);
            Assert.Contains("GPIO: Pin 5", last);
            Assert.Contains("Direction : 1", last);
            Assert.Contains("Level     : 0", last);
        }

        [Fact]
        public void SetDirection_IsReadBack_AndAsksAgainForAValueOtherThan0Or1()
        {
            var output = Run("1\n3\n2\n5\n0\n5\n\n0\n").Output;

            // 5 is refused before 0 is taken, so the prompt shows twice; in 0xF7 only bit 3 is
            // clear, matching pin 3 set to 0.
            Assert.Equal(2, Count(output, "Set Value (0 or 1): "));
            Assert.Contains("All Pins' Directions: 0xF7", output);
            Assert.Contains("Direction : 0", LastScreen(output));
        }

        [Fact]
        public void SetLevel_IsReadBack()
        {
            var output = Run("1\n2\n3\n1\n7\n\n0\n").Output;

            // In 0x4 only bit 2 is set, matching pin 2 set to level 1.
            Assert.Contains("All Pins' Status: 0x4", output);
            Assert.Contains("Level     : 1", LastScreen(output));
        }

        [Fact]
        public void Refresh_ShowsThePinsValuesFromTheDevice()
        {
            // Option 4 then 0 exits, so the last screen holds the values that were read back for
            // pin 0.
            var last = LastScreen(Run("4\n0\n").Output);

            Assert.Contains("Direction : 1", last);
            Assert.Contains("Level     : 0", last);
        }

        [Fact]
        public void SetAllDirections_TakesTheHexPrefix_AndAsksAgainForInputThatIsNotHex()
        {
            var output = Run("6\nzz\n0x5A\n5\n\n0\n").Output;

            // zz is refused and 0x5A taken, so the prompt shows twice; bit 0 of 0x5A is clear, so
            // pin 0 shows direction 0.
            Assert.Equal(2, Count(output, "Set Value (0x0 or 0xFF): "));
            Assert.Contains("All Pins' Directions: 0x5A", output);
            Assert.Contains("Direction : 0", LastScreen(output));
        }

        [Fact]
        public void SetAllStatus_IsReadBack_WithOrWithoutTheHexPrefix()
        {
            var output = Run("8\nA5\n7\n\n8\n0X3D\n7\n\n0\n").Output;

            // A5 with no prefix and 0X3D with an uppercase prefix both parse; bit 0 of 0x3D is
            // set, so pin 0 shows level 1.
            Assert.Contains("All Pins' Status: 0xA5", output);
            Assert.Contains("All Pins' Status: 0x3D", output);
            Assert.Contains("Level     : 1", LastScreen(output));
        }

        [Fact]
        public void UnknownChoice_SaysSoAndShowsTheMenuAgain_Then0Ends()
        {
            var (output, exitCode) = Run("9\n\n0\n");

            Assert.Contains("Unknown choice", output);
            // The banner shows twice, once for the first menu and once when it is shown again
            // after the unknown choice.
            Assert.Equal(2, Count(output, Banner));
            Assert.Equal(0, exitCode);
        }
    }
}
