/*
 * Drives ConfigurationDialog through its named controls against the domain GPO of the GpoStore
 * fixture. Open shows the dialog and fills the two name boxes, and Box and Click find controls by
 * the Names that AddTextBox and AddButton gave them. Results are checked by reading the GPO back
 * through ReadLBPValues and GPOOperation.
 */
using System.Windows.Forms;

using Xunit;

using static LBPSettingUI.Tests.GpoStore;

namespace LBPSettingUI.Tests
{
   /// <summary>
   /// The dialog's own buttons on a domain GPO of a store in a temporary folder.
   /// </summary>
   public class ConfigurationDialogTests : IClassFixture<GpoStore>
   {
      /// <summary>
      /// Taking the fixture makes xUnit create the GpoStore for this class; its Domain, Gpo and Key
      /// are reached through the static import.
      /// </summary>
      public ConfigurationDialogTests(GpoStore store)
      {
      }

      private static ConfigurationDialog Open()
      {
         ConfigurationDialog dialog = new ConfigurationDialog();
         // PerformClick does nothing on a button whose form is not visible, so the dialog is shown
         // before any button is clicked.
         dialog.Show();
         Box(dialog, "DomainTextBox").Text = Domain;
         Box(dialog, "GPOTextBox").Text = Gpo;
         return dialog;
      }

      private static TextBox Box(Form dialog, string name)
      {
         return (TextBox)dialog.Controls[name];
      }

      private static void Click(Form dialog, string name)
      {
         ((Button)dialog.Controls[name]).PerformClick();
      }

      [Fact]
      public void OKSavesWhatTheBoxesHold()
      {
         ConfigurationDialog dialog = Open();
         Box(dialog, "DataTextBox").Lines = new[] { "printer1", "printer2" };
         Box(dialog, "DataExTextBox").Lines = new[] { "ex1", "ex2", "ex3" };
         Box(dialog, "DataXMLTextBox").Text = "<map/>";

         Click(dialog, "OKButton");

         Assert.Equal(DialogResult.OK, dialog.DialogResult);
         string[] data;
         string[] dataEx;
         string dataXML;
         ReadLBPValues(out data, out dataEx, out dataXML);
         Assert.Equal(new[] { "printer1", "printer2" }, data);
         Assert.Equal(new[] { "ex1", "ex2", "ex3" }, dataEx);
         Assert.Equal("<map/>", dataXML);
      }

      [Fact]
      public void LoadFillsTheBoxesAndDeleteRemovesTheValues()
      {
         // The values are written through GPOOperation rather than the dialog, so Load is tested
         // on its own.
         GPOOperation.SetAllLBPGPOData(Domain, Gpo, Key, "<xml/>", new[] { "a", "b" }, new[] { "c", "d" });
         ConfigurationDialog dialog = Open();

         Click(dialog, "LoadButton");
         Assert.Equal(new[] { "a", "b" }, Box(dialog, "DataTextBox").Lines);
         Assert.Equal(new[] { "c", "d" }, Box(dialog, "DataExTextBox").Lines);
         Assert.Equal("<xml/>", Box(dialog, "DataXMLTextBox").Text);

         Click(dialog, "DeleteButton");
         // Delete must both empty the boxes and leave the GPO reading null for the value.
         Assert.Equal("", Box(dialog, "DataTextBox").Text);
         string[] data;
         GPOOperation.GetGPOData(Domain, Gpo, Key, "LBPSettingData", out data);
         Assert.Null(data);
         dialog.Close();
      }
   }
}
