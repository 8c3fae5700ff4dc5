using System;
using System.IO;
using Xunit;

// The emulators file and DEVICE_EMULATORS are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager.Tests
{
    /// <summary>
    /// A temporary emulators file for the manager's stand-in, with DEVICE_EMULATORS pointing at it.
    /// </summary>
    public class EmulatorsFile : IDisposable
    {
        public const string Lines =
            "Datastore|Windows Mobile 5.0 Pocket PC SDK|Pocket PC Device|{00000000-0000-0000-0000-000000000001}|EMU_NOT_RUNNING\n" +
            "Datastore|Windows Mobile 5.0 Pocket PC SDK|Windows Mobile 5.0 Pocket PC VGA Emulator|{00000000-0000-0000-0000-000000000002}|EMU_NOT_RUNNING\n" +
            "Datastore|Windows Mobile 6 Standard SDK|Windows Mobile 6 Standard QVGA Emulator|{00000000-0000-0000-0000-000000000003}|EMU_NOT_RUNNING\n" +
            "Devices|Windows Mobile 5.0 Pocket PC SDK|USA Windows Mobile 5.0 Pocket PC R2 Emulator|{00000000-0000-0000-0000-000000000004}|EMU_NOT_RUNNING\n";

        public readonly string Path = System.IO.Path.GetTempFileName();

        public EmulatorsFile(string lines = Lines)
        {
            File.WriteAllText(this.Path, lines);
            Environment.SetEnvironmentVariable("DEVICE_EMULATORS", this.Path);
        }

        /// <summary>
        /// The state written in the file for the emulator of that name.
        /// </summary>
        public string StateOf(string emulatorName)
        {
            foreach (string line in File.ReadAllLines(this.Path))
            {
                string[] fields = line.Split('|');
                if (fields[2] == emulatorName)
                {
                    return fields[4];
                }
            }
            return null;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DEVICE_EMULATORS", null);
            File.Delete(this.Path);
        }
    }
}
