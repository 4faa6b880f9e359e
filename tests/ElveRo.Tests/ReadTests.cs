using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IO.Swagger.Api;
using Microsoft.Office.Interop.Outlook;
using Safester.CryptoLibrary.Api;
using Xunit;
using static ElveRo.Tests.Harness;

namespace ElveRo.Tests
{
    public class ReadTests
    {
        /// <summary>
        /// Generated once and kept in static fields, so later runs in the same process reuse the
        /// pairs.
        /// </summary>
        private static PgpKeyPairHolder bobKeys, aliceKeys;

        /// <summary>Clicks the read button on the mail and answers its dialogs.</summary>
        private static System.Collections.Generic.List<string> Read(MailItem mail, System.Func<bool> done, string choice, string node = null, string password = null)
        {
            // The answer picks the read action in ViewSafelyParameters and types the given
            // password into GetPasswordForm; any other dialog gets no answer.
            return Click(Ribbon<RibbonViewEmail>().buttonView, mail, done, form =>
            {
                if (form is ViewSafelyParameters) Choose(form, choice, node);
                if (form is GetPasswordForm)
                {
                    Control<TextBox>(form, "textBoxPassword").Text = password;
                    Click(form, "buttonOK");
                }
            });
        }

        /// <summary>Alice's draft, sent with the action; the stored mail as Bob opens it.</summary>
        private static MailItem SendAndOpen(string choice)
        {
            // Sending ends once Sent() finds the stored mail. Choose is called without a node, so
            // only the radio button is checked before OK.
            Click(Ribbon<RibbonSendSequred>().buttonSendSafely, Harness.Draft("bob@example.com", "Contract", "Please read", "a.pdf", "b.docx", "logo.png"), () => Sent() != null, form => Choose(form, choice));
            return Sent();
        }

        private static string Content(MailItem mail, string name)
        {
            return Encoding.UTF8.GetString(mail.Attachments.Items.Single(a => a.FileName == name).Content);
        }

        [Fact]
        public void OptionsGeneratesTheKeyPairAndPublishesIt()
        {
            using (new Server())
            {
                Properties.Settings.Default.PrivatePgpKey = Properties.Settings.Default.PublicPgpKey = "";
                string shown = null;
                Run(() => Ribbon<RibbonEvveTixOptions>().Options.PerformClick(new Explorer()), () => shown != null, form =>
                {
                    Control<TextBox>(form, "textBoxPgpIdentity").Text = "carol@example.com";
                    Control<TextBox>(form, "textBoxPgpPassword").Text = "carol-pass";
                    Click(form, "buttonGeneratePgpKeys");
                    shown = Control<TextBox>(form, "textBoxPublicPgpKey").Text;
                    form.Close();
                });
                Assert.Contains("BEGIN PGP PRIVATE KEY BLOCK", Properties.Settings.Default.PrivatePgpKey);
                Assert.Equal(Properties.Settings.Default.PublicPgpKey, shown);
                var published = Api<EmailApi>().EmailEncryptionEndToEndPublicKeyGetPostWithHttpInfo("carol@example.com").Data.PublicKey;
                Assert.Equal(shown, published);
            }

            // With the service gone, the pair is not published: the error is shown and Generate stays open.
            Properties.Settings.Default.PrivatePgpKey = Properties.Settings.Default.PublicPgpKey = "";
            // The using block has killed the server, but BaseAddress still names its port, so
            // publishing the new pair fails.
            bool? enabled = null;
            var messages = Run(() => Ribbon<RibbonEvveTixOptions>().Options.PerformClick(new Explorer()), () => enabled != null, form =>
            {
                Control<TextBox>(form, "textBoxPgpIdentity").Text = "carol@example.com";
                Control<TextBox>(form, "textBoxPgpPassword").Text = "carol-pass";
                Click(form, "buttonGeneratePgpKeys");
                enabled = Control<Button>(form, "buttonGeneratePgpKeys").Enabled;
                form.Close();
            });
            // The one message box holds the publish error, and the private key stays empty:
            // nothing is stored without publishing.
            Assert.Equal(new[] { "Can't set public key." }, messages);
            Assert.True(enabled);
            Assert.Equal("", Properties.Settings.Default.PrivatePgpKey);
        }

