/*
 * Drives the public manager classes against the stub manager and checks what reaches it. xUnit
 * builds a new ManagerTests for each test, so every test gets its own emulators file, with all
 * four emulators EMU_NOT_RUNNING, and its own capture of standard error. The stub's Log writes one
 * line per call to standard error, so the captured text shows each call, its argument and its
 * target in order. Dispose runs after each test to restore standard error and delete the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager.Tests
{
    /// <summary>
    /// The public classes as a calling program uses them, on the manager's stand-in.
    /// </summary>
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// Built as a field initializer, so DEVICE_EMULATORS points at the file before any test
        /// creates a manager, whose stub constructor reads that variable.
        /// </summary>
        private readonly EmulatorsFile _file = new EmulatorsFile();
        private readonly StringWriter _calls = new StringWriter();
        /// <summary>
        /// Saved before the constructor replaces standard error, so Dispose can put the real writer
        /// back.
        /// </summary>
        private readonly TextWriter _stderr = Console.Error;

        public ManagerTests()
        {
            // The stand-in names each call that reaches it on standard error.
            Console.SetError(this._calls);
        }

        public void Dispose()
        {
            Console.SetError(this._stderr);
            this._file.Dispose();
        }

        [Fact]
        public void BrowseAndFindFollowTheFileIgnoringCase()
        {
            using (DeviceEmulatorManagerEx manager = new DeviceEmulatorManagerEx())
            {
                List<string> seen = new List<string>();
                // The stub's cursors give categories and SDKs in the order they first appear and
                // emulators in file order, so the walk yields rows in the same order as the file
                // lines.
                foreach (DeviceEmulatorCategory category in manager.Categories)
                    foreach (DeviceEmulatorSdk sdk in category.Sdks)
                        foreach (DeviceEmulator emulator in sdk.DeviceEmulators)
                            seen.Add(string.Join("|", category.Name, sdk.Name, emulator.Name, emulator.VMID, emulator.State));
                // TrimEnd drops the final newline so Split gives four rows rather than four plus
                // an empty fifth.
                Assert.Equal(EmulatorsFile.Lines.TrimEnd('\n').Split('\n'), seen);

                // The test expects lookups by name to ignore case: "DATASTORE" finds the category
                // "Datastore".
                DeviceEmulatorSdk pocketPc = manager.Categories["DATASTORE"].Sdks["windows mobile 5.0 pocket pc sdk"];
                Assert.Equal("Pocket PC Device", pocketPc.DeviceEmulators["pocket pc device"].Name);
                // An emulator can also be looked up by its VMID.
                Assert.Equal("Pocket PC Device", pocketPc.DeviceEmulators["{00000000-0000-0000-0000-000000000001}"].Name);
                // The indexers are expected to throw IndexOutOfRangeException for a missing name,
                // while FindDeviceEmulator is expected to return null (see the last assert).
                Assert.Throws<IndexOutOfRangeException>(() => manager.Categories["Nowhere"]);
                Assert.Throws<IndexOutOfRangeException>(() => pocketPc.DeviceEmulators["Nothing"]);
                Assert.Throws<IndexOutOfRangeException>(() => manager.Categories["Datastore"].Sdks["Windows Mobile 6 Professional SDK"]);

                Assert.Equal("{00000000-0000-0000-0000-000000000004}", manager.FindDeviceEmulator("usa windows mobile 5.0 pocket pc r2 emulator").VMID);
                Assert.Equal("Windows Mobile 6 Standard QVGA Emulator", manager.FindDeviceEmulator("{00000000-0000-0000-0000-000000000003}").Name);
                Assert.Null(manager.FindDeviceEmulator("No Such Emulator"));
            }
        }

        [Fact]
        public void DrivingAnEmulatorReachesItWithItsArgumentsAndStateFollows()
        {
            using (DeviceEmulatorManagerEx manager = new DeviceEmulatorManagerEx())
            {
                // The stub moves Pocket PC Device from EMU_NOT_RUNNING to EMU_RUNNING on Connect,
                // to EMU_CRADLED on Cradle, and back to EMU_RUNNING on UnCradle. Reset,
                // BringToFront and ClearSaveState keep the state, and Shutdown gives
                // EMU_NOT_RUNNING from any state.
                DeviceEmulator emulator = manager.FindDeviceEmulator("Pocket PC Device");
                emulator.Connect();
                Assert.Equal(NativeManInt.EMULATOR_STATE.EMU_RUNNING, emulator.State);
                emulator.Cradle();
                Assert.Equal(NativeManInt.EMULATOR_STATE.EMU_CRADLED, emulator.State);
                emulator.Reset(true);
                emulator.Reset(false);
                emulator.BringToFront();
                emulator.ClearSaveState();
                emulator.UnCradle();
                Assert.Equal(NativeManInt.EMULATOR_STATE.EMU_RUNNING, emulator.State);
                emulator.Shutdown(true);
                Assert.Equal(NativeManInt.EMULATOR_STATE.EMU_NOT_RUNNING, emulator.State);
                emulator.SetConfiguration("<DeviceEmulator />");
                Assert.Equal("<DeviceEmulator />", emulator.GetConfiguration());

                // Calls without an argument log an empty string and show as "()". Reset(true) and
                // Shutdown(true) are expected to reach the stub as 1, and Reset(false) as 0.
                string[] calls = { "Connect()", "Cradle()", "Reset(1)", "Reset(0)", "BringToFront()", "ClearSaveState()", "UnCradle()", "Shutdown(1)" };
                string expected = "";
                foreach (string call in calls)
                {
                    expected += "emulator manager: " + call + " Pocket PC Device" + Environment.NewLine;
                }
                Assert.Equal(expected, this._calls.ToString());
                // The stub's Changed rewrites the file on every state change, so the final state
                // is on disk as well as in memory.
                Assert.Equal("EMU_NOT_RUNNING", this._file.StateOf("Pocket PC Device"));
            }
        }

        [Fact]
        public void RefreshRequiredIsRaisedOnTheMonitorThreadUntilRemovedOrDisposed()
        {
            // Not in a using block because the test disposes the manager partway through and
            // checks what happens afterwards.
            DeviceEmulatorManagerEx manager = new DeviceEmulatorManagerEx();
            AutoResetEvent raised = new AutoResetEvent(false);
            Thread monitor = null;
            // The handler records the thread it ran on, so the test can check that the event fired
            // off the test thread and that this thread has ended.
            MethodInvoker handler = () => { monitor = Thread.CurrentThread; raised.Set(); };
            manager.RefreshRequired += handler;

            // Connect changes the state, so the stub's Changed signals the registered wait handle.
            // The test expects the handler to run on another thread within five seconds.
            manager.FindDeviceEmulator("Pocket PC Device").Connect();
            Assert.True(raised.WaitOne(5000));
            Assert.NotEqual(Thread.CurrentThread, monitor);

            File.AppendAllText(this._file.Path, "Datastore|Windows Mobile 6 Standard SDK|Added Emulator|{00000000-0000-0000-0000-000000000005}|EMU_NOT_RUNNING\n");
            // The stub reads the file only in its constructor and in Refresh, so the line just
            // appended is not yet visible.
            Assert.Null(manager.FindDeviceEmulator("Added Emulator"));
            manager.Refresh();
            Assert.True(raised.WaitOne(5000));
            Assert.NotNull(manager.FindDeviceEmulator("Added Emulator"));

            // Removing the only handler is expected to end the monitor thread. Pocket PC Device is
            // EMU_RUNNING here, so Cradle really changes its state, yet no event may arrive within
            // 500 ms.
            manager.RefreshRequired -= handler;
            Assert.False(monitor.IsAlive);
            manager.FindDeviceEmulator("Pocket PC Device").Cradle();
            Assert.False(raised.WaitOne(500));

            // Adding the handler again is expected to start a new monitor, which the handler then
            // records. Dispose is expected to end that thread, and a Refresh after Dispose must
            // not raise the event.
            manager.RefreshRequired += handler;
            manager.Refresh();
            Assert.True(raised.WaitOne(5000));
            manager.Dispose();
            Assert.False(monitor.IsAlive);
            manager.Refresh();
            Assert.False(raised.WaitOne(500));
        }

        [Fact]
        public void ShowManagerUIReachesTheManagerAsOneOrZero()
        {
            using (DeviceEmulatorManagerEx manager = new DeviceEmulatorManagerEx())
            {
                // The booleans are expected to reach the stub as 1 and 0, in call order, with the
                // target "manager".
                manager.ShowManagerUI(true);
                manager.ShowManagerUI(false);
                Assert.Equal("emulator manager: ShowManagerUI(1) manager" + Environment.NewLine
                    + "emulator manager: ShowManagerUI(0) manager" + Environment.NewLine, this._calls.ToString());
            }
        }
    }
}
