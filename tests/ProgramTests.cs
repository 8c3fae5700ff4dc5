/*
 * Runs the built DeviceEmulatorStarter.exe under mono as a child process, with DEVICE_EMULATORS
 * set to a fresh emulators file. Run returns the process exit code as a DeviceManagerError and
 * keeps the child's standard output and standard error. Standard error holds the stub's log line
 * for each manager call. The tests check the exit code, the captured text and the emulator states
 * that the child wrote back to the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Error = Sybase.UnwiredPlatform.DeviceEmulatorManager.DeviceEmulatorStarter.DeviceManagerError;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager.Tests
{
    /// <summary>
    /// The start and reset commands, run through the built program as its users run it.
    /// </summary>
    public class ProgramTests
    {
        private string _output;
        private string _errors;

        /// <summary>
        /// Runs the program under Mono; the exit code comes back as the signed DeviceManagerError.
        /// </summary>
        private Error Run(string emulatorsPath, params string[] args)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceEmulatorStarter.exe");
            // Each argument is wrapped in double quotes, so names with spaces, such as "Windows
            // Mobile 5.0 Pocket PC", reach the program as one argument.
            string arguments = "\"" + program + "\"";
            foreach (string arg in args)
            {
                arguments += " \"" + arg + "\"";
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // The variable is set only in the child's environment, so a test can point it at a
            // path that does not exist.
            info.EnvironmentVariables["DEVICE_EMULATORS"] = emulatorsPath;
            using (Process process = Process.Start(info))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so the child does not block when one pipe's buffer fills while the other is
                // being read.
                var errors = process.StandardError.ReadToEndAsync();
                this._output = process.StandardOutput.ReadToEnd();
                this._errors = errors.Result;
                process.WaitForExit();
                // The exit code is read back as a signed byte. For example, exit code 255 becomes
                // (sbyte)-1, so negative DeviceManagerError values round-trip.
                return (Error)unchecked((sbyte)process.ExitCode);
            }
        }

        [Theory]
        // platform and skin: the emulator that EMULATOR_TABLE names
        [InlineData("Windows Mobile 5.0 Pocket PC VGA Emulator", "start", "Windows Mobile 5.0 Pocket PC", "pocketpcsp480640")]
        // an emulator name as the fourth argument wins over the table
        [InlineData("Pocket PC Device", "start", "Windows Mobile 5.0 Pocket PC", "pocketpcsp480640", "Pocket PC Device")]
        // Windows Mobile 6 SDK absent: its 5.0 SDK, first emulator whose name holds "Emulator"
        [InlineData("Windows Mobile 5.0 Pocket PC VGA Emulator", "start", "Windows Mobile 6 Professional", "pocketpcsp480640")]
        // no platform and skin: the default emulator, found in any category
        [InlineData("USA Windows Mobile 5.0 Pocket PC R2 Emulator", "start")]
        public void StartCradlesTheEmulatorFoundAndLeavesTheOthers(string expected, params string[] command)
        {
            using (EmulatorsFile file = new EmulatorsFile())
            {
                Assert.Equal(Error.Success, this.Run(file.Path, command));
                foreach (string line in File.ReadAllLines(file.Path))
                {
                    string[] fields = line.Split('|');
                    // Exactly one emulator may end up cradled: the expected one. Every other line
                    // must still read EMU_NOT_RUNNING.
                    Assert.Equal(fields[2] == expected ? "EMU_CRADLED" : "EMU_NOT_RUNNING", fields[4]);
                }
            }
        }

        [Fact]
        public void ResetHardRecradlesACradledEmulatorAndSkipsOneNotCradled()
        {
            string vga = "Windows Mobile 5.0 Pocket PC VGA Emulator";
            // Only the emulator whose VMID ends in 000002, the VGA emulator, starts cradled.
            using (EmulatorsFile file = new EmulatorsFile(EmulatorsFile.Lines.Replace("000002}|EMU_NOT_RUNNING", "000002}|EMU_CRADLED")))
            {
                Assert.Equal(Error.Success, this.Run(file.Path, "reset", "hard", "Windows Mobile 5.0 Pocket PC", "pocketpcsp480640"));
                // "hard" is expected to reach the stub as Reset(0), that is, with fSoft equal to
                // zero.
                Assert.Contains("Reset(0) " + vga, this._errors);
                Assert.Equal("EMU_CRADLED", file.StateOf(vga));

                // Run overwrites _errors, so the DoesNotContain below checks only this second run,
                // in which the Windows Mobile 6 Standard emulator is not cradled.
                Assert.Equal(Error.NoAction, this.Run(file.Path, "reset", "soft", "Windows Mobile 6 Standard", "pocketpcsp240320"));
                Assert.DoesNotContain("Reset(", this._errors);
                Assert.Equal("EMU_NOT_RUNNING", file.StateOf("Windows Mobile 6 Standard QVGA Emulator"));
            }
        }

        [Theory]
        [InlineData]
        [InlineData("stop")]
        public void NoArgumentsOrAnUnknownCommandPrintTheUsage(params string[] args)
        {
            using (EmulatorsFile file = new EmulatorsFile())
            {
                // Printing the usage still ends with Success.
                Assert.Equal(Error.Success, this.Run(file.Path, args));
                Assert.Contains("usage start <targetPlatform> <skinID>", this._output);
                Assert.Contains("usage reset <hard|soft> <targetPlatform> <skinID>", this._output);
            }
        }

        [Fact]
        public void WithoutAnEmulatorsFileTheManagerCannotBeFound()
        {
            // With no file at that path, the stub constructor throws a COMException with
            // REGDB_E_CLASSNOTREG, which the program is expected to report as
            // CannotFindDeviceManager.
            Assert.Equal(Error.CannotFindDeviceManager, this.Run(Path.Combine(Path.GetTempPath(), "no-such-emulators.txt"), "start"));
        }
    }
}
