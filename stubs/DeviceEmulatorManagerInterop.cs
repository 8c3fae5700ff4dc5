// Stand-in for the device emulator manager's COM interop (Microsoft.DeviceEmulatorManager.Interop).
// The real manager is a Windows host program reached through COM; this stand-in holds only the
// members that the program calls. Its emulators come from the text file named by the environment
// variable DEVICE_EMULATORS, one a line: category|sdk|name|vmid|state (state as an EMULATOR_STATE
// name). Every state change is written back to that file at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.DeviceEmulatorManager.Interop
{
    public enum EMULATOR_STATE
    {
        EMU_NOT_RUNNING,
        EMU_RUNNING,
        EMU_CRADLED
    }

    public interface IDeviceEmulatorManager
    {
        string Name { get; }
        IEnumManagerSDKs EnumerateSDKs();
        void Reset();
        void MoveNext();
        void Refresh();
        void ShowManagerUI(int fShow);
        void RegisterRefreshEvent(string eventName);
        void UnRegisterRefreshEvent();
    }

    public interface IEnumManagerSDKs
    {
        string Name { get; }
        IEnumVMIDs EnumerateVMIDs();
        void Reset();
        void MoveNext();
    }

    public interface IEnumVMIDs
    {
        IDeviceEmulatorManagerVMID GetVMID();
        void Reset();
        void MoveNext();
    }

    public interface IDeviceEmulatorManagerVMID
    {
        string Name { get; }
        string VMID { get; }
        EMULATOR_STATE State { get; }
        void Connect();
        void Cradle();
        void UnCradle();
        void Reset(int fSoft);
        void Shutdown(int fSaveState);
        void BringToFront();
        void ClearSaveState();
        string GetConfiguration();
        void SetConfiguration(string configuration);
    }

    /// <summary>
    /// The manager is itself the cursor over the categories, in the order they first appear.
    /// </summary>
    public class DeviceEmulatorManagerClass : IDeviceEmulatorManager
    {
        public DeviceEmulatorManagerClass()
        {
            this._path = Environment.GetEnvironmentVariable("DEVICE_EMULATORS");
            if (String.IsNullOrEmpty(this._path) || !File.Exists(this._path))
            {
                throw new COMException("The device emulator manager is not registered", REGDB_E_CLASSNOTREG);
            }
            this.Load();
        }

        public string Name
        {
            get { return this._categories.Current; }
        }

        public IEnumManagerSDKs EnumerateSDKs()
        {
            return new EnumManagerSDKs(this, this._categories.Current);
        }

        public void Reset()
        {
            this._categories.Reset();
        }

        public void MoveNext()
        {
            this._categories.MoveNext();
        }

        public void Refresh()
        {
            this.Load();
            this.SignalRefresh();
        }

        /// <summary>
        /// This stub only writes a log line with fShow and shows or hides no window, unlike the
        /// real manager, where ShowManagerUI shows or hides the Device Emulator Manager window.
        /// </summary>
        public void ShowManagerUI(int fShow)
        {
            Log("ShowManagerUI", fShow, "manager");
        }

        public void RegisterRefreshEvent(string eventName)
        {
            this._refreshEventName = eventName;
        }

        public void UnRegisterRefreshEvent()
        {
            this._refreshEventName = null;
        }

        internal List<DeviceEmulatorManagerVMID> Emulators
        {
            get { return this._emulators; }
        }

        internal Dictionary<string, string> Configurations
        {
            get { return this._configurations; }
        }

        internal static void Log(string call, object argument, string target)
        {
            Console.Error.WriteLine("emulator manager: {0}({1}) {2}", call, argument, target);
        }

        internal static COMException EndOfData()
        {
            return new COMException("No more data is available", END_OF_DATA);
        }

        /// <summary>
        /// Writes every emulator back to the file and tells the registered event.
        /// </summary>
        internal void Changed()
        {
            List<string> lines = new List<string>();
            foreach (DeviceEmulatorManagerVMID emulator in this._emulators)
            {
                lines.Add(String.Join("|", emulator.Category, emulator.Sdk, emulator.Name, emulator.VMID, emulator.State.ToString()));
            }
            File.WriteAllLines(this._path, lines);
            this.SignalRefresh();
        }

        private void SignalRefresh()
        {
            string eventName = this._refreshEventName;
            if (eventName != null)
            {
                using (EventWaitHandle refreshEvent = EventWaitHandle.OpenExisting(eventName))
                {
                    refreshEvent.Set();
                }
            }
        }

        private void Load()
        {
            List<DeviceEmulatorManagerVMID> emulators = new List<DeviceEmulatorManagerVMID>();
            List<string> categories = new List<string>();
            foreach (string line in File.ReadAllLines(this._path))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split('|');
                EMULATOR_STATE state = (EMULATOR_STATE)Enum.Parse(typeof(EMULATOR_STATE), fields[4].Trim());
                emulators.Add(new DeviceEmulatorManagerVMID(this, fields[0], fields[1], fields[2], fields[3], state));
                if (!categories.Contains(fields[0]))
                {
                    categories.Add(fields[0]);
                }
            }
            this._emulators = emulators;
            this._categories = new Cursor<string>(categories);
        }

        private const int END_OF_DATA = unchecked((int)0x80070103);
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        private string _path;
        private List<DeviceEmulatorManagerVMID> _emulators;
        private Cursor<string> _categories;
        private Dictionary<string, string> _configurations = new Dictionary<string, string>();
        private volatile string _refreshEventName;
    }

    /// <summary>
    /// Reset goes to the first entry, MoveNext to the next; reading or moving past the last
    /// throws END_OF_DATA.
    /// </summary>
    internal class Cursor<T>
    {
        internal Cursor(List<T> items)
        {
            this._items = items;
        }

        internal T Current
        {
            get
            {
                if (this._index >= this._items.Count)
                {
                    throw DeviceEmulatorManagerClass.EndOfData();
                }
                return this._items[this._index];
            }
        }

        internal void Reset()
        {
            this._index = 0;
        }

        internal void MoveNext()
        {
            if (this._index + 1 >= this._items.Count)
            {
                throw DeviceEmulatorManagerClass.EndOfData();
            }
            this._index++;
        }

        private List<T> _items;
        private int _index = 0;
    }

    internal class EnumManagerSDKs : IEnumManagerSDKs
    {
        internal EnumManagerSDKs(DeviceEmulatorManagerClass manager, string category)
        {
            this._manager = manager;
            this._category = category;
            List<string> sdks = new List<string>();
            foreach (DeviceEmulatorManagerVMID emulator in manager.Emulators)
            {
                if (emulator.Category == category && !sdks.Contains(emulator.Sdk))
                {
                    sdks.Add(emulator.Sdk);
                }
            }
            this._sdks = new Cursor<string>(sdks);
        }

        public string Name
        {
            get { return this._sdks.Current; }
        }

        public IEnumVMIDs EnumerateVMIDs()
        {
            string sdk = this._sdks.Current;
            List<IDeviceEmulatorManagerVMID> emulators = new List<IDeviceEmulatorManagerVMID>();
            foreach (DeviceEmulatorManagerVMID emulator in this._manager.Emulators)
            {
                if (emulator.Category == this._category && emulator.Sdk == sdk)
                {
                    emulators.Add(emulator);
                }
            }
            return new EnumVMIDs(emulators);
        }

        public void Reset()
        {
            this._sdks.Reset();
        }

        public void MoveNext()
        {
            this._sdks.MoveNext();
        }

        private DeviceEmulatorManagerClass _manager;
        private string _category;
        private Cursor<string> _sdks;
    }

    internal class EnumVMIDs : IEnumVMIDs
    {
        internal EnumVMIDs(List<IDeviceEmulatorManagerVMID> emulators)
        {
            this._emulators = new Cursor<IDeviceEmulatorManagerVMID>(emulators);
        }

        public IDeviceEmulatorManagerVMID GetVMID()
        {
            return this._emulators.Current;
        }

        public void Reset()
        {
            this._emulators.Reset();
        }

        public void MoveNext()
        {
            this._emulators.MoveNext();
        }

        private Cursor<IDeviceEmulatorManagerVMID> _emulators;
    }

    /// <summary>
    /// One emulator: Connect, Cradle, UnCradle and Shutdown move its state; a call that does not
    /// fit the state changes nothing.
    /// </summary>
    internal class DeviceEmulatorManagerVMID : IDeviceEmulatorManagerVMID
    {
        internal DeviceEmulatorManagerVMID(DeviceEmulatorManagerClass manager,
            string category, string sdk, string name, string vmid, EMULATOR_STATE state)
        {
            this._manager = manager;
            this.Category = category;
            this.Sdk = sdk;
            this._name = name;
            this._vmid = vmid;
            this._state = state;
        }

        internal readonly string Category;
        internal readonly string Sdk;

        public string Name
        {
            get { return this._name; }
        }

        public string VMID
        {
            get { return this._vmid; }
        }

        public EMULATOR_STATE State
        {
            get { return this._state; }
        }

        public void Connect()
        {
            this.Act("Connect", "", EMULATOR_STATE.EMU_NOT_RUNNING, EMULATOR_STATE.EMU_RUNNING);
        }

        public void Cradle()
        {
            this.Act("Cradle", "", EMULATOR_STATE.EMU_RUNNING, EMULATOR_STATE.EMU_CRADLED);
        }

        public void UnCradle()
        {
            this.Act("UnCradle", "", EMULATOR_STATE.EMU_CRADLED, EMULATOR_STATE.EMU_RUNNING);
        }

        /// <summary>
        /// Reset, BringToFront and ClearSaveState only log here and leave the emulator as it was,
        /// whereas the real manager resets the emulator, brings its window to the front, or
        /// discards its saved state.
        /// </summary>
        public void Reset(int fSoft)
        {
            this.Act("Reset", fSoft, this._state, this._state);
        }

        public void Shutdown(int fSaveState)
        {
            // fSaveState is only logged and no state is saved, unlike the real Shutdown, which
            // saves the emulator's state before closing it when the flag is nonzero.
            this.Act("Shutdown", fSaveState, this._state, EMULATOR_STATE.EMU_NOT_RUNNING);
        }

        public void BringToFront()
        {
            this.Act("BringToFront", "", this._state, this._state);
        }

        public void ClearSaveState()
        {
            this.Act("ClearSaveState", "", this._state, this._state);
        }

        public string GetConfiguration()
        {
            string configuration;
            // Configurations are held in a dictionary on this manager object, so they are never
            // written to the emulators file and are lost with the object, unlike the real manager,
            // which reads and writes the emulator's own configuration.
            return this._manager.Configurations.TryGetValue(this._vmid, out configuration) ? configuration : "";
        }

        public void SetConfiguration(string configuration)
        {
            this._manager.Configurations[this._vmid] = configuration;
        }

        private void Act(string call, object argument, EMULATOR_STATE from, EMULATOR_STATE to)
        {
            DeviceEmulatorManagerClass.Log(call, argument, this._name);
            if (this._state == from && from != to)
            {
                this._state = to;
                this._manager.Changed();
            }
        }

        private DeviceEmulatorManagerClass _manager;
        private string _name;
        private string _vmid;
        private volatile EMULATOR_STATE _state;
    }
}
