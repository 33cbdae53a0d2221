// Stand-in for Microsoft.GroupPolicy (the GPMC managed API) and for
// System.DirectoryServices.ActiveDirectory: no domain controller is at hand, so the domains and
// their GPOs live in the folder that LBP_GPO_STORE names. Each domain is a folder there, each GPO a
// folder in it by display name, holding "id" (the GPO's Guid) and "registry.xml" (its computer
// registry settings, written on Save).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Win32;

namespace System.DirectoryServices.ActiveDirectory
{
   public enum DirectoryContextType
   {
      Domain
   }

   public class DirectoryContext
   {
      /// <summary>
      /// contextType is ignored in this stub, unlike the real DirectoryContext, which keeps it as
      /// its ContextType.
      /// </summary>
      public DirectoryContext(DirectoryContextType contextType, string name)
      {
         Name = name;
      }

      public string Name { get; private set; }
   }

   public class Domain : IDisposable
   {
      private Domain(string name)
      {
         Name = name;
      }

      public string Name { get; private set; }

      public static Domain GetDomain(DirectoryContext context)
      {
         // The real GetDomain contacts a domain controller and throws
         // ActiveDirectoryObjectNotFoundException when the domain cannot be reached. This stub
         // does no lookup, so any name gives a Domain.
         return new Domain(context.Name);
      }

      public void Dispose()
      {
      }
   }
}

namespace Microsoft.GroupPolicy
{
   using System.DirectoryServices.ActiveDirectory;

   public class GPDomain
   {
      public GPDomain(string domainName)
      {
         string store = Environment.GetEnvironmentVariable("LBP_GPO_STORE");
         if (String.IsNullOrEmpty(store))
         {
            throw new InvalidOperationException("LBP_GPO_STORE does not name the GPO store folder");
         }
         Folder = Path.Combine(store, domainName);
      }

      internal string Folder { get; private set; }

      /// <summary>
      /// Throws ArgumentException when the domain holds no GPO of that display name.
      /// </summary>
      public Gpo GetGpo(string displayName)
      {
         string gpoFolder = Path.Combine(Folder, displayName);
         if (!Directory.Exists(gpoFolder))
         {
            throw new ArgumentException("No GPO named " + displayName, "displayName");
         }
         return new Gpo(new Guid(File.ReadAllText(Path.Combine(gpoFolder, "id")).Trim()), gpoFolder);
      }
   }

   public class Gpo
   {
      internal Gpo(Guid id, string folder)
      {
         Id = id;
         Folder = folder;
      }

      public Guid Id { get; private set; }
      internal string Folder { get; private set; }
   }

   public abstract class RegistrySetting
   {
      public RegistryHive Hive { get; set; }
      public string KeyPath { get; set; }
      public string ValueName { get; set; }
      public object Value { get; private set; }
      public RegistryValueKind Type { get; private set; }

      public void SetValue(string valueName, string value)
      {
         SetValue(valueName, value, RegistryValueKind.String);
      }

      public void SetValue(string valueName, string[] value)
      {
         SetValue(valueName, value, RegistryValueKind.MultiString);
      }

      public void SetValue(string valueName, string value, RegistryValueKind type)
      {
         ValueName = valueName;
         Value = value;
         Type = type;
      }

      public void SetValue(string valueName, ICollection value, RegistryValueKind type)
      {
         ValueName = valueName;
         Value = value.Cast<string>().ToArray();
         Type = type;
      }

      public string GetStringValue()
      {
         return (string)Value;
      }

      public string[] GetMultiStringValue()
      {
         return (string[])Value;
      }
   }

   public class PolicyRegistrySetting : RegistrySetting
   {
      internal PolicyRegistrySetting Copy()
      {
         return (PolicyRegistrySetting)MemberwiseClone();
      }
   }

