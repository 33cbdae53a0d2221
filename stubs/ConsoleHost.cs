// Stand-in for the Microsoft Management Console host program (mmc.exe): it does the console's part
// for one snap-in and no more. Usage: mono Stubs.exe path/to/LBPSettingUI.dll
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

namespace ConsoleHost
{
   public static class Program
   {
      [STAThread]
      public static void Main(string[] args)
      {
         Type type = Assembly.LoadFrom(args[0]).GetTypes().First(
            t => typeof(SnapIn).IsAssignableFrom(t) && Attribute.IsDefined(t, typeof(SnapInSettingsAttribute)));
         SnapIn snapIn = (SnapIn)Activator.CreateInstance(type);
         FormView view = ShowRootNode(snapIn);

         Form window = new Form();
         window.Text = snapIn.RootNode.DisplayName;
         window.ClientSize = new System.Drawing.Size(480, 240);
         window.Controls.Add(view.Control);
         Application.Run(window);
      }

      /// <summary>
      /// Creates the root node's default form view and its control, and joins them as the console
      /// does.
      /// </summary>
      public static FormView ShowRootNode(SnapIn snapIn)
      {
         ViewDescriptionCollection views = snapIn.RootNode.ViewDescriptions;
         FormViewDescription description = (FormViewDescription)views[views.DefaultIndex];
         FormView view = (FormView)Activator.CreateInstance(description.ViewType);
         view.Initialize((Control)Activator.CreateInstance(description.ControlType));
         return view;
      }
   }
}
