/*
 * Connects the MMC form view to its SelectionControl: when initialized, it takes the hosted
 * control and fills it with a fixed one-row policy list.
 */
using System;

using Microsoft.ManagementConsole;

namespace LBPSettingUI
{
   public class SelectionFormView : FormView
   {
      private SelectionControl selectionControl = null;

      public SelectionFormView()
      {
      }

      protected override void OnInitialize(AsyncStatus status)
      {
         base.OnInitialize(status);

         // Get reference to the owning user control.
         this.selectionControl = (SelectionControl)base.Control;

         // Update the initial user control with data.
         Refresh();
      }

      /// <summary>
      /// Builds a single hard-coded row, policy name then description, matching the two columns
      /// RefreshData expects. OnInitialize must set selectionControl before this runs.
      /// </summary>
      protected void Refresh() {
         string[][] policies = new string[][]
         {
            new string[]{"Configure AutoConnect", "User Interface for LBP (Location Based Printing) configuration"}
         };
         this.selectionControl.RefreshData(policies);
      }

      protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action,
                                                AsyncStatus status)
      {
         string command = (string)((ActionsPaneItem)action).Tag;
      }
   }
}
