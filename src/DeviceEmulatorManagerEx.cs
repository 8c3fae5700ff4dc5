/*
 * Owns the native emulator manager object and exposes its categories, plus an optional refresh
 * notification. Categories walks the native manager's enumeration to build DeviceEmulatorCategory
 * objects; each of these builds its SDKs, which in turn build their emulators, all lazily.
 * Everything stays cached until Refresh drops the category list. The RefreshRequired event runs a
 * background thread that waits on a named wait handle the native manager is told to signal. The
 * first subscriber starts this thread, and the last unsubscriber or Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NativeManInt = Microsoft.DeviceEmulatorManager.Interop;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorManagerEx : IDisposable
    {
        # region RefreshEvent hookup

        /// <summary>
        /// Handlers are called on the background monitor thread, not on the thread that subscribed.
        /// </summary>
        public event MethodInvoker RefreshRequired
        {
            add
            {
                if (this._refreshRequired == null)
                {
                    this.SetupEventListener();
                }
                this._refreshRequired = (MethodInvoker)
                    Delegate.Combine(this._refreshRequired, value);
            }

            remove
            {
                this._refreshRequired = (MethodInvoker)
                    Delegate.Remove(this._refreshRequired, value);
                if (this._refreshRequired == null)
                {
                    this.ShutdownEventListener();
                }
            }
        }

        private void SetupEventListener()
        {
            // A fresh GUID suffix gives each listener a distinct system-wide event name, so
            // several manager instances, or a restarted listener, never share one handle.
            this._refreshEventName = _refreshEventNameBase + Guid.NewGuid();
            this._refreshEvent = new EventWaitHandle(false, EventResetMode.AutoReset, this._refreshEventName);
            this._shutDownRequested = false;
            this._refreshEventThread = new Thread(this.RefreshEventMonitor);
            this._refreshEventThread.Name = _refreshThreadName;
            this._refreshEventThread.Start();
            // Passing the name lets the native side open the same event and signal it.
            this._nativeDeviceEmulatorManager.RegisterRefreshEvent(this._refreshEventName);
        }

        private void ShutdownEventListener()
        {
            if (this._refreshEventThread != null)
            {
                // Unregistering comes first so the native side stops signaling. The flag is then
                // set before Set, so the woken thread sees it and exits instead of firing
                // handlers. A thread that does not finish within 1000 ms is aborted.
                this._nativeDeviceEmulatorManager.UnRegisterRefreshEvent();
                this._shutDownRequested = true;
                this._refreshEvent.Set();
                if (!this._refreshEventThread.Join(_shutDownEventTimeoutMilliseconds))
                {
                    this._refreshEventThread.Abort();
                }
                this._refreshEvent.Close();
                this._refreshEvent = null;
                this._refreshEventThread = null;
            }
        }

        /// <summary>
        /// Blocks on the auto-reset event, and each signal wakes one pass. The flag is checked
        /// again after waking, so the wake-up from ShutdownEventListener ends the loop without
        /// calling handlers.
        /// </summary>
        private void RefreshEventMonitor()
        {
            while (!this._shutDownRequested)
            {
                if (this._refreshEvent.WaitOne())
                {
                    if (!this._shutDownRequested)
                    {
                        this.FireEvents();
                    }
                }
            }
        }

        private void FireEvents()
        {
            // Copying to a local means that if another thread removes the last handler between the
            // null check and the call, the method still calls the delegate it checked rather than
            // a null one.
            MethodInvoker refreshRequired = this._refreshRequired;
            if (refreshRequired != null)
            {
                refreshRequired();
            }
        }
        # endregion

        public DeviceEmulatorManagerEx()
        {
            this._nativeDeviceEmulatorManager = new NativeManInt.DeviceEmulatorManagerClass();
        }

        public void Dispose()
        {
            // Stops the listener thread if one is running; with no subscribers it does nothing.
            this.ShutdownEventListener();
        }

        public NativeManInt.IDeviceEmulatorManager NativeDeviceEmulatorManager
        {
            get { return this._nativeDeviceEmulatorManager; }
        }

        public void Refresh()
        {
            // Dropping the cache makes the next Categories access rebuild categories, SDKs and
            // emulators from the native manager's refreshed state.
            this._categories = null;
            this._nativeDeviceEmulatorManager.Refresh();
        }

        public void ShowManagerUI(bool show)
        {
            this._nativeDeviceEmulatorManager.ShowManagerUI(show ? 1 : 0);
        }

        /// <summary>
        /// Unlike the collection indexers, this returns null on a miss instead of throwing. It
        /// searches every category, SDK and emulator in order, building any lists not yet cached.
        /// Each emulator is matched by name and then by VMID, ignoring case.
        /// </summary>
        public DeviceEmulator FindDeviceEmulator(string emulatorNameOrVMID)
        {
            foreach (DeviceEmulatorCategory category in this.Categories)
            {
                foreach (DeviceEmulatorSdk sdk in category.Sdks)
                {
                    foreach (DeviceEmulator emulator in sdk.DeviceEmulators)
                    {
                        if (0 == String.Compare(emulator.Name, emulatorNameOrVMID, /*ignore case*/true))
                        {
                            return emulator;
                        }
                        if (0 == String.Compare(emulator.VMID, emulatorNameOrVMID, true))
                        {
                            return emulator;
                        }
                    }
                }
            }
            return null;
        }

        public DeviceEmulatorCategoryCollection Categories
        {
            get
            {
                if (this._categories == null)
                {
                    this._categories = new DeviceEmulatorCategoryCollection(this.BuildCategoryList());
                }
                return this._categories;
            }
        }

        private List<DeviceEmulatorCategory> BuildCategoryList()
        {
            List<DeviceEmulatorCategory> deviceCategoryList = new List<DeviceEmulatorCategory>();
            try
            {
                this._nativeDeviceEmulatorManager.Reset();
                while (true)
                {
                    // Each category reads the manager's current entry, so it is created before
                    // MoveNext. The loop ends only through a COM exception, and only END_OF_DATA
                    // counts as a normal end.
                    deviceCategoryList.Add(new DeviceEmulatorCategory(this));
                    this._nativeDeviceEmulatorManager.MoveNext();
                }
            }
            catch (COMException cex)
            {
                if (cex.ErrorCode != END_OF_DATA)
                {
                    throw cex;
                }
            }
            return deviceCategoryList;
        }

        private const int END_OF_DATA = unchecked((int)0x80070103);
        private const string _refreshEventNameBase = "DeviceEmulatorManagerEx.RefreshEvent.";
        private const string _refreshThreadName = "RefreshEventMonitor.";
        private const int _shutDownEventTimeoutMilliseconds = 1000;

        private NativeManInt.IDeviceEmulatorManager _nativeDeviceEmulatorManager;
        private DeviceEmulatorCategoryCollection _categories = null;
        private MethodInvoker _refreshRequired;
        private string _refreshEventName;
        private EventWaitHandle _refreshEvent;
        private Thread _refreshEventThread;
        /// <summary>
        /// Volatile so that the monitor thread sees the shutdown flag written by the thread that
        /// stops it.
        /// </summary>
        private volatile bool _shutDownRequested = false;
    }
}
