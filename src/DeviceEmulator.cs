/*
 * Wraps one native emulator handle taken from an SDK's VMID enumerator and passes each call
 * straight through to it. The wrapper keeps no state of its own beyond that handle. Name, State
 * and VMID are therefore read from the native object on every access and show its current
 * condition.
 */
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulator
    {
        /// <summary>
        /// The handle comes from whatever position the SDK's enumerator is at when this runs, so
        /// DeviceEmulatorSdk must create each wrapper before it advances the enumerator.
        /// </summary>
        internal DeviceEmulator(DeviceEmulatorSdk sdk)
        {
            this._nativeDeviceEmulatorManagerVMID = sdk.NativeEnumVMIDs.GetVMID();
        }

        internal NativeManInt.IDeviceEmulatorManagerVMID NativeDeviceEmulatorManagerVMID
        {
            get { return this._nativeDeviceEmulatorManagerVMID; }
        }

        public void BringToFront()
        {
            this._nativeDeviceEmulatorManagerVMID.BringToFront();
        }

        public void ClearSaveState()
        {
            this._nativeDeviceEmulatorManagerVMID.ClearSaveState();
        }

        public void Connect()
        {
            this._nativeDeviceEmulatorManagerVMID.Connect();
        }

        public void Cradle()
        {
            this._nativeDeviceEmulatorManagerVMID.Cradle();
        }

        public string GetConfiguration()
        {
            return this._nativeDeviceEmulatorManagerVMID.GetConfiguration();
        }

        public string Name
        {
            get
            {
                return this._nativeDeviceEmulatorManagerVMID.Name;
            }
        }

        public void Reset(bool softReset)
        {
            // The native interface takes an integer flag, so true becomes 1 and false becomes 0.
            // Shutdown and the manager's ShowManagerUI map their flags the same way.
            this._nativeDeviceEmulatorManagerVMID.Reset(softReset ? 1 : 0);
        }

        public void SetConfiguration(string configurationXmlAsString)
        {
            this._nativeDeviceEmulatorManagerVMID.SetConfiguration(configurationXmlAsString);
        }

        public void Shutdown(bool saveState)
        {
            this._nativeDeviceEmulatorManagerVMID.Shutdown(saveState ? 1 : 0);
        }

        public NativeManInt.EMULATOR_STATE State
        {
            get
            {
                return this._nativeDeviceEmulatorManagerVMID.State;
            }
        }

        public void UnCradle()
        {
            this._nativeDeviceEmulatorManagerVMID.UnCradle();
        }

        public string VMID
        {
            get
            {
                return this._nativeDeviceEmulatorManagerVMID.VMID;
            }
        }

        /// <summary>
        /// Returns the native name, so the object shows by name in lists and string output.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        private NativeManInt.IDeviceEmulatorManagerVMID _nativeDeviceEmulatorManagerVMID;
    }
}
