/*
 * A fixed-size WinForms dialog that edits three values under one policy key of a GPO. Every button
 * handler first calls GPOFound, which turns down only a named domain GPO that IsGPOExisted cannot
 * find. The handler then passes the raw text of the domain and GPO boxes straight to GPOOperation.
 * Load reads two multi-string values and one string into the boxes. OK writes all three and closes
 * with DialogResult.OK, and Delete removes them and empties the boxes. All controls are built in
 * code by AddTextBox and AddButton, and each gets a Name that the tests look it up by.
 */
using System;
using System.Windows.Forms;

namespace LBPSettingUI
{
   /// <summary>
   /// Loads, saves and deletes the three LBP values of a GPO through GPOOperation. With a domain
   /// name and a GPO name it works on that domain GPO; with either empty, on the local machine GPO.
   /// </summary>
   public class ConfigurationDialog : Form
   {
      private const string PolicyKey = @"SOFTWARE\Policies\LBPSetting";

      private TextBox DomainTextBox;
      private TextBox GPOTextBox;
      private TextBox DataTextBox;
      private TextBox DataExTextBox;
      private TextBox DataXMLTextBox;

      public ConfigurationDialog()
      {
         InitializeComponent();
      }

      /// <summary>
      /// A named domain GPO must exist before anything is read or written; the local GPO always
      /// does.
      /// </summary>
      private bool GPOFound()
      {
         // The lookup runs only when both boxes hold text; with just one filled in, the check is
         // skipped and true is returned.
         if (DomainTextBox.Text.Length > 0 && GPOTextBox.Text.Length > 0
             && !GPOOperation.IsGPOExisted(DomainTextBox.Text, GPOTextBox.Text))
         {
            MessageBox.Show("GPO " + GPOTextBox.Text + " was not found in " + DomainTextBox.Text);
            return false;
         }
         return true;
      }

      private void LoadButton_Click(object sender, EventArgs e)
      {
         if (!GPOFound())
         {
            return;
         }
         string[] data;
         string[] dataEx;
         string dataXML;
         GPOOperation.GetGPOData(DomainTextBox.Text, GPOTextBox.Text, PolicyKey, "LBPSettingData", out data);
         GPOOperation.GetGPOData(DomainTextBox.Text, GPOTextBox.Text, PolicyKey, "LBPSettingDataEx", out dataEx);
         GPOOperation.GetStringGPOData(DomainTextBox.Text, GPOTextBox.Text, PolicyKey, "LBPSettingDataXML", out dataXML);
         // A value the GPO does not hold reads back as null, as the tests show, so it becomes an
         // empty array and the box is left empty.
         DataTextBox.Lines = data ?? new string[0];
         DataExTextBox.Lines = dataEx ?? new string[0];
         DataXMLTextBox.Text = dataXML;
      }

      private void OKButton_Click(object sender, EventArgs e)
      {
         if (!GPOFound())
         {
            return;
         }
         // Each line of a data box becomes one string of its multi-string value.
         if (!GPOOperation.SetAllLBPGPOData(DomainTextBox.Text, GPOTextBox.Text, PolicyKey,
                                            DataXMLTextBox.Text, DataTextBox.Lines, DataExTextBox.Lines))
         {
            MessageBox.Show("Failed to save the LBP settings");
            return;
         }
         // Setting DialogResult before Close lets a caller of ShowDialog tell a save apart from a
         // cancel.
         this.DialogResult = DialogResult.OK;
         Close();
      }

      private void DeleteButton_Click(object sender, EventArgs e)
      {
         if (!GPOFound())
         {
            return;
         }
         GPOOperation.DeleteAllLBPGPOData(DomainTextBox.Text, GPOTextBox.Text, PolicyKey);
         // The boxes are emptied so they match the GPO after the delete.
         DataTextBox.Clear();
         DataExTextBox.Clear();
         DataXMLTextBox.Clear();
      }

      private void CancelDialogButton_Click(object sender, EventArgs e)
      {
         Close();
      }

      private TextBox AddTextBox(string label, string name, int top, int height)
      {
         Label caption = new Label();
         caption.AutoSize = true;
         // The label sits 3 pixels below the top of its box so that its text lines up with the box
         // text.
         caption.Location = new System.Drawing.Point(12, top + 3);
         caption.Text = label;
         this.Controls.Add(caption);

         TextBox textBox = new TextBox();
         textBox.Name = name;
         // A height above 20 marks the three 90-pixel data boxes as multi-line; the 20-pixel name
         // boxes stay single-line.
         textBox.Multiline = height > 20;
         textBox.ScrollBars = ScrollBars.Both;
         textBox.WordWrap = false;
         textBox.Location = new System.Drawing.Point(150, top);
         textBox.Size = new System.Drawing.Size(420, height);
         this.Controls.Add(textBox);
         return textBox;
      }

      private Button AddButton(string text, string name, int left, EventHandler click)
      {
         Button button = new Button();
         button.Name = name;
         button.Text = text;
         // All buttons share one row at y 370, inside the 405-pixel-high client area set in
         // InitializeComponent.
         button.Location = new System.Drawing.Point(left, 370);
         button.Size = new System.Drawing.Size(75, 23);
         button.Click += click;
         this.Controls.Add(button);
         return button;
      }

      /// <summary>
      /// The boxes are stacked down the form, with name boxes 26 pixels apart and data boxes 98
      /// apart. Making the Cancel button the form's CancelButton lets Esc close the dialog.
      /// </summary>
      private void InitializeComponent()
      {
         this.SuspendLayout();
         this.DomainTextBox = AddTextBox("Domain name:", "DomainTextBox", 12, 20);
         this.GPOTextBox = AddTextBox("GPO name:", "GPOTextBox", 38, 20);
         this.DataTextBox = AddTextBox("LBPSettingData:", "DataTextBox", 70, 90);
         this.DataExTextBox = AddTextBox("LBPSettingDataEx:", "DataExTextBox", 168, 90);
         this.DataXMLTextBox = AddTextBox("LBPSettingDataXML:", "DataXMLTextBox", 266, 90);
         AddButton("Load", "LoadButton", 12, new EventHandler(this.LoadButton_Click));
         AddButton("Delete", "DeleteButton", 93, new EventHandler(this.DeleteButton_Click));
         AddButton("OK", "OKButton", 414, new EventHandler(this.OKButton_Click));
         this.CancelButton = AddButton("Cancel", "CancelDialogButton", 495, new EventHandler(this.CancelDialogButton_Click));
         //
         // ConfigurationDialog
         //
         this.ClientSize = new System.Drawing.Size(582, 405);
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.StartPosition = FormStartPosition.CenterParent;
         this.Text = "Configure AutoConnect";
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
