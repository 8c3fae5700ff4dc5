/*
 * Read-only list of SDKs with a lookup by name that ignores case and returns the first match. When
 * none matches it throws IndexOutOfRangeException. FindEmulator relies on that exception, catching
 * it so that it can try a fallback SDK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorSdkCollection : ReadOnlyCollection<DeviceEmulatorSdk>
    {
        internal DeviceEmulatorSdkCollection(List<DeviceEmulatorSdk> sdks)
            : base(sdks)
        {
        }

        public DeviceEmulatorSdk this[string sdkName]
        {
            get
            {
                DeviceEmulatorSdk sdk = null;
                foreach (DeviceEmulatorSdk iterSdk in this)
                {
                    if (0 == string.Compare(iterSdk.Name, sdkName, /*ignore case*/true))
                    {
                        sdk = iterSdk;
                        break;
                    }
                }
                if (null == sdk)
                {
                    throw new IndexOutOfRangeException("No DeviceEmulatorSdk exists with the name:" + sdkName);
                }
                return sdk;
            }
        }
    }
}
