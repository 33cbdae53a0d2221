/*
 * Reads, writes and deletes registry-based policy values in the machine section of a Group Policy
 * Object through the IGroupPolicyObject COM interface. The abstract base creates the COM object
 * and provides saving and access to a section's root registry key. The derived class opens either
 * a directory GPO or the local machine GPO. Each public static method starts its own STA thread
 * and builds a fresh GPO object there. It then opens the root key and a subkey, reads or changes
 * values, closes both keys, and calls Save after any change. Exceptions and read results are
 * stored in captured variables and returned to the caller after Join.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.DirectoryServices;
using Microsoft.GroupPolicy.Interop;
using System.Windows.Forms;
using System.Threading;

namespace LBPSettingUI
{
    /// <summary>
    /// Wraps one COM group policy object per instance, created in the constructor; opening a GPO on
    /// it is left to derived classes, which do so before any key is read.
    /// </summary>
    abstract public class CGroupPolicyObject
    {
        #region CONSTANTS
        /// <summary>
        /// Both GUIDs are passed only to Instance.Save, so every save in this class identifies the
        /// same extension and snap-in.
        /// </summary>
        public static readonly Guid REGISTRY_EXTENSION_GUID = new Guid("35378EAC-683F-11D2-A89A-00C04FBBCFA2");
        public static readonly Guid CLSID_GPESnapIn = new Guid("8FC0B734-A0E1-11d1-A7D3-0000F87571E3");
        #endregion

        #region ENUMS
        /// <summary>
        /// Flag values passed to the OpenDSGPO and OpenLocalMachineGPO calls.
        /// </summary>
        protected const uint GPO_OPEN_LOAD_REGISTRY = 0x00000001; // Load the registry
        protected const uint GPO_OPEN_READ_ONLY = 0x00000002; // Open read-only

        /// <summary>
        /// Section selectors for GetRootRegistryKey; every static method in
        /// ComputerGroupPolicyObject passes GPO_SECTION_MACHINE.
        /// </summary>
        protected const uint GPO_SECTION_ROOT = 0x00000000; // Root
        protected const uint GPO_SECTION_USER = 0x00000001; // User
        protected const uint GPO_SECTION_MACHINE = 0x00000002; // Machine
        #endregion

        #region OBJECTS
        /// <summary>
        /// Set by the base constructor, which runs before any derived constructor body, so
        /// ComputerGroupPolicyObject can call the open methods on it immediately.
        /// </summary>
        protected IGroupPolicyObject Instance;
        #endregion

        #region VARIABLES
        // Miscellaneous constants
        protected const int MaxLength = 1024;
        #endregion

        #region PROTECTED METHODS
        protected static IGroupPolicyObject GetInstance()
        {
            // Constructs a new object through GPClass on each call and casts it to the interface,
            // so separate wrappers do not share one COM object.
            return (IGroupPolicyObject)new GPClass();
        }
        #endregion

        #region CONSTRUCTOR
        internal CGroupPolicyObject()
        {
            Instance = GetInstance();
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Writes the loaded registry changes back to the GPO; any nonzero status from the COM call
        /// becomes a generic exception that does not carry the status code.
        /// </summary>
        public void Save()
        {
            if (Instance.Save(true, true, REGISTRY_EXTENSION_GUID, CLSID_GPESnapIn) != 0)
            {
                throw new Exception("Error saving machine settings");
            }
        }

        /// <summary>
        /// Wraps the native handle for the requested section in a managed key. The
        /// SafeRegistryHandle owns the handle, so closing the returned key releases it; the helpers
        /// below close it after closing their subkey.
        /// </summary>
        public RegistryKey GetRootRegistryKey(uint section)
        {
            IntPtr rootKey;
            if (Instance.GetRegistryKey(section, out rootKey) != 0)
                throw new Exception("Unable to get registry key");
            return RegistryKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(rootKey, true));
        }
        #endregion
    }
    
    /// <summary>
    /// Opens a computer GPO and provides static helpers; the constructor is private, so instances
    /// exist only inside those helpers, one per call.
    /// </summary>
    public class ComputerGroupPolicyObject : CGroupPolicyObject
    {
        #region CONSTRUCTORS
        // Instance of a local Computer GPO
        private ComputerGroupPolicyObject( string DSPath )
        {
            // A path beginning with the case-sensitive prefix "LDAP:" opens a directory GPO; any
            // other string, such as an empty one, opens the local machine GPO. A null path throws
            // at StartsWith, and the helpers capture and rethrow that like any other error.
            uint err = 0;
            if (DSPath.StartsWith("LDAP:"))
            {
                err = Instance.OpenDSGPO(DSPath, GPO_OPEN_LOAD_REGISTRY);
            }
            else
            {
                // GPO_OPEN_LOAD_REGISTRY will load the configured registry settings (as configured by GPOE)
                // If not specified in the flags, (such as in Snap-In projects) the GPO will call the appropriate
                // policy engines and apply all policy settings
                err = Instance.OpenLocalMachineGPO(GPO_OPEN_LOAD_REGISTRY);
            }

            // Both open calls report success as zero; the same message is used whichever branch
            // failed.
            if (err != 0)
                throw new Exception("Unable to open specifed GPO path");
        }
        #endregion

        /// <summary>
        /// Stores a string array as a multi-string value named by value under key in the machine
        /// section, creating the subkey if needed, then saves the GPO.
        /// </summary>
        public static void SetPolicySetting(string key, string value, string[] data, string DSPath)
        {
            uint section = GPO_SECTION_MACHINE;
            // Captured by the lambda so an exception raised on the worker thread can be rethrown
            // on the calling thread after Join.
            Exception e = null;
            var t = new Thread( () =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    // Opened writable first so an existing subkey is reused; CreateSubKey only
                    // runs when it does not exist yet.
                    RegistryKey subKey = rootKey.OpenSubKey(key, true);
                    if (subKey == null)
                    {
                        subKey = rootKey.CreateSubKey(key);
                    }
                    // If creation also fails, a message box is shown on the worker thread and the
                    // lambda returns without setting e, so the caller returns normally and nothing
                    // is saved.
                    if (subKey == null)
                    {
                        rootKey.Close();
                        MessageBox.Show("Failed to create sub key: " + key, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    subKey.SetValue(value, data, RegistryValueKind.MultiString);
                    subKey.Close();
                    rootKey.Close();
                    // Save runs only after both keys have been closed.
                    gpo.Save();
                }
                catch(Exception exc)
                {
                    e = exc;
                }
            });
            // The COM object is created inside the thread, so it lives in this single-threaded
            // apartment whatever the caller's apartment state is; SetApartmentState must precede
            // Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            // Join blocks the caller until the worker finishes, which makes the call synchronous
            // and makes e visible here.
            t.Join();
            if (e != null)
            {
                throw e;
            }
        }
        /// <summary>
        /// Same flow as SetPolicySetting, but writes a single string as a String value.
        /// </summary>
        public static void SetPolicyStringSetting(string key, string value, string data, string DSPath)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    RegistryKey subKey = rootKey.OpenSubKey(key, true);
                    if (subKey == null)
                    {
                        subKey = rootKey.CreateSubKey(key);
                    }
                    if (subKey == null)
                    {
                        rootKey.Close();
                        MessageBox.Show("Failed to create sub key: " + key, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    subKey.SetValue(value, data, RegistryValueKind.String);
                    subKey.Close();
                    rootKey.Close();
                    gpo.Save();
                }
                catch (Exception exc)
                {
                    e = exc;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            t.Join();
            // Unlike the other helpers, this one also shows the error text to the user on the
            // calling thread before rethrowing.
            if (e != null)
            {
                MessageBox.Show("Failed to SetPolicyStringSetting: " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Writes three fixed value names under one subkey with a single open and save: the two
        /// arrays as multi-strings and dataXML as a string. If a later SetValue fails, the earlier
        /// values are already in the loaded registry but Save is not reached.
        /// </summary>
        public static void SetAllLBPPolicySetting(string key, string DSPath, string dataXML, string[] data, string[] dataEx)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    RegistryKey subKey = rootKey.OpenSubKey(key, true);
                    if (subKey == null)
                    {
                        subKey = rootKey.CreateSubKey(key);
                    }
                    if (subKey == null)
                    {
                        rootKey.Close();
                        MessageBox.Show("Failed to create sub key: " + key, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    subKey.SetValue("LBPSettingData", data, RegistryValueKind.MultiString);
                    subKey.SetValue("LBPSettingDataEx", dataEx, RegistryValueKind.MultiString);
                    subKey.SetValue("LBPSettingDataXML", dataXML, RegistryValueKind.String);
                    subKey.Close();
                    rootKey.Close();
                    gpo.Save();
                }
                catch (Exception exc)
                {
                    e = exc;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            t.Join();
            if (e != null)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads a multi-string value; data is null when the subkey or the value is missing.
        /// </summary>
        public static void GetPolicySetting(string key, string value, string DSPath, out string[] data)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            string[] tempdata = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    // Opened read-only; a missing subkey is not an error, so the lambda just
                    // returns and tempdata stays null.
                    RegistryKey subKey = rootKey.OpenSubKey(key);
                    if (subKey == null)
                    {
                        rootKey.Close();
                        return;
                    }
                    // GetValue returns null for a missing value, which casts to a null array; a
                    // value of another registry kind makes the cast throw InvalidCastException,
                    // which is rethrown to the caller.
                    tempdata = (string[])subKey.GetValue(value);
                    subKey.Close();
                    rootKey.Close();
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            t.Join();
            if (e != null)
            {
                throw e;
            }
            // The out parameter is assigned only here, after the worker has finished; on an error
            // the method throws before this line.
            data = tempdata;
        }

        /// <summary>
        /// String counterpart of GetPolicySetting; the cast to string fails the same way if the
        /// stored value is a number or an array.
        /// </summary>
        public static void GetPolicyStringSetting(string key, string value, string DSPath, out string data)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            string tempdata = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    RegistryKey subKey = rootKey.OpenSubKey(key);
                    if (subKey == null)
                    {
                        rootKey.Close();
                        return;
                    }
                    tempdata = (string)subKey.GetValue(value);
                    subKey.Close();
                    rootKey.Close();
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (e != null)
            {
                throw e;
            }
            data = tempdata;
        }

        /// <summary>
        /// Removes one value and saves; a missing subkey returns quietly without saving.
        /// </summary>
        public static void DeletePolicySetting(string key, string value, string DSPath)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    RegistryKey subKey = rootKey.OpenSubKey(key, true);
                    if (subKey == null)
                    {
                        rootKey.Close();
                        return;
                    }
                    // DeleteValue throws if the value does not exist; finally still closes both
                    // keys, and the exception skips Save and reaches the caller.
                    try
                    {
                        subKey.DeleteValue(value);
                    }
                    finally
                    {
                        subKey.Close();
                        rootKey.Close();
                    }
                    gpo.Save();
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            });

            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            t.Join();
            if (e != null)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes the three values written by SetAllLBPPolicySetting, in the same order they were
        /// written.
        /// </summary>
        public static void DeleteAllLBPPolicySetting(string key, string DSPath)
        {
            uint section = GPO_SECTION_MACHINE;
            Exception e = null;
            var t = new Thread(() =>
            {
                try
                {
                    ComputerGroupPolicyObject gpo = new ComputerGroupPolicyObject(DSPath);
                    RegistryKey rootKey = gpo.GetRootRegistryKey(section);
                    RegistryKey subKey = rootKey.OpenSubKey(key, true);
                    if (subKey == null)
                    {
                        rootKey.Close();
                        return;
                    }
                    // Deletion stops at the first missing value. For example, if LBPSettingDataEx
                    // is absent, LBPSettingData is already removed from the loaded registry,
                    // LBPSettingDataXML is left, and Save is not called.
                    try
                    {
                        subKey.DeleteValue("LBPSettingData");
                        subKey.DeleteValue("LBPSettingDataEx");
                        subKey.DeleteValue("LBPSettingDataXML");
                    }
                    finally
                    {
                        subKey.Close();
                        rootKey.Close();
                    }
                    gpo.Save();
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            });

            // Same STA thread pattern as the other helpers; any captured error is rethrown after
            // Join.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            t.Join();
            if (e != null)
            {
                throw e;
            }
        }
    }
}
