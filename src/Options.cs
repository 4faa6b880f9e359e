/*
 * Options dialog that reports whether an access token is stored and, when one is, lets the user
 * manage a PGP key pair kept in application settings. Every handler changes and saves settings,
 * then calls RefreshTokenAndPgpLabel to redraw the form from them. Generating keys builds an RSA
 * 2048 pair from the entered identity and password, saves both rings, then publishes the public
 * ring to the server with the token as a bearer header.
 */
using IO.Swagger.Api;

using Safester.CryptoLibrary.Api;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveRo
{
	public class Options : Form
	{
		private IContainer components;
		private Label labelAuth;
		private Button buttonRevokeToken;
		private Button buttonClose;
		private Label label1;
		private Label label2;
		private TextBox textBoxPrivatePgpKey;
		private Label label3;
		private TextBox textBoxPublicPgpKey;
		private Button buttonRevokePgpKeys;
		private Button buttonGeneratePgpKeys;
		private OpenFileDialog openFileDialog1;
		private TextBox textBoxPgpPassword;
		private Label label4;
		private Label label5;
		private TextBox textBoxPgpIdentity;

		public Options()
		{
			this.InitializeComponent();
		}

		private void buttonRevokeToken_Click(object sender, EventArgs e)
		{
			// Clearing the token touches only local settings; the refresh then hides the PGP
			// section.
			Properties.Settings.Default.AccessToken = "";
			Properties.Settings.Default.Save();
			this.RefreshTokenAndPgpLabel();
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void Options_Load(object sender, EventArgs e)
		{
			this.RefreshTokenAndPgpLabel();
		}

		/// <summary>
		/// Controls are hidden here but never shown again, so once the token is gone the PGP
		/// section stays hidden while this form instance is open.
		/// </summary>
		private void RefreshTokenAndPgpLabel()
		{
			this.labelAuth.Text = string.IsNullOrEmpty(Properties.Settings.Default.AccessToken) ? "No Auth data" : "Access Token has been received";

			if (string.IsNullOrEmpty(Properties.Settings.Default.AccessToken))
			{
				this.label1.Hide();
				this.label2.Hide();
				this.textBoxPrivatePgpKey.Hide();
				this.label3.Hide();
				this.textBoxPublicPgpKey.Hide();
				this.buttonRevokePgpKeys.Hide();
				this.buttonGeneratePgpKeys.Hide();
				this.textBoxPgpPassword.Hide();
				this.label4.Hide();
				this.label5.Hide();
				this.textBoxPgpIdentity.Hide();
			}
			else
			{
				// The private ring is never displayed; any stored value shows as a mask.
				this.textBoxPrivatePgpKey.Text = string.IsNullOrEmpty(Properties.Settings.Default.PrivatePgpKey) ? "" : "***";
				this.textBoxPublicPgpKey.Text = Properties.Settings.Default.PublicPgpKey;
				// Generate is enabled only when both rings are empty, so existing keys must be
				// revoked first.
				this.buttonGeneratePgpKeys.Enabled = string.IsNullOrEmpty(Properties.Settings.Default.PrivatePgpKey) && string.IsNullOrEmpty(Properties.Settings.Default.PublicPgpKey);
				// The password is cleared on every refresh and is not kept in settings by this
				// form.
				this.textBoxPgpPassword.Text = "";
			}
		}

		private void buttonRevokePgpKeys_Click(object sender, EventArgs e)
		{
			Properties.Settings.Default.PrivatePgpKey = "";
			Properties.Settings.Default.PublicPgpKey = "";
			Properties.Settings.Default.Save();
			this.RefreshTokenAndPgpLabel();
		}

		private void buttonGeneratePgpKeys_Click(object sender, EventArgs e)
		{
			// Both checks must pass before any key work starts; the first empty field found is
			// reported and nothing is saved.
			if (string.IsNullOrEmpty(this.textBoxPgpIdentity.Text))
			{
				MessageBox.Show("Please specify identity", "EvveTix alert");
				return;
			}
			if (string.IsNullOrEmpty(this.textBoxPgpPassword.Text))
			{
				MessageBox.Show("Please specify password", "EvveTix alert");
				return;
			}

			var id = this.textBoxPgpIdentity.Text;
			var password = this.textBoxPgpPassword.Text.ToCharArray();

			var keyPairGenerator = new PgpKeyPairGenerator(id, password, PublicKeyAlgorithm.RSA, PublicKeyLength.Length2048);
			var pair = keyPairGenerator.Generate();
			Properties.Settings.Default.PrivatePgpKey = pair.PrivateKeyRing;
			Properties.Settings.Default.PublicPgpKey = pair.PublicKeyRing;
			Properties.Settings.Default.Save();

			// The pair is saved before publishing; if publishing fails, the unpublished pair is
			// cleared again, so Generate stays open for another try.
			try
			{
				this.AddPublicPgpKeyToWebSite();
			}
			catch (Exception ex)
			{
				Properties.Settings.Default.PrivatePgpKey = "";
				Properties.Settings.Default.PublicPgpKey = "";
				Properties.Settings.Default.Save();
				MessageBox.Show(ex.Message, "EvveTix alert");
			}

			this.RefreshTokenAndPgpLabel();
		}

		/// <summary>
		/// Throws on a non-success status or when the response explicitly reports Success false; a
		/// missing Success value counts as success. The generate handler relies on these exceptions
		/// to clear the saved pair.
		/// </summary>
		private void AddPublicPgpKeyToWebSite()
		{
			var api = new EmailApi();
			api.Configuration.AddDefaultHeader("Authorization", "Bearer " + Properties.Settings.Default.AccessToken);

			var response = api.EmailEncryptionEndToEndPublicKeyReplacePostWithHttpInfo(Properties.Settings.Default.PublicPgpKey);
			if (response.StatusCode != ThisAddIn.HTTP_SUCCESS_CODE)
				throw new Exception("Can't set public key.");

			if (response.Data.Success.HasValue && !response.Data.Success.Value)
				throw new Exception("Can't perform operation because of error.");
		}

		/// <summary>
		/// Releases designer-created components before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// PGP controls are created visible here; only RefreshTokenAndPgpLabel hides them, on load,
		/// when no token is stored.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Options));
			this.labelAuth = new Label();
			this.buttonRevokeToken = new Button();
			this.buttonClose = new Button();
			this.label1 = new Label();
			this.label2 = new Label();
			this.textBoxPrivatePgpKey = new TextBox();
			this.label3 = new Label();
			this.textBoxPublicPgpKey = new TextBox();
			this.buttonRevokePgpKeys = new Button();
			this.buttonGeneratePgpKeys = new Button();
			this.openFileDialog1 = new OpenFileDialog();
			this.textBoxPgpPassword = new TextBox();
			this.label4 = new Label();
			this.label5 = new Label();
			this.textBoxPgpIdentity = new TextBox();
			this.SuspendLayout();
			// 
			// labelAuth
			// 
			this.labelAuth.AutoSize = true;
			this.labelAuth.Location = new Point(27, 27);
			this.labelAuth.Name = "labelAuth";
			this.labelAuth.Size = new Size(70, 13);
			this.labelAuth.TabIndex = 0;
			this.labelAuth.Text = "No Auth data";
			// 
			// buttonRevokeToken
			// 
			this.buttonRevokeToken.Location = new Point(27, 51);
			this.buttonRevokeToken.Name = "buttonRevokeToken";
			this.buttonRevokeToken.Size = new Size(177, 23);
			this.buttonRevokeToken.TabIndex = 1;
			this.buttonRevokeToken.Text = "Revoke Access Token";
			this.buttonRevokeToken.UseVisualStyleBackColor = true;
			this.buttonRevokeToken.Click += new EventHandler(this.buttonRevokeToken_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new Point(407, 509);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new Size(75, 23);
			this.buttonClose.TabIndex = 13;
			this.buttonClose.Text = "Close";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(27, 98);
			this.label1.Name = "label1";
			this.label1.Size = new Size(174, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "PGP Encryption - Key Management";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(27, 150);
			this.label2.Name = "label2";
			this.label2.Size = new Size(63, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Private key:";
			// 
			// textBoxPrivatePgpKey
			// 
			this.textBoxPrivatePgpKey.Location = new Point(27, 169);
			this.textBoxPrivatePgpKey.Multiline = true;
			this.textBoxPrivatePgpKey.Name = "textBoxPrivatePgpKey";
			this.textBoxPrivatePgpKey.ReadOnly = true;
			this.textBoxPrivatePgpKey.Size = new Size(452, 94);
			this.textBoxPrivatePgpKey.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(27, 270);
			this.label3.Name = "label3";
			this.label3.Size = new Size(59, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Public key:";
			// 
			// textBoxPublicPgpKey
			// 
			this.textBoxPublicPgpKey.Location = new Point(27, 289);
			this.textBoxPublicPgpKey.Multiline = true;
			this.textBoxPublicPgpKey.Name = "textBoxPublicPgpKey";
			this.textBoxPublicPgpKey.ReadOnly = true;
			this.textBoxPublicPgpKey.Size = new Size(452, 94);
			this.textBoxPublicPgpKey.TabIndex = 7;
			// 
			// buttonRevokePgpKeys
			// 
			this.buttonRevokePgpKeys.Location = new Point(27, 119);
			this.buttonRevokePgpKeys.Name = "buttonRevokePgpKeys";
			this.buttonRevokePgpKeys.Size = new Size(177, 23);
			this.buttonRevokePgpKeys.TabIndex = 3;
			this.buttonRevokePgpKeys.Text = "Revoke PGP Keys";
			this.buttonRevokePgpKeys.UseVisualStyleBackColor = true;
			this.buttonRevokePgpKeys.Click += new EventHandler(this.buttonRevokePgpKeys_Click);
			// 
			// buttonGeneratePgpKeys
			// 
			this.buttonGeneratePgpKeys.Location = new Point(27, 482);
			this.buttonGeneratePgpKeys.Name = "buttonGeneratePgpKeys";
			this.buttonGeneratePgpKeys.Size = new Size(177, 23);
			this.buttonGeneratePgpKeys.TabIndex = 12;
			this.buttonGeneratePgpKeys.Text = "Generate PGP Keys";
			this.buttonGeneratePgpKeys.UseVisualStyleBackColor = true;
			this.buttonGeneratePgpKeys.Click += new EventHandler(this.buttonGeneratePgpKeys_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// textBoxPgpPassword
			// 
			this.textBoxPgpPassword.Location = new Point(27, 452);
			this.textBoxPgpPassword.Name = "textBoxPgpPassword";
			this.textBoxPgpPassword.PasswordChar = '*';
			this.textBoxPgpPassword.Size = new Size(452, 20);
			this.textBoxPgpPassword.TabIndex = 11;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(24, 434);
			this.label4.Name = "label4";
			this.label4.Size = new Size(371, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Enter password to encrypt your private key on this computer and keep it safe:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(24, 390);
			this.label5.Name = "label5";
			this.label5.Size = new Size(223, 13);
			this.label5.TabIndex = 8;
			this.label5.Text = "Enter email address you use with this Outlook:";
			// 
			// textBoxPgpIdentity
			// 
			this.textBoxPgpIdentity.Location = new Point(27, 406);
			this.textBoxPgpIdentity.Name = "textBoxPgpIdentity";
			this.textBoxPgpIdentity.Size = new Size(452, 20);
			this.textBoxPgpIdentity.TabIndex = 9;
			// 
			// Options
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(502, 544);
			this.Controls.Add(this.textBoxPgpIdentity);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.textBoxPgpPassword);
			this.Controls.Add(this.buttonGeneratePgpKeys);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxPublicPgpKey);
			this.Controls.Add(this.textBoxPrivatePgpKey);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonRevokePgpKeys);
			this.Controls.Add(this.buttonRevokeToken);
			this.Controls.Add(this.labelAuth);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Options";
			this.Text = "Options";
			this.Load += new EventHandler(this.Options_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
