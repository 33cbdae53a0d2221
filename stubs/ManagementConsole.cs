// Stand-in for Microsoft.ManagementConsole (MMC 3.0), which is a part of Windows: only the members
// that the snap-in calls. SnapInInstaller really writes the registration to the registry.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Configuration.Install;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Microsoft.ManagementConsole
{
   /// <summary>
   /// Models the MMC 3.0 types the snap-in uses as plain properties and collections. A SnapIn's
   /// RootNode holds ViewDescriptions, and DefaultIndex picks the default one. FormView.Initialize
   /// stores the control, lets it learn its view through IFormViewControl, and then calls
   /// OnInitialize. SnapInInstaller scans the assembly of its own runtime type for SnapIn
   /// subclasses that carry SnapInSettings, and it writes or deletes one registry key per Guid.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public sealed class SnapInSettingsAttribute : Attribute
   {
      public SnapInSettingsAttribute(string snapInGuid)
      {
         Guid = new Guid(snapInGuid);
      }

      public Guid Guid { get; private set; }
      public string DisplayName { get; set; }
      public string Description { get; set; }
   }

   public abstract class SnapIn
   {
      public ScopeNode RootNode { get; set; }
   }

   public class ScopeNode
   {
      public ScopeNode()
      {
         ViewDescriptions = new ViewDescriptionCollection();
      }

      public string DisplayName { get; set; }
      public ViewDescriptionCollection ViewDescriptions { get; private set; }
   }

   public abstract class ViewDescription
   {
      public string DisplayName { get; set; }
      public Type ViewType { get; set; }
   }

   public sealed class FormViewDescription : ViewDescription
   {
      public Type ControlType { get; set; }
   }

   public sealed class ViewDescriptionCollection : Collection<ViewDescription>
   {
      public int DefaultIndex { get; set; }
   }

   public interface IFormViewControl
   {
      void Initialize(FormView view);
   }

   public class AsyncStatus
   {
   }

   public class ActionsPaneItem
   {
      public object Tag { get; set; }
   }

   public class Action : ActionsPaneItem
   {
   }

   public sealed class ActionsPaneItemCollection : Collection<ActionsPaneItem>
   {
   }

   public sealed class SelectionData
   {
      public SelectionData()
      {
         ActionsPaneItems = new ActionsPaneItemCollection();
      }

      public ActionsPaneItemCollection ActionsPaneItems { get; private set; }
   }

   public class FormView
   {
      public FormView()
      {
         SelectionData = new SelectionData();
      }

      public Control Control { get; private set; }
      public SelectionData SelectionData { get; private set; }

      protected virtual void OnInitialize(AsyncStatus status)
      {
      }

      protected virtual void OnSelectionAction(Action action, AsyncStatus status)
      {
      }

      // The console's part: the control learns its view first, then the view is initialized.
      internal void Initialize(Control control)
      {
         Control = control;
         ((IFormViewControl)control).Initialize(this);
         OnInitialize(new AsyncStatus());
      }
   }

   /// <summary>
   /// Registers each snap-in class of the installer's assembly that carries SnapInSettings under
   /// HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MMC\SnapIns\FX:{guid}; uninstalling removes that key.
   /// </summary>
   public class SnapInInstaller : Installer
   {
      private const string SnapInsKey = @"SOFTWARE\Microsoft\MMC\SnapIns\FX:";

      public override void Install(IDictionary stateSaver)
      {
         base.Install(stateSaver);
         foreach (Type type in GetType().Assembly.GetTypes())
         {
            SnapInSettingsAttribute settings = Settings(type);
            if (settings != null)
            {
               using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SnapInsKey + settings.Guid.ToString("B")))
               {
                  key.SetValue("DisplayName", settings.DisplayName ?? "");
                  key.SetValue("Description", settings.Description ?? "");
                  key.SetValue("Type", type.AssemblyQualifiedName);
                  key.SetValue("AssemblyPath", type.Assembly.Location);
               }
            }
         }
      }

      public override void Uninstall(IDictionary savedState)
      {
         base.Uninstall(savedState);
         Unregister();
      }

      // Mono's installutil /u calls Install, never Uninstall, between OnBeforeUninstall and
      // OnAfterUninstall, so the registration is removed here too.
      protected override void OnAfterUninstall(IDictionary savedState)
      {
         base.OnAfterUninstall(savedState);
         Unregister();
      }

      private void Unregister()
      {
         foreach (Type type in GetType().Assembly.GetTypes())
         {
            SnapInSettingsAttribute settings = Settings(type);
            if (settings != null)
            {
               Registry.LocalMachine.DeleteSubKeyTree(SnapInsKey + settings.Guid.ToString("B"), false);
            }
         }
      }

      private static SnapInSettingsAttribute Settings(Type type)
      {
         if (!typeof(SnapIn).IsAssignableFrom(type))
         {
            return null;
         }
         return (SnapInSettingsAttribute)Attribute.GetCustomAttribute(type, typeof(SnapInSettingsAttribute));
      }
   }
}
