/*
 * Declares the MMC snap-in. Its attribute carries the registration Guid, display name and
 * description. Its constructor builds a single root scope node whose only view, made the default,
 * is a form view that pairs SelectionFormView with the SelectionControl it shows.
 */
using Microsoft.ManagementConsole;

namespace LBPSettingUI
{
   /// <summary>
   /// The snap-in that the console starts; its root node shows SelectionFormView.
   /// </summary>
   [SnapInSettings("{3C0E2AAA-92BE-4304-A766-FF248F394510}",
      DisplayName = "LBP Setting",
      Description = "Configures Location Based Printing (LBP) in a group policy object")]
   public class LBPSettingSnapIn : SnapIn
   {
      public LBPSettingSnapIn()
      {
         this.RootNode = new ScopeNode();
         this.RootNode.DisplayName = "LBP Setting";

         FormViewDescription formViewDescription = new FormViewDescription();
         formViewDescription.DisplayName = "Policies";
         formViewDescription.ViewType = typeof(SelectionFormView);
         formViewDescription.ControlType = typeof(SelectionControl);

         this.RootNode.ViewDescriptions.Add(formViewDescription);
         this.RootNode.ViewDescriptions.DefaultIndex = 0;
      }
   }
}
