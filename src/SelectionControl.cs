using System.Windows.Forms; 
using System.ComponentModel;

using Microsoft.ManagementConsole;

namespace LBPSettingUI
{
   /// <summary>
   /// List of available policies shown inside the console form view; double-clicking opens the
   /// configuration dialog.
   /// </summary>
   public class SelectionControl : UserControl, IFormViewControl
   {
      // The owning selection form view.
      private SelectionFormView selectionFormView = null;

      private IContainer components;
      private ListView UserListView;

      //
      // Initialize the user control insert into the quickstart form view.
      //
      public SelectionControl()
      {
         // Required Windows Form Designer support
         InitializeComponent();

         // Dock the control and all child controls
         this.Dock = DockStyle.Fill;

         // This column setup runs after InitializeComponent, so it overrides the designer values;
         // grid lines end up off.
         UserListView.View = View.Details;

         ColumnHeader policyHeader = new ColumnHeader();

         policyHeader.Text = "Policy";
         policyHeader.Width = 150;

         UserListView.Columns.Add( policyHeader );

         ColumnHeader descriptionHeader = new ColumnHeader();

         descriptionHeader.Text = "Description";
         descriptionHeader.Width = 300;

         UserListView.Columns.Add( descriptionHeader );
         UserListView.GridLines = false;
      }

      /// <summary>
      /// The cast throws if the control is hosted by any other FormView type. Clearing the items
      /// leaves the actions pane empty for this view.
      /// </summary>
      void IFormViewControl.Initialize(FormView parentSelectionFormView)
      {
         // Save the reference to the owning node.
         this.selectionFormView = (SelectionFormView)parentSelectionFormView;

         // clear action panel
         this.selectionFormView.SelectionData.ActionsPaneItems.Clear();
      }

      /// <summary>
      /// Each row needs at least two strings, policy name then description; a shorter row throws.
      /// Existing items are replaced, not merged.
      /// </summary>
      public void RefreshData(string[][] users)
      {
         UserListView.Items.Clear();
         foreach (string[] p in users)
         {
            ListViewItem lvi = new ListViewItem();
            lvi.ImageIndex = 0;
            lvi.Text = p[0];
            lvi.SubItems.Add(p[1]);

            UserListView.Items.Add(lvi);
         }
      }

      /// <summary>
      /// Opens the dialog modally on any double-click, whichever row was hit.
      /// </summary>
      private void UserListView_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         ConfigurationDialog ConfigDialog = new ConfigurationDialog();
         ConfigDialog.ShowDialog();
         ConfigDialog.Dispose();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.components = new Container();
         this.UserListView = new ListView();
         this.SuspendLayout();
         //
         // UserListView
         //
         this.UserListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                  | AnchorStyles.Left | AnchorStyles.Right;
         this.UserListView.FullRowSelect = true;
         this.UserListView.GridLines = true;
         this.UserListView.Location = new System.Drawing.Point(0, 0);
         this.UserListView.Name = "UserListView";
         this.UserListView.Size = new System.Drawing.Size(121, 115);
         this.UserListView.TabIndex = 0;
         this.UserListView.View = View.Details;
         this.UserListView.MouseDoubleClick += new MouseEventHandler(this.UserListView_MouseDoubleClick);
         this.UserListView.GridLines = false;
         //
         // SelectionControl
         //
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.Controls.Add(this.UserListView);
         this.Name = "SelectionControl";
         this.ResumeLayout(false);
      }
   }
}
