/*
 * Command-line entry point that parses a start or reset command and sets the process exit code to
 * the returned DeviceManagerError value. Success exits with 0 and failures exit with negative
 * codes. With no arguments, or with an unknown command, it prints usage and leaves the exit code
 * at 0.
 */
using System;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class Program
    {

        private static void PrintUsage()
        {
            Console.WriteLine("usage start <targetPlatform> <skinID>");
            Console.WriteLine("usage reset <hard|soft> <targetPlatform> <skinID>");
        }

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                PrintUsage();
            }
            else
            {
                // Command words are matched case-sensitively, so "Start" prints usage.
                if (args[0].Equals("start"))
                {
                    String targetPlatform = "";
                    String skinID = "";
                    String emulatorName = "";

                    // With fewer than three arguments, platform and skin stay empty, which makes
                    // StartEmulator use DEFAULT_EMULATOR. The emulator name is read only when
                    // there are exactly four arguments.
                    if (args.Length >= 3)
                    {
                        targetPlatform = args[1];
                        skinID = args[2];

                        if (args.Length == 4)
                        {
                            emulatorName = args[3];
                        }
                    }
                    Environment.ExitCode = (int)DeviceEmulatorStarter.StartEmulator(targetPlatform, skinID, emulatorName);
                }
                else if (args[0].Equals("reset"))
                {
                    String targetPlatform = "";
                    String skinID = "";
                    String emulatorName = "";
                    Boolean softReset = true;

                    if (args.Length >= 4)
                    {
                        // Any word other than "hard" keeps the soft-reset default, so "reset HARD
                        // ..." performs a soft reset.
                        if (args[1].Equals("hard"))
                        {
                            softReset = false;
                        }
                        else if (args[1].Equals("soft"))
                        {
                            softReset = true;
                        }

                        targetPlatform = args[2];
                        skinID = args[3];

                        // Same rule: the emulator name is read only when there are exactly five
                        // arguments.
                        if (args.Length == 5)
                        {
                            emulatorName = args[4];
                        }
                    }
                    Environment.ExitCode = (int)DeviceEmulatorStarter.ResetEmulator(softReset, targetPlatform, skinID, emulatorName);
                }
                else
                {
                    PrintUsage();
                }
            }
        }
    }
}