   /// <summary>
   /// One GPO opened from the store; its settings are read on OpenDSGpo and written on Save.
   /// </summary>
   public sealed class GroupPolicyObject : IDisposable
   {
      private const string SettingsFile = "registry.xml";

      private string folder;
      private readonly List<PolicyRegistrySetting> settings = new List<PolicyRegistrySetting>();

      public void OpenDSGpo(Domain domain, Guid gpoId, bool readOnly, bool loadRegistry)
      {
         GPDomain gpDomain = new GPDomain(domain.Name);
         folder = Directory.GetDirectories(gpDomain.Folder)
            .Select(name => gpDomain.GetGpo(Path.GetFileName(name)))
            .Where(gpo => gpo.Id == gpoId)
            .Select(gpo => gpo.Folder)
            .FirstOrDefault();
         if (folder == null)
         {
            throw new DirectoryNotFoundException("No GPO " + gpoId.ToString("B") + " in " + domain.Name);
         }
         string file = Path.Combine(folder, SettingsFile);
         if (!loadRegistry || !File.Exists(file))
         {
            return;
         }
         foreach (XElement element in XDocument.Load(file).Root.Elements("Setting"))
         {
            PolicyRegistrySetting setting = new PolicyRegistrySetting();
            setting.Hive = RegistryHive.LocalMachine;
            setting.KeyPath = (string)element.Attribute("Key");
            RegistryValueKind kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), (string)element.Attribute("Kind"));
            string[] strings = element.Elements("String").Select(s => s.Value).ToArray();
            if (kind == RegistryValueKind.MultiString)
            {
               setting.SetValue((string)element.Attribute("ValueName"), strings, kind);
            }
            else
            {
               setting.SetValue((string)element.Attribute("ValueName"), strings.Single(), kind);
            }
            settings.Add(setting);
         }
      }

      /// <summary>
      /// Throws ArgumentException when the GPO holds no setting for that value.
      /// </summary>
      public PolicyRegistrySetting GetRegistrySetting(RegistryHive hive, string keyPath, string valueName)
      {
         return Find(keyPath, valueName).Copy();
      }

      public void SetRegistrySetting(PolicyRegistrySetting registrySetting)
      {
         settings.RemoveAll(s => Matches(s, registrySetting.KeyPath, registrySetting.ValueName));
         settings.Add(registrySetting.Copy());
      }

      public void DeleteValue(RegistryHive hive, string keyPath, string valueName)
      {
         settings.Remove(Find(keyPath, valueName));
      }

      public void Save(bool machine, bool add, Guid extensionGuid, Guid snapInGuid)
      {
         XElement root = new XElement("Registry", settings.Select(s => new XElement("Setting",
            new XAttribute("Key", s.KeyPath),
            new XAttribute("ValueName", s.ValueName),
            new XAttribute("Kind", s.Type),
            (s.Value as string[] ?? new[] { (string)s.Value }).Select(v => new XElement("String", v)))));
         XmlWriterSettings format = new XmlWriterSettings();
         format.Indent = true;
         format.NewLineHandling = NewLineHandling.Entitize;
         using (XmlWriter writer = XmlWriter.Create(Path.Combine(folder, SettingsFile), format))
         {
            root.Save(writer);
         }
      }

      public void Dispose()
      {
      }

      private PolicyRegistrySetting Find(string keyPath, string valueName)
      {
         PolicyRegistrySetting setting = settings.FirstOrDefault(s => Matches(s, keyPath, valueName));
         if (setting == null)
         {
            throw new ArgumentException("No setting for " + keyPath + "\\" + valueName);
         }
         return setting;
      }

      // Registry key paths and value names are not case-sensitive.
      private static bool Matches(RegistrySetting setting, string keyPath, string valueName)
      {
         return String.Equals(setting.KeyPath, keyPath, StringComparison.OrdinalIgnoreCase)
            && String.Equals(setting.ValueName, valueName, StringComparison.OrdinalIgnoreCase);
      }
   }
}
