/*
 * A fixed modal dialog whose buttons set DialogResult Yes or No, with Enter choosing Yes and
 * Escape choosing No.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElveRo
{
	/// <summary>
	/// Asks whether a mail without a subject is sent anyway; Yes sends it.
	/// </summary>
	public class EmptySubjectForm : Form
	{
		private Label labelMessage;
		private Button buttonYes;
		private Button buttonNo;

		public EmptySubjectForm()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelMessage = new Label();
			this.buttonYes = new Button();
			this.buttonNo = new Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.Location = new Point(24, 24);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new Size(300, 13);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "This message has no subject. Do you want to send it anyway?";
			// 
			// buttonYes
			// 
			this.buttonYes.DialogResult = DialogResult.Yes;
			this.buttonYes.Location = new Point(180, 60);
			this.buttonYes.Name = "buttonYes";
			this.buttonYes.Size = new Size(75, 23);
			this.buttonYes.TabIndex = 1;
			this.buttonYes.Text = "Yes";
			this.buttonYes.UseVisualStyleBackColor = true;
			// 
			// buttonNo
			// 
			this.buttonNo.DialogResult = DialogResult.No;
			this.buttonNo.Location = new Point(261, 60);
			this.buttonNo.Name = "buttonNo";
			this.buttonNo.Size = new Size(75, 23);
			this.buttonNo.TabIndex = 2;
			this.buttonNo.Text = "No";
			this.buttonNo.UseVisualStyleBackColor = true;
			// 
			// EmptySubjectForm
			// 
			this.AcceptButton = this.buttonYes;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonNo;
			this.ClientSize = new Size(360, 100);
			this.Controls.Add(this.buttonNo);
			this.Controls.Add(this.buttonYes);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmptySubjectForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "EvveTix alert";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
