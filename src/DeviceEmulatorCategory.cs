/*
 * Represents one category reported by the native emulator manager and lists its SDKs on demand.
 * The constructor captures the category name and an SDK enumerator from the manager's current
 * enumeration position. Sdks builds its list once by walking that enumerator and creating one
 * DeviceEmulatorSdk per position.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorCategory
    {
        internal DeviceEmulatorCategory(DeviceEmulatorManagerEx mgr)
        {
            this._name = mgr.NativeDeviceEmulatorManager.Name;
            this._nativeEnumManagerSDKs = mgr.NativeDeviceEmulatorManager.EnumerateSDKs();
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        internal NativeManInt.IEnumManagerSDKs NativeEnumManagerSDKs
        {
            get { return this._nativeEnumManagerSDKs; }
        }

        public override string ToString()
        {
            return this._name;
        }

        public DeviceEmulatorSdkCollection Sdks
        {
            get
            {
                if (null == this._sdks)
                {
                    // Built on first access and cached for the life of this object. A manager
                    // Refresh discards the categories, and the new category objects rebuild their
                    // own lists.
                    this._sdks = new DeviceEmulatorSdkCollection(this.BuildSdkList());
                }
                return this._sdks;
            }
        }

        private List<DeviceEmulatorSdk> BuildSdkList()
        {
            List<DeviceEmulatorSdk> deviceSdkList = new List<DeviceEmulatorSdk>();
            try
            {
                this._nativeEnumManagerSDKs.Reset();
                while (true)
                {
                    // Each DeviceEmulatorSdk reads the enumerator's current entry, so it must be
                    // added before MoveNext advances. The loop ends only when a native call
                    // throws.
                    deviceSdkList.Add(new DeviceEmulatorSdk(this));
                    this._nativeEnumManagerSDKs.MoveNext();
                }
            }
            catch (COMException cex)
            {
                // END_OF_DATA or the other listed code ends the walk normally and returns the SDKs
                // gathered so far; any other COM error propagates.
                if ((cex.ErrorCode != END_OF_DATA)
                    && (cex.ErrorCode != unchecked((int)0x80043000)))
                {
                    // only expected errors to exit; else rethrow
                    throw cex;
                }
            }
            return deviceSdkList;
        }

        private string _name;
        private NativeManInt.IEnumManagerSDKs _nativeEnumManagerSDKs;
        private DeviceEmulatorSdkCollection _sdks = null;
        private const int END_OF_DATA = unchecked((int)0x80070103);
    }
}
