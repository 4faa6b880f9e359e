/*
 * A fixed, top-most progress dialog without a control box; SetProgress updates the bar and status
 * text, and any value of 100 or more closes it instead.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElveRo
{
	/// <summary>
	/// Shows the progress of a send or filing; progress 100 closes it.
	/// </summary>
	public class Wait : Form
	{
		private Label labelStatus;
		private ProgressBar progressBar;

		public Wait()
		{
			this.InitializeComponent();
		}

		public void SetProgress(int progress, string status)
		{
			if (progress >= 100)
			{
				this.Close();
				return;
			}
			this.progressBar.Value = progress;
			this.labelStatus.Text = status;
		}

		private void InitializeComponent()
		{
			this.labelStatus = new Label();
			this.progressBar = new ProgressBar();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new Point(24, 20);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new Size(0, 13);
			this.labelStatus.TabIndex = 0;
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(27, 44);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(306, 23);
			this.progressBar.TabIndex = 1;
			// 
			// Wait
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(360, 90);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelStatus);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "Wait";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "EvveTix";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
