/*
 * Starts or resets an emulator through the native manager and reports the outcome as a
 * DeviceManagerError. Both public methods create a fresh DeviceEmulatorManagerEx, resolve the
 * target emulator with FindEmulator and drive it through its states; the manager is disposed in a
 * finally block. FindEmulator turns a platform name into an SDK name and, when no emulator name is
 * given, picks one from EMULATOR_TABLE by skin. It searches the "Datastore" category with one SDK
 * fallback, then searches all categories by name or VMID. Exceptions become error codes instead of
 * escaping.
 */
using System;
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    // Utility class to start or reset a device emulator
    // through the device emulator manager
    public class DeviceEmulatorStarter
    {
        /// <summary>
        /// Values are zero or negative because Program uses them directly as the process exit code.
        /// Success is 0 and each failure is a distinct negative number.
        /// </summary>
        public enum DeviceManagerError
        {
            Success = 0,
            /// <summary>
            /// Returned when no emulator is found, or when the emulator is in none of the states
            /// the methods act on.
            /// </summary>
            NoAction = -1,
            CannotFindDeviceManager = -2,
            CannotConnect = -3, // error connect to emulator
            CannotCradle = -4, // error cradle to emulator
        };

        /// <summary>
        /// Used when the platform or skin is missing, and when FindEmulatorName finds no table row.
        /// </summary>
        public static readonly String DEFAULT_EMULATOR
            = "USA Windows Mobile 5.0 Pocket PC R2 Emulator";

        // virtual emulator <skinID, sdkName, emulatorName>
        static String[,] EMULATOR_TABLE = new String[,]
            {
            { "pocketpcsp240320", "Windows Mobile 5.0 Pocket PC SDK", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "pocketpcsp480640", "Windows Mobile 5.0 Pocket PC SDK", "Windows Mobile 5.0 Pocket PC VGA Emulator" },
            { "pocketpcsp240240", "Windows Mobile 5.0 Pocket PC SDK", "USA Windows Mobile 5.0 Pocket PC R2 Square Emulator" },
            { "pocketpcsp480480", "Windows Mobile 5.0 Pocket PC SDK", "Windows Mobile 5.0 Pocket PC Square VGA Emulator" },
            { "sp240320", "Windows Mobile 5.0 Pocket PC SDK", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "sp320240", "Windows Mobile 5.0 Pocket PC SDK", "USA Windows Mobile 5.0 Pocket PC R2 Square Emulator" },
            { "sp176220", "Windows Mobile 5.0 Pocket PC SDK", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "WindowsCE", "Windows Mobile 5.0 Pocket PC SDK", "Windows Mobile 5.0 Pocket PC VGA Emulator" },

            { "pocketpcsp240320", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "pocketpcsp480640", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "pocketpcsp240240", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "pocketpcsp480480", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "sp240320", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "sp320240", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "sp176220", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },
            { "WindowsCE", "Windows Mobile 5.0 Smartphone SDK", "USA Windows Mobile 5.0 Smartphone R2 QVGA Emulator" },

            { "pocketpcsp240320", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard QVGA Emulator" },
            { "pocketpcsp480640", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard QVGA Emulator" },
            { "pocketpcsp240240", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard QVGA Emulator" },
            { "pocketpcsp480480", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard QVGA Emulator" },
            { "sp240320", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard QVGA Emulator" },
            { "sp320240", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard Landscape QVGA Emulator" },
            { "sp176220", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard Emulator" },
            { "WindowsCE", "Windows Mobile 6 Standard SDK", "Windows Mobile 6 Standard Landscape QVGA Emulator" },

            { "pocketpcsp240320", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Emulator" },
            { "pocketpcsp480640", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional VGA Emulator" },
            { "pocketpcsp240240", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Square Emulator" },
            { "pocketpcsp480480", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Square VGA Emulator" },
            { "sp240320", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Emulator" },
            { "sp320240", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Square Emulator" },
            { "sp176220", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional Square Emulator" },
            { "WindowsCE", "Windows Mobile 6 Professional SDK", "Windows Mobile 6 Professional VGA Emulator" },
  
            { "pocketpcsp240320", "Windows CE", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "pocketpcsp480640", "Windows CE", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "pocketpcsp240240", "Windows CE", "USA Windows Mobile 5.0 Pocket PC R2 Emulator" },
            { "pocketpcsp480480", "Windows CE", "Windows Mobile 6 Professional Square VGA Emulator" },
            { "sp240320", "Windows CE", "Windows Mobile 6 Professional Emulator" },
            { "sp320240", "Windows CE", "Windows Mobile 6 Professional Square Emulator" },
            { "sp176220", "Windows CE", "Windows Mobile 6 Professional Square Emulator" },
            { "WindowsCE", "Windows CE", "Windows Mobile 6 Professional VGA Emulator" },

            { null, null, null }
            };

        /// <summary>
        /// Moves the emulator forward from not running to running to cradled, calling Connect and
        /// Cradle as needed. It reports Success only if the emulator ends cradled. An emulator that
        /// is already cradled skips both steps and returns Success.
        /// </summary>
        public static DeviceManagerError
            StartEmulator(String platformName, String skinID, String emulatorName)
        {
            DeviceManagerError errorCode = DeviceManagerError.NoAction;
            DeviceEmulatorManagerEx manager = null;

            // Without both a platform and a skin, any name the caller supplied is replaced.
            // FindEmulator then skips the directory search and looks up DEFAULT_EMULATOR across
            // all categories by name or VMID.
            if( String.IsNullOrEmpty(platformName) || String.IsNullOrEmpty(skinID) )
                emulatorName = DEFAULT_EMULATOR;

            try
            {
                // Initiate the device manager and start it
                try
                {
                    manager = new DeviceEmulatorManagerEx();
                    if (manager != null
                        && manager.NativeDeviceEmulatorManager != null)
                    {
                        // A null result leaves errorCode at NoAction.
                        DeviceEmulator emulator
                            = DeviceEmulatorStarter.FindEmulator(
                            manager, platformName, skinID, emulatorName);
                        
                        if (emulator != null)
                        {
                            // connect the device
                            if ( emulator.State == NativeManInt.EMULATOR_STATE.EMU_NOT_RUNNING )
                            {
                                emulator.Connect();
                                // State is read again after Connect. If the emulator still reports
                                // not running, CannotConnect is set and the cradle step below is
                                // skipped, because that step requires the running state.
                                if ( emulator.State == NativeManInt.EMULATOR_STATE.EMU_NOT_RUNNING )
                                {
                                    errorCode = DeviceManagerError.CannotConnect;
                                }
                            }

                            // cradle the device
                            if (emulator.State == NativeManInt.EMULATOR_STATE.EMU_RUNNING)
                            {
                                emulator.Cradle();
                                // The final check reads State once more, so Success can still
                                // replace CannotCradle if the emulator reports cradled there.
                                if (emulator.State != NativeManInt.EMULATOR_STATE.EMU_CRADLED)
                                {
                                    errorCode = DeviceManagerError.CannotCradle;
                                }
                            }

                            // The last State read decides Success. For example, an emulator that
                            // is not running, then connects and cradles, moves from NoAction
                            // straight to Success here; one already cradled on entry succeeds
                            // without Connect or Cradle.
                            if ( emulator.State == NativeManInt.EMULATOR_STATE.EMU_CRADLED )
                            {
                                errorCode = DeviceManagerError.Success;
                            }
                        } // end of if (emulator != null)
                    } // end of if (manager != null...
                } // end of try
                catch ( Exception )
                {
                    // Any exception is reported as CannotFindDeviceManager and replaces any
                    // earlier code. This includes failure to create the native COM manager and
                    // errors from Connect, Cradle or State.
                    errorCode = DeviceManagerError.CannotFindDeviceManager;
                }
                } // end of try
            finally
            {
                if (manager != null)
                {
                    // Dispose stops the refresh listener if one is running; these methods never
                    // subscribe to RefreshRequired, so there is no thread to stop.
                    manager.Dispose();
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Acts only on an emulator that is already cradled: it resets the emulator, uncradles it
        /// and cradles it again, then returns Success if it ends cradled. An emulator in any other
        /// state is left alone, and the result stays NoAction.
        /// </summary>
        public static DeviceManagerError
            ResetEmulator(Boolean softReset,
            String platformName, String skinID, String emulatorName)
        {
            DeviceManagerError errorCode = DeviceManagerError.NoAction;
            DeviceEmulatorManagerEx manager = null;

            // Same rule as StartEmulator: a missing platform or skin forces DEFAULT_EMULATOR.
            if (String.IsNullOrEmpty(platformName)
                || String.IsNullOrEmpty(skinID))
                emulatorName = DEFAULT_EMULATOR;

            try
            {
                // Initiate the device manager and start it
                try
                {
                    manager = new DeviceEmulatorManagerEx();
                    if (manager != null
                        && manager.NativeDeviceEmulatorManager != null)
                    {
                        DeviceEmulator emulator
                            = FindEmulator(manager,
                            platformName, skinID, emulatorName);

                        if (emulator != null)
                        {
                            // reset the device
                            if (emulator.State == NativeManInt.EMULATOR_STATE.EMU_CRADLED)
                            {
                                emulator.Reset(softReset);
                                // After the reset the emulator is uncradled and cradled again. Its
                                // state is then read to choose between CannotCradle and Success.
                                emulator.UnCradle();
                                emulator.Cradle();
                                if (emulator.State != NativeManInt.EMULATOR_STATE.EMU_CRADLED)
                                {
                                    errorCode = DeviceManagerError.CannotCradle;
                                }
                            }

                            if (emulator.State == NativeManInt.EMULATOR_STATE.EMU_CRADLED)
                            {
                                errorCode = DeviceManagerError.Success;
                            }
                        } // end of if (emulator != null)
                    } // end of if (manager != null...
                } // end of try
                catch (Exception)
                {
                    errorCode = DeviceManagerError.CannotFindDeviceManager;
                }
            } // end of try
            finally
            {
                if (manager != null)
                {
                    manager.Dispose();
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Returns the emulator to act on, or null. Every exception inside is swallowed and becomes
        /// null, including the IndexOutOfRangeException raised when no "Datastore" category exists.
        /// </summary>
        private static DeviceEmulator
            FindEmulator(DeviceEmulatorManagerEx demManager,
             String platformName, String skinID, String emulatorName)
        {
            try
            {
                // The directory search below runs only with both a platform and a skin; otherwise
                // only the final by-name lookup is tried.
                if (!String.IsNullOrEmpty(platformName)
                    && !String.IsNullOrEmpty(skinID))
                {
                    String sdkName = null;

                    // there are only one Sdk category in the simulators
                    //   "Datastore"
                    //      "Windows Mobile 5.0 Pocket PC"
                    //      "Windows Mobile 5.0 Smartphone"
                    //      "Windows Mobile 6 Standard"
                    //      "Windows Mobile 6 Professional"
                    switch (platformName)
                    {
                        // Each known platform maps to an SDK name, and the "6" and "6.0" spellings
                        // map to the same SDK. Any unrecognised platform falls back to the Windows
                        // Mobile 5.0 Pocket PC SDK.
                        case "Windows Mobile 5.0 Pocket PC":
                            sdkName = "Windows Mobile 5.0 Pocket PC SDK";
                            break;
                        case "Windows Mobile 5.0 Smartphone":
                            sdkName = "Windows Mobile 5.0 Smartphone SDK";
                            break;
                        case "Windows Mobile 6 Professional":
                        case "Windows Mobile 6.0 Professional":
                            sdkName = "Windows Mobile 6 Professional SDK";
                            break;
                        case "Windows Mobile 6 Standard":
                        case "Windows Mobile 6.0 Standard":
                            sdkName = "Windows Mobile 6 Standard SDK";
                            break;
                        case "Windows CE":
                            sdkName = "Windows CE";
                            break;
                        default:
                            sdkName = "Windows Mobile 5.0 Pocket PC SDK";
                            break;
                    }

                    if (String.IsNullOrEmpty(emulatorName))
                    {
                        // Example: platform "Windows Mobile 6.0 Standard" with skin "sp320240"
                        // gives sdkName "Windows Mobile 6 Standard SDK". The matching table row
                        // names "Windows Mobile 6 Standard Landscape QVGA Emulator".
                        emulatorName = FindEmulatorName(sdkName, skinID);
                    }
                    // If no category named "Datastore" exists, the indexer throws and the outer
                    // catch turns that into a null result.
                    DeviceEmulatorCategory category = demManager.Categories["Datastore"];
                    if( category != null )
                        {
                        DeviceEmulatorSdk sdk = null;

                        // find for the target platform
                        try
                        {
                            // The SDK indexer throws on a miss; the empty catch leaves sdk null so
                            // that the fallback below can run.
                            sdk = category.Sdks[sdkName];
                        }
                        catch
                        { }

                        // if not found or not found installed version,
                        //  try to find sdk
                        if (sdk == null)
                        {
                            // Only the two Windows Mobile 6 SDKs have a fallback, each to the
                            // matching 5.0 SDK; other names are looked up again unchanged. The
                            // emulator name chosen from the table is kept. A name taken from a
                            // Windows Mobile 6 row therefore matches only if the fallback SDK has
                            // an emulator with that exact name.
                            switch (sdkName)
                            {
                                case "Windows Mobile 6 Standard SDK":
                                    sdkName = "Windows Mobile 5.0 Smartphone SDK";
                                    break;
                                case "Windows Mobile 6 Professional SDK":
                                    sdkName = "Windows Mobile 5.0 Pocket PC SDK";
                                    break;
                            }

                            try
                            {
                                sdk = category.Sdks[sdkName];
                            }
                            catch
                            { }
                        }

                        if ( sdk != null )
                        {
                            // find the emulator by emulator name
                            foreach (DeviceEmulator emulator in sdk.DeviceEmulators)
                            {
                                // Exact, case-sensitive match, unlike the case-insensitive
                                // indexers and FindDeviceEmulator.
                                if (emulator.Name == emulatorName)
                                {
                                    return emulator;
                                }
                            }

                            // find the first emulator with word "emulator"
                            foreach (DeviceEmulator emulator in sdk.DeviceEmulators)
                            {
                                // Otherwise the first emulator whose name contains "Emulator"
                                // (case-sensitive) is taken. A found SDK therefore yields an
                                // emulator whenever any of its emulator names contains that word.
                                if (emulator.Name.Contains("Emulator"))
                                {
                                    return emulator;
                                }
                            }
                        }
                    }
                } // end of if (!String.IsNullOrEmpty(platformName)...

                // return the first one if not found from directory search
                if (!String.IsNullOrEmpty(emulatorName))
                    return demManager.FindDeviceEmulator(emulatorName);

                // Only an empty emulator name with no directory match reaches this null. A
                // non-empty name has already been searched across all categories above.
                return null;
            }
            catch
            {
                return null;
            }
        }

        // return the emulator name from EMULATOR_TABLE with skinID and sdkName
        private static String FindEmulatorName(String sdkName, String skinID)
        {
            // The loop stops at the all-null sentinel row, so new rows must go before it. Matching
            // is exact and case-sensitive on both the skin and the SDK name.
            for (int i = 0; EMULATOR_TABLE[i, 0] != null; i++)
            {
                if (EMULATOR_TABLE[i, 0] == skinID
                     && EMULATOR_TABLE[i, 1] == sdkName)
                    return EMULATOR_TABLE[i, 2];
            }
            // Returned for a skin and SDK pair that has no row, for example any skin under an SDK
            // name absent from the table.
            return DEFAULT_EMULATOR;
        }


    }
}
