/*
 * Holds emulator and platform settings plus an error code for the native emulator manager.
 * StartDeviceManager creates the native manager and records either Success or
 * CannotFindDeviceManager. StartEmulator only normalises and stores the two names, then returns
 * whatever error code is current.
 */
using System;

namespace Sybase.UnwiredPlatform.WindowsMobile
{
    enum DeviceManagerError
    {
        Success = 0,
        NoAction = -1,
        /// <summary>
        /// Three codes only; DeviceEmulatorStarter.DeviceManagerError is a separate enum that adds
        /// connect and cradle failures.
        /// </summary>
        CannotFindDeviceManager = -2
    };


    class DeviceEmulatorManager
    {
        Microsoft.DeviceEmulatorManager.Interop.IDeviceEmulatorManager _deviceManager = null;
        private string _emulator = null;
        private string _platform = null;
        private DeviceManagerError _errorCode = DeviceManagerError.NoAction;


        // Default emulator and platform names
        readonly string DEFAULT_EMULATOR = "USA Windows Mobile 5.0 Pocket PC R2 Emulator";
        readonly string DEFAULT_PLATFORM = "Windows Mobile 5.0 Pocket PC";

        public Microsoft.DeviceEmulatorManager.Interop.IDeviceEmulatorManager DeviceManager
        {
            get { return _deviceManager; }
            set { _deviceManager = value; }
        }

        public string Emulator
        {
            get { return _emulator; }
            set { _emulator = value; }
        }
        public string Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }




        public DeviceManagerError ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value;  }
        }

        public DeviceEmulatorManager()
        {
            // Matches the field's initial value, so every instance starts at NoAction.
            _errorCode = DeviceManagerError.NoAction;
        }

        bool StartDeviceManager()
        {
            // Initiate the device manager and start it
            try
            {
                _deviceManager = new Microsoft.DeviceEmulatorManager.Interop.DeviceEmulatorManagerClass();
                // Returns true only when creation succeeded. Any exception from the COM activation
                // records CannotFindDeviceManager and returns false.
                if (_deviceManager != null)
                {
                    _errorCode = DeviceManagerError.Success;
                }
            }
            catch (Exception)
            {
                _errorCode = DeviceManagerError.CannotFindDeviceManager;
            }
            return (_errorCode == DeviceManagerError.Success);
        }

        public DeviceManagerError StartEmulator(string emulatorName, string platformName)
        {
            // A null or empty name falls back to DEFAULT_EMULATOR; a null or empty platform is
            // stored as an empty string.
            if ((emulatorName == null) || (emulatorName == ""))
                Emulator = DEFAULT_EMULATOR;
            else
                Emulator = emulatorName;

            if ((platformName == null) || (platformName == ""))
                Platform = "";
            else
                Platform = platformName;

            // No emulator is started here. The code returned is NoAction unless StartDeviceManager
            // or the ErrorCode setter changed it.
            return _errorCode;
         }
    }
}
