/*
 * Read-only list of emulators with a lookup that accepts either a display name or a VMID. The
 * string indexer walks the list once, comparing ignoring case, and throws IndexOutOfRangeException
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorCollection : ReadOnlyCollection<DeviceEmulator>
    {
        internal DeviceEmulatorCollection(List<DeviceEmulator> emulators)
            : base(emulators)
        {
        }

        public DeviceEmulator this[string emulatorNameOrVMID]
        {
            get
            {
                DeviceEmulator emulator = null;
                foreach (DeviceEmulator iterEmulator in this)
                {
                    // Name is tested before VMID for each element, so the first element that
                    // matches either way wins. An earlier element whose VMID matches is returned
                    // ahead of a later element whose name matches.
                    if (0 == string.Compare(iterEmulator.Name, emulatorNameOrVMID, /*ignore case*/true))
                    {
                        emulator = iterEmulator;
                        break;
                    }
                    if (0 == string.Compare(iterEmulator.VMID, emulatorNameOrVMID, true))
                    {
                        emulator = iterEmulator;
                        break;
                    }
                }
                if (null == emulator)
                {
                    throw new IndexOutOfRangeException("No DeviceEmulator exists with the name or VMID:" + emulatorNameOrVMID);
                }
                return emulator;
            }
        }
    }
}
