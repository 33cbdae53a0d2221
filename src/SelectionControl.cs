/*
 * Hosts a details-view ListView of policies and their descriptions inside the MMC selection form
 * view. MMC calls Initialize, which stores the owning SelectionFormView and empties its actions
 * pane. The view then calls RefreshData to fill the rows. Double-clicking the list opens a modal
 * ConfigurationDialog and disposes it once it closes.
 */
using System.Windows.Forms; 
using System.ComponentModel;

using Microsoft.ManagementConsole;

namespace LBPSettingUI
{
   public class SelectionControl : UserControl, IFormViewControl
   {
      // The owning selection form view.
      private SelectionFormView selectionFormView = null;

      private IContainer components;
      private ListView PolicyListView;

      //
      // Initialize the user control inserted into the selection form view.
      //
      public SelectionControl()
      {
         // Required Windows Form Designer support
         InitializeComponent();

         // Dock the control and all child controls
         this.Dock = DockStyle.Fill;

         // The constructor runs after InitializeComponent, re-applies the details view and adds
         // two columns. Their order matches RefreshData: column 0 shows the item text and column 1
         // shows the first sub-item.
         PolicyListView.View = View.Details;

         ColumnHeader policyHeader = new ColumnHeader();

         policyHeader.Text = "Policy";
         policyHeader.Width = 150;

         PolicyListView.Columns.Add( policyHeader );

         ColumnHeader descriptionHeader = new ColumnHeader();

         descriptionHeader.Text = "Description";
         descriptionHeader.Width = 300;

         PolicyListView.Columns.Add( descriptionHeader );
         PolicyListView.GridLines = false;
      }

      void IFormViewControl.Initialize(FormView parentSelectionFormView)
      {
         // Save the reference to the owning node.
         this.selectionFormView = (SelectionFormView)parentSelectionFormView;

         // clear action panel
         this.selectionFormView.SelectionData.ActionsPaneItems.Clear();
      }

      /// <summary>
      /// Replaces every row. Each inner array needs at least two strings, p[0] for the Policy
      /// column and p[1] for the Description column, or indexing throws. A null policies array also
      /// throws.
      /// </summary>
      public void RefreshData(string[][] policies)
      {
         PolicyListView.Items.Clear();
         foreach (string[] p in policies)
         {
            ListViewItem lvi = new ListViewItem();
            lvi.ImageIndex = 0;
            lvi.Text = p[0];
            lvi.SubItems.Add(p[1]);

            PolicyListView.Items.Add(lvi);
         }
      }

      /// <summary>
      /// The handler ignores sender and mouse position, so the same dialog opens whichever row is
      /// double-clicked. ShowDialog blocks until the dialog closes, and Dispose frees it
      /// afterwards.
      /// </summary>
      private void PolicyListView_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         ConfigurationDialog configDialog = new ConfigurationDialog();
         configDialog.ShowDialog();
         configDialog.Dispose();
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
         this.PolicyListView = new ListView();
         this.SuspendLayout();
         //
         // PolicyListView
         //
         this.PolicyListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                  | AnchorStyles.Left | AnchorStyles.Right;
         this.PolicyListView.FullRowSelect = true;
         this.PolicyListView.GridLines = true;
         this.PolicyListView.Location = new System.Drawing.Point(0, 0);
         this.PolicyListView.Name = "PolicyListView";
         this.PolicyListView.Size = new System.Drawing.Size(121, 115);
         this.PolicyListView.TabIndex = 0;
         this.PolicyListView.View = View.Details;
         this.PolicyListView.MouseDoubleClick += new MouseEventHandler(this.PolicyListView_MouseDoubleClick);
         this.PolicyListView.GridLines = false;
         //
         // SelectionControl
         //
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.Controls.Add(this.PolicyListView);
         this.Name = "SelectionControl";
         this.ResumeLayout(false);
      }
   }
}
