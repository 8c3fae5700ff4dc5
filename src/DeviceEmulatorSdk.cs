/*
 * Represents one SDK within a category and lists its emulators on demand. The constructor captures
 * the SDK name and a VMID enumerator from the category's current SDK position. DeviceEmulators
 * walks that enumerator once, creates a DeviceEmulator per position and caches the resulting
 * collection.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorSdk
    {
        internal DeviceEmulatorSdk(DeviceEmulatorCategory category)
        {
            this._name = category.NativeEnumManagerSDKs.Name;
            this._nativeEnumVMIDs = category.NativeEnumManagerSDKs.EnumerateVMIDs();
        }

        internal NativeManInt.IEnumVMIDs NativeEnumVMIDs
        {
            get { return this._nativeEnumVMIDs; }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public override string ToString()
        {
            return this._name;
        }

        public DeviceEmulatorCollection DeviceEmulators
        {
            get
            {
                if (this._deviceEmulators == null)
                {
                    this._deviceEmulators = new DeviceEmulatorCollection(this.BuildDeviceEmulatorList());
                }
                return this._deviceEmulators;
            }
        }

        private List<DeviceEmulator> BuildDeviceEmulatorList()
        {
            List<DeviceEmulator> deviceEmulatorList = new List<DeviceEmulator>();
            // Reset sits outside the try, so any COM error it raises propagates instead of being
            // treated as an empty list.
            this._nativeEnumVMIDs.Reset();
            try
            {
                while (true)
                {
                    // The emulator must be created before MoveNext, because it takes the
                    // enumerator's current entry.
                    deviceEmulatorList.Add(new DeviceEmulator(this));
                    this._nativeEnumVMIDs.MoveNext();
                }
            }
            catch (COMException cex)
            {
                // END_OF_DATA and the two other listed codes end the walk and return what was
                // gathered; every other COM error is rethrown.
                if ((cex.ErrorCode != END_OF_DATA)
                    && (cex.ErrorCode != unchecked((int)0x80043003))
                    && (cex.ErrorCode != unchecked((int)0x80043002)))
                {
                    // only expected errors to exit; else rethrow
                    throw cex;
                }
            }
            return deviceEmulatorList;
        }

        private NativeManInt.IEnumVMIDs _nativeEnumVMIDs;
        private string _name;
        private DeviceEmulatorCollection _deviceEmulators = null;
        private const int END_OF_DATA = unchecked((int)0x80070103);
    }
}
