/*
 * Checks the snap-in as the console would start it, and its registration by the installer.
 * ShowPolicyList takes the FormView that ConsoleHost.Program.ShowRootNode returns for a new
 * LBPSettingSnapIn and finds its PolicyListView control. The tests check the list's single row and
 * that a double click on the list opens ConfigurationDialog. They also check that
 * InstallUtilSupport writes the MMC registry key on install and removes it on uninstall.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Microsoft.Win32;
using Xunit;

namespace LBPSettingUI.Tests
{
   /// <summary>
   /// The snap-in as the console starts it, and its registration by InstallUtil.
   /// </summary>
   public class StartTests
   {
      private static ListView ShowPolicyList()
      {
         FormView view = ConsoleHost.Program.ShowRootNode(new LBPSettingSnapIn());
         return (ListView)view.Control.Controls["PolicyListView"];
      }

      [Fact]
      public void TheRootNodeListsConfigureAutoConnect()
      {
         ListViewItem row = Assert.Single(ShowPolicyList().Items.Cast<ListViewItem>());
         Assert.Equal("Configure AutoConnect", row.Text);
         Assert.Equal("User Interface for LBP (Location Based Printing) configuration", row.SubItems[1].Text);
      }

      [Fact]
      public void ADoubleClickOnTheListOpensTheDialog()
      {
         ListView list = ShowPolicyList();
         Form opened = null;
         // The test passes only if the double click keeps a message loop running until the dialog
         // closes. This WinForms timer ticks on that loop, finds the dialog in
         // Application.OpenForms and closes it.
         Timer timer = new Timer();
         timer.Interval = 100;
         timer.Tick += delegate
         {
            opened = Application.OpenForms.OfType<ConfigurationDialog>().FirstOrDefault();
            if (opened != null)
            {
               timer.Stop();
               opened.Close();
            }
         };
         timer.Start();

         // OnMouseDoubleClick is protected, so it is invoked through reflection, as a real
         // left-button double click at (10, 10) would raise it.
         typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0) });

         timer.Stop();
         Assert.NotNull(opened);
         // By the time the double click returns, the dialog must be disposed, not just hidden.
         Assert.True(opened.IsDisposed);
      }

      [Fact]
      public void InstallRegistersTheSnapInAndUninstallRemovesIt()
      {
         // The key name has the braced, lower-case form that Guid.ToString("B") gives, which is
         // how the installer builds it.
         const string key = @"SOFTWARE\Microsoft\MMC\SnapIns\FX:{3c0e2aaa-92be-4304-a766-ff248f394510}";
         InstallUtilSupport installer = new InstallUtilSupport();

         installer.Install(new Hashtable());
         using (RegistryKey registration = Registry.LocalMachine.OpenSubKey(key))
         {
            Assert.Equal(typeof(LBPSettingSnapIn).AssemblyQualifiedName, registration.GetValue("Type"));
            Assert.Equal("LBP Setting", registration.GetValue("DisplayName"));
            Assert.Equal(typeof(LBPSettingSnapIn).Assembly.Location, registration.GetValue("AssemblyPath"));
         }

         installer.Uninstall(new Hashtable());
         // After Uninstall, the whole key must be gone.
         Assert.Null(Registry.LocalMachine.OpenSubKey(key));
      }
   }
}