        [Fact]
        public void EndToEndEncryptsForTheRecipientWhoDecryptsWithTheRightPassword()
        {
            using (new Server())
            {
                bobKeys = bobKeys ?? new PgpKeyPairGenerator("bob@example.com", "bob-pass".ToCharArray(), PublicKeyAlgorithm.RSA, PublicKeyLength.Length2048).Generate();
                aliceKeys = aliceKeys ?? new PgpKeyPairGenerator("alice@example.com", "alice-pass".ToCharArray(), PublicKeyAlgorithm.RSA, PublicKeyLength.Length2048).Generate();
                Properties.Settings.Default.PublicPgpKey = bobKeys.PublicKeyRing;
                Assert.Equal(true, Api<EmailApi>().EmailEncryptionEndToEndPublicKeyReplacePostWithHttpInfo(bobKeys.PublicKeyRing).Data.Success);
                Properties.Settings.Default.PrivatePgpKey = aliceKeys.PrivateKeyRing;
                Properties.Settings.Default.PublicPgpKey = aliceKeys.PublicKeyRing;

                var mail = SendAndOpen("radioButtonEndToEnd");
                Assert.Contains("-----BEGIN PGP MESSAGE-----", mail.Body);
                // a.pdf comes back changed while logo.png keeps its content, so the PNG attachment
                // is not encrypted.
                Assert.NotEqual("content of a.pdf", Content(mail, "a.pdf"));
                Assert.Equal("content of logo.png", Content(mail, "logo.png"));

                Properties.Settings.Default.PrivatePgpKey = bobKeys.PrivateKeyRing;
                // With done always false, Run ends on the first message box, which the wrong
                // password raises; the body stays encrypted.
                var messages = Read(mail, () => false, "radioButtonEndToEnd", password: "wrong");
                Assert.NotEmpty(messages);
                Assert.Contains("-----BEGIN PGP MESSAGE-----", mail.Body);

                Read(mail, () => mail.Body.Contains("Please read"), "radioButtonEndToEnd", password: "bob-pass");
                // Reloads the mail from its folder, so the assertions check what was saved and not
                // only the object in memory.
                var stored = MailItem.Load(mail.Folder);
                Assert.StartsWith("Please read", stored.Body);
                Assert.Equal("content of a.pdf", Content(stored, "a.pdf"));
                Assert.Equal("content of b.docx", Content(stored, "b.docx"));
                Assert.Equal("content of logo.png", Content(stored, "logo.png"));

                var refusal = Click(Ribbon<RibbonSendSequred>().buttonSendSafely, Harness.Draft("dave@example.com", "Hi", "Hi", "a.pdf"), () => false, form => Choose(form, "radioButtonEndToEnd"));
                Assert.StartsWith("The public encryption key for dave@example.com has not been found.", refusal.Single());
            }
        }

        [Fact]
        public void FileInFilesTheDocumentsOfAReceivedMail()
        {
            using (var server = new Server("Docs/", "Other/"))
            {
                // Sent with MailItem.Send, without the add-in, so the mail Bob reads carries
                // ordinary attachments.
                Harness.Draft("bob@example.com", "Contract", "Please read", "a.pdf", "b.docx", "logo.png").Send();
                var mail = Sent();
                // A received attachment's name can carry the sender's folder.
                mail.Attachments.Items.Add(new Attachment("scans/c.pdf", Encoding.UTF8.GetBytes("content of c.pdf")));
                // Filing into Docs ends once c.pdf appears there. The expected listing holds c.pdf
                // under its bare name and no logo.png.
                var messages = Read(mail, () => File.Exists(Path.Combine(server.Root, "Docs", "c.pdf")), "radioButtonFileIn", "Docs");
                Assert.Empty(messages);
                Assert.Equal(new[] { "a.pdf", "b.docx", "c.pdf" }, Directory.GetFiles(Path.Combine(server.Root, "Docs")).Select(Path.GetFileName).OrderBy(n => n));
            }
        }

        [Fact]
        public void DecryptGetsTheCryptMessageBack()
        {
            using (new Server())
            {
                var mail = SendAndOpen("radioButtonCrypt");
                // Waits for the subject to read Contract; the reloaded mail then has the body and
                // all three attachments.
                Read(mail, () => mail.Subject == "Contract", "radioButtonDecrypt");
                var stored = MailItem.Load(mail.Folder);
                Assert.Contains("Please read", stored.Body);
                Assert.Equal(new[] { "a.pdf", "b.docx", "logo.png" }, Names(stored));
                Assert.Equal("content of b.docx", Content(stored, "b.docx"));
            }
        }

        [Fact]
        public void DecryptOfAnUnknownMessageShowsTheServiceError()
        {
            using (new Server())
            {
                var mail = new MailItem { Subject = "New encrypted message", HTMLBody = "<html><body><p>EvveTix notification - New encrypted message</p><a href=\"http://localhost/email/encryption/message/99?SenderEmailId=1\">click here</a></body></html>", Sender = new AddressEntry("alice@example.com") };
                var messages = Read(mail, () => false, "radioButtonDecrypt");
                Assert.Contains("Response.ErrorMessage = Message not found.", messages.Single());
                // The failed decrypt leaves the subject as it was.
                Assert.Equal("New encrypted message", mail.Subject);
            }
        }
    }
}
