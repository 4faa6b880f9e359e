/*
 * A fixed dialog that masks typed text with asterisks and exposes it through Password; OK gives
 * DialogResult.Yes, while Cancel or Escape gives No.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElveRo
{
	/// <summary>
	/// Asks for the password of the private PGP key; Yes decrypts with it.
	/// </summary>
	public class GetPasswordForm : Form
	{
		private Label labelPassword;
		private TextBox textBoxPassword;
		private Button buttonOK;
		private Button buttonCancel;

		public GetPasswordForm()
		{
			this.InitializeComponent();
		}

		public string Password
		{
			get { return this.textBoxPassword.Text; }
		}

		private void InitializeComponent()
		{
			this.labelPassword = new Label();
			this.textBoxPassword = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new Point(24, 20);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new Size(220, 13);
			this.labelPassword.TabIndex = 0;
			this.labelPassword.Text = "Enter the password of your private PGP key:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new Point(27, 40);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new Size(306, 20);
			this.textBoxPassword.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = DialogResult.Yes;
			this.buttonOK.Location = new Point(177, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.No;
			this.buttonCancel.Location = new Point(258, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// GetPasswordForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 110);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GetPasswordForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "End-to-end";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
