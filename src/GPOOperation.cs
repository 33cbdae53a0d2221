/*
 * Reads, writes and deletes registry policy values for the LBP setting UI, either through
 * ComputerGroupPolicyObject or in the LocalMachine registry settings of a named Active Directory
 * domain GPO. Each public entry point picks the route. When the GPO name or the domain name is
 * empty, it hands the call to a ComputerGroupPolicyObject static method. Otherwise it calls a
 * matching Specified helper, which finds the GPO by name with GPDomain, opens it with
 * GroupPolicyObject.OpenDSGpo against the domain's Domain object, reads or changes the setting,
 * saves after each change and disposes both objects. The dispatching wrappers catch every
 * exception and report failure as null data, as false, or not at all.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

using Microsoft.GroupPolicy;
using System.DirectoryServices.ActiveDirectory;

namespace LBPSettingUI {
   /// <summary>
   /// Every member is static and each call opens, uses and disposes its own GPO objects, so no
   /// state is shared between calls and no call order is needed.
   /// </summary>
   public class GPOOperation {
      // Read GPO Data
      public static void GetGPOData(
         string  domainName,
         string  gpoName,
         string  key,
         string  value,
         out string[] data) {
         // An empty gpoName or domainName selects the ComputerGroupPolicyObject route, and gpoName
         // is still passed along there, null or empty. Both names filled select the domain GPO.
         // Any exception from either route leaves data null. A value that isn't found also ends
         // with data null, because GetSpecifiedGPOData clears data before doing anything else.
         try {
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.GetPolicySetting(key, value, 
                                                          gpoName,  out data);
            } else {
               GetSpecifiedGPOData(domainName, gpoName, key, value, out data);
            }
         } catch (Exception) {
            data  = null;
         }
      }

      public static void GetStringGPOData(
         string  domainName,
         string  gpoName,
         string  key,
         string  value,
         out string data) {
         // Same routing and failure rules as GetGPOData, but it reads one string value through the
         // String variants.
         try{
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.GetPolicyStringSetting(key, value, 
                                                                gpoName,  out data);
            } else {
               GetSpecifiedStringGPOData(domainName, gpoName, key, value, out data);
            }
         } catch (Exception) {
            data = null;
         }
      }
      /// <summary>
      /// Reads a multi-string value from the LocalMachine settings of the domain GPO named gpoName
      /// and returns true only when the setting was found and read. If GetGpo returns null, the
      /// method shows a message box and returns false. Exceptions from GPDomain, GetGpo or
      /// Domain.GetDomain are raised before the try block and reach the caller, while any failure
      /// inside the try block is swallowed and gives false with data null.
      /// </summary>
      public static bool GetSpecifiedGPOData(
         string  domainName,
         string  gpoName,
         string  key,
         string  value,
         out string[] data) {
         data = null;
         Gpo gpo = 
            new GPDomain(domainName).GetGpo(gpoName);
         if (gpo == null) {
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return false;
         }
         // The Domain and GroupPolicyObject created here are disposed in the finally block whether
         // the read succeeds or not.
         Domain             root = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject  policyObj = new GroupPolicyObject();
         bool ret = false;
         try {
            // OpenDSGpo takes the Domain and the GPO's Id, so the display name has to be resolved
            // to a Gpo first. Every OpenDSGpo call in this class passes the same two boolean
            // arguments.
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            PolicyRegistrySetting policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, value);
            // A null lookup result leaves ret false and data null.
            if (policyRegistry != null) {
               data = policyRegistry.GetMultiStringValue();
               ret = true;
            }
         } catch (Exception ) { 
         } finally {
            policyObj.Dispose();
            root.Dispose();
         }
         return ret;
      }
      
      /// <summary>
      /// String counterpart of GetSpecifiedGPOData, with the same lookup, disposal and failure
      /// behaviour; it reads the value with GetStringValue.
      /// </summary>
      public static bool GetSpecifiedStringGPOData(
         string  domainName,
         string  gpoName,
         string  key,
         string  value,
         out string data) {
         data = null;
         Gpo gpo = 
            new GPDomain(domainName).GetGpo(gpoName);
         if (gpo == null) {
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return false;
         }

         Domain             root = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject  policyObj = new GroupPolicyObject();
         bool ret = false;
         try{
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            PolicyRegistrySetting policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, value);
            if (policyRegistry != null) {
               data = policyRegistry.GetStringValue();
               ret = true;
            }
         } catch (Exception ) {
         }finally{
            policyObj.Dispose();
            root.Dispose();
         }
         return ret;
      }

      /// <summary>
      /// Returns true only when GetGpo returns a non-null GPO for that name in the domain. A null
      /// result and any exception both give false, so false doesn't tell the two apart.
      /// </summary>
      public static bool IsGPOExisted(
         string domainName,
         string gpoName) {
         try{
            GPDomain	gpDomain = new GPDomain(domainName);
            if(gpDomain.GetGpo(gpoName) != null){
               return true;
            }
            else {
               return false;
            }
         } catch(Exception) {
            return false;
         }
      }

      // Write GPO Data
      public static bool SetGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   value,
         string[] data) {
         // Routes like GetGPOData. On the ComputerGroupPolicyObject route it returns true as soon
         // as SetPolicySetting comes back without throwing. On the domain route it passes through
         // the result of SetSpecifiedGPOData. Any exception gives false.
         bool ret = false;
         try {
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.SetPolicySetting(key, value, data, gpoName);
                return true;
            } else {
               ret = SetSpecifiedGPOData(domainName, gpoName, key, value, data);
            }
         } catch (Exception ) {
            ret = false;
         } finally {
         }
         return ret;
      }

      public static bool SetStringGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   value,
         string data) {
         // Same routing and results as SetGPOData, but it writes one string value.
         bool ret = false;
         try{
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.SetPolicyStringSetting(key, value, data, gpoName);
                return true;
            } else {
               ret = SetSpecifiedStringGPOData(domainName, gpoName, key, value, data);
            }
         } catch (Exception ) {
            ret = false;
         } finally{
         }
         return ret;
      }

      public static bool SetAllLBPGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   dataXML,
         string[] data,
         string[] dataEx) {
        // Writes the LBP data, XML and extension arrays together, routed like SetGPOData. The
        // ComputerGroupPolicyObject call takes gpoName second and then dataXML, data and dataEx,
        // in an argument order unlike the other Set calls.
        bool ret = false;
        try {
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.SetAllLBPPolicySetting(key, gpoName, dataXML, data, dataEx);
                return true;
            } else {
                ret = SetSpecifiedAllLBPGPOData(domainName, gpoName, key, dataXML, data, dataEx);
            }
        } catch (Exception ) {
            ret = false;
        } finally {
        }
        return ret;
    }
      /// <summary>
      /// Writes a multi-string value into the domain GPO and returns true once the save completes.
      /// A setting found by GetRegistrySetting is updated in place. A null lookup result writes
      /// nothing and returns false. If an ArgumentException is raised anywhere in the try block,
      /// the catch builds a new LocalMachine setting for key and value, stores it and saves it. An
      /// exception thrown inside that catch still passes through finally, then reaches SetGPOData,
      /// which turns it into false.
      /// </summary>
      private static bool SetSpecifiedGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   value,
         string[] data) {
         GPDomain  gpDomain = new GPDomain(domainName);
         Gpo gpo = gpDomain.GetGpo(gpoName);

         if (gpo == null) {
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return false;
         }
         bool                     ret  = false;
         Domain                   root    = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject        policyObj = new GroupPolicyObject();
         try {
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            PolicyRegistrySetting policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, value);
            if (policyRegistry != null) {
                policyRegistry.SetValue(value, data);
               policyObj.SetRegistrySetting(policyRegistry);
               // Every Save in this class passes true, true, the registry extension GUID and the
               // snap-in CLSID from CGroupPolicyObject, and each write or delete is followed by
               // its own Save.
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            }
         } catch (Exception err) {
            if (err is ArgumentException) {
               // Hive, key path and value name are set here by hand because this setting isn't
               // returned from the GPO.
               PolicyRegistrySetting policy = new PolicyRegistrySetting();
               policy.Hive              = RegistryHive.LocalMachine;
               policy.KeyPath           = key;
               policy.ValueName         = value;
               policy.SetValue(value, data);
               policyObj.SetRegistrySetting(policy);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            } else {
               ret = false;
            }
         } finally {
            policyObj.Dispose();
            root.Dispose();
         }
         return ret;
      }
      /// <summary>
      /// String counterpart of SetSpecifiedGPOData, with the same in-place update, the same
      /// ArgumentException fallback that creates the setting, and the same disposal and results.
      /// </summary>
      private static bool SetSpecifiedStringGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   value,
         string   data) {
         GPDomain   gpDomain = new GPDomain(domainName);
         Gpo gpo = gpDomain.GetGpo(gpoName);

         if (gpo == null) {
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return false;
         }
         
         bool                     ret  = false;
         Domain                   root = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject        policyObj = new GroupPolicyObject();
         try{
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            PolicyRegistrySetting  policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, value);
            if (policyRegistry != null) {
               policyRegistry.SetValue(value, data);
               policyObj.SetRegistrySetting(policyRegistry);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            }
         } catch (Exception err) {
            if (err is ArgumentException) {
               PolicyRegistrySetting  policy = new PolicyRegistrySetting();
               policy.Hive              = RegistryHive.LocalMachine;
               policy.KeyPath           = key;
               policy.ValueName         = value;
               policy.SetValue(value, data);
               policyObj.SetRegistrySetting(policy);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            } else {
               ret = false;
            }
         } finally{
            policyObj.Dispose();
            root.Dispose();
         }
         return ret;
      }
      
      /// <summary>
      /// Writes three values under key in this order: data as the multi-string LBPSettingData,
      /// dataEx as the multi-string LBPSettingDataEx, and dataXML as the string LBPSettingDataXML.
      /// Each value found by GetRegistrySetting is updated and saved on its own, so values saved
      /// before an exception are not rolled back here. ret becomes true when at least one of the
      /// three is written.
      /// </summary>
      private static bool SetSpecifiedAllLBPGPOData(
         string   domainName,
         string   gpoName,
         string   key,
         string   dataXML,
         string[] data,
         string[] dataEx) {
         GPDomain gpDomain = new GPDomain(domainName);
         Gpo gpo = gpDomain.GetGpo(gpoName);
         if (gpo == null) {
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return false;
         }
         bool ret = false;
         Domain                  root    = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject       policyObj = new GroupPolicyObject();
         try {
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
               // write legacy data
            PolicyRegistrySetting policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, "LBPSettingData");
            if (policyRegistry != null) {
               policyRegistry.SetValue("LBPSettingData", data, RegistryValueKind.MultiString);
               policyObj.SetRegistrySetting(policyRegistry);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            }
               // write extension data
            policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, "LBPSettingDataEx");
            if (policyRegistry != null) {
               policyRegistry.SetValue("LBPSettingDataEx", dataEx, RegistryValueKind.MultiString);
               policyObj.SetRegistrySetting(policyRegistry);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            }
               // write xml mapping data
            policyRegistry = 
               policyObj.GetRegistrySetting(RegistryHive.LocalMachine, key, "LBPSettingDataXML");
            if (policyRegistry != null) {
               policyRegistry.SetValue("LBPSettingDataXML", dataXML, RegistryValueKind.String);
               policyObj.SetRegistrySetting(policyRegistry);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            }
         } catch (Exception err) {
            // The fallback builds one LocalMachine setting for key and reuses it for all three
            // values in the same order as above, saving after each one. It uses the two-argument
            // SetValue, without the value kinds passed in the main path.
            if (err is ArgumentException) {
               PolicyRegistrySetting policy = new PolicyRegistrySetting();
               policy.Hive              = RegistryHive.LocalMachine;
               policy.KeyPath           = key;
                policy.SetValue("LBPSettingData", data);
               policyObj.SetRegistrySetting(policy);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);

               policy.SetValue("LBPSettingDataEx", dataEx);
               policyObj.SetRegistrySetting(policy);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);

               policy.SetValue("LBPSettingDataXML", dataXML);
               policyObj.SetRegistrySetting(policy);
               policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
               ret = true;
            } else {
               ret = false;
            }
         } finally {
            policyObj.Dispose();
            root.Dispose();
         }
         return ret;
      }
      // Delete GPO Data
      public static void DeleteGPOData(
         string domainName,
         string gpoName,
         string key,
         string value) {
         // Routes like GetGPOData and swallows every exception, so the caller gets no sign of
         // whether the value was deleted.
         try{
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.DeletePolicySetting(key, value, gpoName);
            } else {
               DeleteSpecifiedGPOData(domainName, gpoName, key, value);
            }
         } catch (Exception ) {
         } finally {
         }
      }
      /// <summary>
      /// Removes one value from the domain GPO's LocalMachine settings and saves. If no GPO is
      /// found by name, it shows a message box and returns. Errors while opening, deleting or
      /// saving are swallowed, and disposal follows the try statement rather than sitting in
      /// finally. Exceptions from the GPO or domain lookup before the try block reach
      /// DeleteGPOData, which swallows them.
      /// </summary>
      private static void DeleteSpecifiedGPOData(
         string domainName,
         string gpoName,
         string key,
         string value){
         GPDomain		gpDomain = new GPDomain(domainName);
         Gpo  gpo = gpDomain.GetGpo(gpoName);
         if(gpo== null){
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return;
         }

         Domain                   root    = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject        policyObj = new GroupPolicyObject();
         try{
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            policyObj.DeleteValue(RegistryHive.LocalMachine, key, value);
            policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
         } catch (Exception) {
         }finally{
         }
         policyObj.Dispose();
         root.Dispose();
      }
      /// <summary>
      /// Deletes LBPSettingData, LBPSettingDataEx and LBPSettingDataXML from key in that order,
      /// saving after each. An exception stops the sequence, so the values after it are not deleted
      /// by this call, and the exception is swallowed.
      /// </summary>
      private static void DeleteAllLBPSpecifiedGPOData(
         string domainName,
         string gpoName,
         string key){
         GPDomain		gpDomain = new GPDomain(domainName);
         Gpo  gpo = gpDomain.GetGpo(gpoName);
         if(gpo== null){
            MessageBox.Show("failed to get gpo object about " + gpoName);
            return;
         }

         Domain                   root    = Domain.GetDomain(
            new DirectoryContext(DirectoryContextType.Domain, domainName));
         GroupPolicyObject        policyObj = new GroupPolicyObject();
         try{
            policyObj.OpenDSGpo(root, gpo.Id, false, true);
            policyObj.DeleteValue(RegistryHive.LocalMachine, key, "LBPSettingData");
            policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);

            policyObj.DeleteValue(RegistryHive.LocalMachine, key, "LBPSettingDataEx");
            policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);

            policyObj.DeleteValue(RegistryHive.LocalMachine, key, "LBPSettingDataXML");
            policyObj.Save(true, true, CGroupPolicyObject.REGISTRY_EXTENSION_GUID, CGroupPolicyObject.CLSID_GPESnapIn);
         } catch (Exception) {
         }finally{
         }
         policyObj.Dispose();
         root.Dispose();
      }
      /// <summary>
      /// Deletes all the LBP values through ComputerGroupPolicyObject or, when both names are
      /// given, through DeleteAllLBPSpecifiedGPOData, swallowing any exception.
      /// </summary>
      public static void DeleteAllLBPGPOData(
         string domainName,
         string gpoName,
         string key) {
         try{
            if (String.IsNullOrEmpty(gpoName) || 
                String.IsNullOrEmpty(domainName)) {
               ComputerGroupPolicyObject.DeleteAllLBPPolicySetting(key, gpoName);
            } else{
               DeleteAllLBPSpecifiedGPOData(domainName, gpoName, key);
            }
         } catch (Exception ) {
         } finally{
         }
      }
   }
}
