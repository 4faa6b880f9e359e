/*
 * A dialog that the caller configures through SenderEmail and the two enabled flags before showing
 * it. After OK, the caller reads the action and FolderId from it. Load turns the flags into
 * enabled and checked radio buttons and fills the EvveTix tree. It passes the sender's address to
 * Helper.LoadEvveTixFolders both then and on each expansion.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElveRo
{
	/// <summary>
	/// Chooses what is done with a received mail: end-to-end or service decryption where enabled,
	/// or filing its attachments into the folder chosen in the EvveTix tree.
	/// </summary>
	public class ViewSafelyParameters : Form
	{
		private RadioButton radioButtonEndToEnd;
		private RadioButton radioButtonDecrypt;
		private RadioButton radioButtonFileIn;
		private TreeView treeViewFolders;
		private Button buttonOK;
		private Button buttonCancel;

		public string SenderEmail;
		public bool EndToEndEnabled;
		public bool DecryptEnabled;
		public EvveTixAction action;
		public long FolderId;

		public ViewSafelyParameters()
		{
			this.InitializeComponent();
		}

		private void ViewSafelyParameters_Load(object sender, EventArgs e)
		{
			this.radioButtonEndToEnd.Enabled = this.EndToEndEnabled;
			this.radioButtonDecrypt.Enabled = this.DecryptEnabled;
			// With both flags set, Decrypt is checked last, and checking it clears End-to-end
			// because they share the form; with neither, File in is checked.
			this.radioButtonEndToEnd.Checked = this.EndToEndEnabled;
			this.radioButtonDecrypt.Checked = this.DecryptEnabled;
			this.radioButtonFileIn.Checked = !this.EndToEndEnabled && !this.DecryptEnabled;
			this.treeViewFolders.BeginUpdate();
			Helper.LoadEvveTixFolders(this.treeViewFolders, null, Properties.Settings.Default.AccessToken, this.SenderEmail);
			this.treeViewFolders.EndUpdate();
		}

		private void treeViewFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			Helper.LoadEvveTixFolders(this.treeViewFolders, e.Node, Properties.Settings.Default.AccessToken, this.SenderEmail);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The action is the Tag of the checked radio button among the form's direct controls.
			this.action = (EvveTixAction)this.Controls.OfType<RadioButton>().First(r => r.Checked).Tag;
			// FolderId is read from the selected node whatever action is chosen.
			this.FolderId = Helper.GetTreeItemId(this.treeViewFolders.SelectedNode);
			// OK has no DialogResult of its own, so setting it here closes the dialog after the
			// fields are filled.
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.radioButtonEndToEnd = new RadioButton();
			this.radioButtonDecrypt = new RadioButton();
			this.radioButtonFileIn = new RadioButton();
			this.treeViewFolders = new TreeView();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// radioButtonEndToEnd
			// 
			this.radioButtonEndToEnd.AutoSize = true;
			this.radioButtonEndToEnd.Location = new Point(24, 20);
			this.radioButtonEndToEnd.Name = "radioButtonEndToEnd";
			this.radioButtonEndToEnd.Size = new Size(200, 17);
			this.radioButtonEndToEnd.TabIndex = 0;
			this.radioButtonEndToEnd.Tag = EvveTixAction.EndToEnd;
			this.radioButtonEndToEnd.Text = "End-to-end decryption (PGP)";
			// 
			// radioButtonDecrypt
			// 
			this.radioButtonDecrypt.AutoSize = true;
			this.radioButtonDecrypt.Location = new Point(24, 44);
			this.radioButtonDecrypt.Name = "radioButtonDecrypt";
			this.radioButtonDecrypt.Size = new Size(200, 17);
			this.radioButtonDecrypt.TabIndex = 1;
			this.radioButtonDecrypt.Tag = EvveTixAction.Decrypt;
			this.radioButtonDecrypt.Text = "Decrypt";
			// 
			// radioButtonFileIn
			// 
			this.radioButtonFileIn.AutoSize = true;
			this.radioButtonFileIn.Location = new Point(24, 68);
			this.radioButtonFileIn.Name = "radioButtonFileIn";
			this.radioButtonFileIn.Size = new Size(200, 17);
			this.radioButtonFileIn.TabIndex = 2;
			this.radioButtonFileIn.Tag = EvveTixAction.FileIn;
			this.radioButtonFileIn.Text = "File attachments in the selected folder";
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.HideSelection = false;
			this.treeViewFolders.Location = new Point(24, 96);
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.Size = new Size(352, 220);
			this.treeViewFolders.TabIndex = 3;
			Helper.RedrawTreeAfterNodeMoves(this.treeViewFolders);
			this.treeViewFolders.BeforeExpand += new TreeViewCancelEventHandler(this.treeViewFolders_BeforeExpand);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new Point(220, 328);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(301, 328);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// ViewSafelyParameters
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(400, 366);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.treeViewFolders);
			this.Controls.Add(this.radioButtonFileIn);
			this.Controls.Add(this.radioButtonDecrypt);
			this.Controls.Add(this.radioButtonEndToEnd);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ViewSafelyParameters";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "EvveTix";
			this.Load += new EventHandler(this.ViewSafelyParameters_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
