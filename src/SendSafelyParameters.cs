/*
 * A dialog that records the chosen send action and tree selection in public fields for the caller
 * to read after ShowDialog returns OK. The EvveTix tree is filled at load, and one level deeper
 * each time a node is about to expand, both through Helper.LoadEvveTixFolders with the stored
 * access token. Each radio button's Tag holds its EvveTixAction, which OK reads back from the
 * checked one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElveRo
{
	/// <summary>
	/// Chooses how a mail is sent securely; FileIn takes the folder and Attach the file chosen in
	/// the EvveTix tree.
	/// </summary>
	public class SendSafelyParameters : Form
	{
		private RadioButton radioButtonPortal;
		private RadioButton radioButtonSign;
		private CheckBox checkBoxLeaveAttachments;
		private RadioButton radioButtonCrypt;
		private RadioButton radioButtonEndToEnd;
		private RadioButton radioButtonFileIn;
		private RadioButton radioButtonAttach;
		private TreeView treeViewFolders;
		private Button buttonOK;
		private Button buttonCancel;

		public EvveTixAction action;
		public long FolderId;
		public long AttachFileId;
		public string AttachFileName;
		public bool LeaveAttachments;

		public SendSafelyParameters()
		{
			this.InitializeComponent();
		}

		private void SendSafelyParameters_Load(object sender, EventArgs e)
		{
			this.treeViewFolders.BeginUpdate();
			Helper.LoadEvveTixFolders(this.treeViewFolders, null, Properties.Settings.Default.AccessToken);
			this.treeViewFolders.EndUpdate();
		}

		private void treeViewFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			Helper.LoadEvveTixFolders(this.treeViewFolders, e.Node, Properties.Settings.Default.AccessToken);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Searches only radio buttons placed directly on the form; Portal starts checked, so
			// it is the action unless another is chosen.
			this.action = (EvveTixAction)this.Controls.OfType<RadioButton>().First(r => r.Checked).Tag;
			this.LeaveAttachments = this.checkBoxLeaveAttachments.Checked;
			var node = this.treeViewFolders.SelectedNode;
			// A node of type 2 fills the attach fields and leaves FolderId at its previous value;
			// any other node sets only FolderId.
			if (Helper.GetTreeItemType(node) == 2)
			{
				this.AttachFileId = Helper.GetTreeItemId(node);
				this.AttachFileName = Helper.GetTreeItemName(node);
			}
			else
			{
				this.FolderId = Helper.GetTreeItemId(node);
			}
			// OK has no DialogResult of its own, so setting it here closes the dialog after the
			// fields are filled.
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.radioButtonPortal = new RadioButton();
			this.radioButtonSign = new RadioButton();
			this.checkBoxLeaveAttachments = new CheckBox();
			this.radioButtonCrypt = new RadioButton();
			this.radioButtonEndToEnd = new RadioButton();
			this.radioButtonFileIn = new RadioButton();
			this.radioButtonAttach = new RadioButton();
			this.treeViewFolders = new TreeView();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// radioButtonPortal
			// 
			this.radioButtonPortal.AutoSize = true;
			this.radioButtonPortal.Checked = true;
			this.radioButtonPortal.Location = new Point(24, 20);
			this.radioButtonPortal.Name = "radioButtonPortal";
			this.radioButtonPortal.Size = new Size(200, 17);
			this.radioButtonPortal.TabIndex = 0;
			this.radioButtonPortal.Tag = EvveTixAction.Portal;
			this.radioButtonPortal.Text = "Portal Upload";
			// 
			// radioButtonSign
			// 
			this.radioButtonSign.AutoSize = true;
			this.radioButtonSign.Location = new Point(24, 44);
			this.radioButtonSign.Name = "radioButtonSign";
			this.radioButtonSign.Size = new Size(200, 17);
			this.radioButtonSign.TabIndex = 1;
			this.radioButtonSign.Tag = EvveTixAction.Sign;
			this.radioButtonSign.Text = "E-signature request";
			// 
			// checkBoxLeaveAttachments
			// 
			this.checkBoxLeaveAttachments.AutoSize = true;
			this.checkBoxLeaveAttachments.Location = new Point(44, 66);
			this.checkBoxLeaveAttachments.Name = "checkBoxLeaveAttachments";
			this.checkBoxLeaveAttachments.Size = new Size(200, 17);
			this.checkBoxLeaveAttachments.TabIndex = 2;
			this.checkBoxLeaveAttachments.Text = "Leave attachments in the email";
			// 
			// radioButtonCrypt
			// 
			this.radioButtonCrypt.AutoSize = true;
			this.radioButtonCrypt.Location = new Point(24, 90);
			this.radioButtonCrypt.Name = "radioButtonCrypt";
			this.radioButtonCrypt.Size = new Size(200, 17);
			this.radioButtonCrypt.TabIndex = 3;
			this.radioButtonCrypt.Tag = EvveTixAction.Crypt;
			this.radioButtonCrypt.Text = "Encrypt";
			// 
			// radioButtonEndToEnd
			// 
			this.radioButtonEndToEnd.AutoSize = true;
			this.radioButtonEndToEnd.Location = new Point(24, 114);
			this.radioButtonEndToEnd.Name = "radioButtonEndToEnd";
			this.radioButtonEndToEnd.Size = new Size(200, 17);
			this.radioButtonEndToEnd.TabIndex = 4;
			this.radioButtonEndToEnd.Tag = EvveTixAction.EndToEnd;
			this.radioButtonEndToEnd.Text = "End-to-end encryption (PGP)";
			// 
			// radioButtonFileIn
			// 
			this.radioButtonFileIn.AutoSize = true;
			this.radioButtonFileIn.Location = new Point(24, 138);
			this.radioButtonFileIn.Name = "radioButtonFileIn";
			this.radioButtonFileIn.Size = new Size(200, 17);
			this.radioButtonFileIn.TabIndex = 5;
			this.radioButtonFileIn.Tag = EvveTixAction.FileIn;
			this.radioButtonFileIn.Text = "File attachments in the selected folder";
			// 
			// radioButtonAttach
			// 
			this.radioButtonAttach.AutoSize = true;
			this.radioButtonAttach.Location = new Point(24, 162);
			this.radioButtonAttach.Name = "radioButtonAttach";
			this.radioButtonAttach.Size = new Size(200, 17);
			this.radioButtonAttach.TabIndex = 6;
			this.radioButtonAttach.Tag = EvveTixAction.Attach;
			this.radioButtonAttach.Text = "Attach the selected EvveTix file";
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.HideSelection = false;
			this.treeViewFolders.Location = new Point(24, 190);
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.Size = new Size(352, 220);
			this.treeViewFolders.TabIndex = 7;
			Helper.RedrawTreeAfterNodeMoves(this.treeViewFolders);
			this.treeViewFolders.BeforeExpand += new TreeViewCancelEventHandler(this.treeViewFolders_BeforeExpand);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new Point(220, 422);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(301, 422);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// SendSafelyParameters
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(400, 460);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.treeViewFolders);
			this.Controls.Add(this.radioButtonAttach);
			this.Controls.Add(this.radioButtonFileIn);
			this.Controls.Add(this.radioButtonEndToEnd);
			this.Controls.Add(this.radioButtonCrypt);
			this.Controls.Add(this.checkBoxLeaveAttachments);
			this.Controls.Add(this.radioButtonSign);
			this.Controls.Add(this.radioButtonPortal);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SendSafelyParameters";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Send Securely";
			this.Load += new EventHandler(this.SendSafelyParameters_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
