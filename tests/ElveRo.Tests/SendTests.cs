/*
 * End-to-end tests of the "Send Securely" ribbon button for the Portal, Sign, Crypt, FileIn and
 * Attach choices, plus an unanswered subject and a failed send. Each test starts a Server, builds
 * a draft, and clicks the button through Harness.Click, which hands every form that opens to a
 * callback until a wait condition holds. Each test then checks the files the server left under its
 * state or root folders, the item returned by Sent(), and the message texts the click returns. The
 * server is disposed at the end of each using block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;
using static ElveRo.Tests.Harness;

namespace ElveRo.Tests
{
    public class SendTests
    {
        /// <summary>Clicks "Send Securely" on the draft and answers the dialog with the choice.</summary>
        private static List<string> Send(MailItem mail, System.Func<bool> done, string choice, string node = null, bool leaveAttachments = false)
        {
            // The callback runs for each form that opens; the returned strings are the messages
            // the tests compare with expected texts.
            return Click(Ribbon<RibbonSendSequred>().buttonSendSafely, mail, done, form =>
            {
                // Only the options dialog is answered here; the leave-attachments box is set
                // before the choice is made.
                if (form is SendSafelyParameters)
                {
                    Control<CheckBox>(form, "checkBoxLeaveAttachments").Checked = leaveAttachments;
                    // node names the tree entry to pick, used by the FileIn and Attach choices.
                    Choose(form, choice, node);
                }
            });
        }

        private static MailItem Draft(string to = "bob@example.com")
        {
            // Two documents and one image, so each test can tell how an action treats documents
            // and images differently.
            return Harness.Draft(to, "Contract", "Please read", "a.pdf", "b.docx", "logo.png");
        }

        [Fact]
        public void PortalUploadsTheDocumentsAndSendsTheLink()
        {
            using (var server = new Server())
            {
                Send(Draft(), () => Sent() != null, "radioButtonPortal");
                // Entries whose names start with a dot are dropped, so only the uploaded documents
                // are compared.
                Assert.Equal(new[] { "a.pdf", "b.docx" }, Directory.GetFiles(server.State("portals/bob@example.com")).Select(Path.GetFileName).Where(n => n[0] != '.').OrderBy(n => n));
                var sent = Sent();
                // The documents are replaced by a portal link, while the image stays attached.
                Assert.Equal(new[] { "logo.png" }, Names(sent));
                Assert.Contains("/portals/", sent.HTMLBody);
                Assert.Contains("to access your secure portal", sent.HTMLBody);
                Assert.Contains("Please read", sent.Body);
            }
        }

        [Fact]
        public void SignRequestsEachDocumentAndCanLeaveTheAttachments()
        {
            using (var server = new Server())
            {
                // leaveAttachments is true, so the sent mail still carries all three files as well
                // as the signing links.
                Send(Draft(), () => Sent() != null, "radioButtonSign", leaveAttachments: true);
                // Each signing folder holds a .request.json; there is one per document and none
                // for the image.
                var requests = Directory.GetDirectories(server.State("signing")).Select(d => JObject.Parse(File.ReadAllText(Path.Combine(d, ".request.json")))).ToList();
                Assert.Equal(new[] { "a.pdf", "b.docx" }, requests.Select(r => (string)r["file"]).OrderBy(n => n));
                Assert.All(requests, r => Assert.Equal("bob@example.com", (string)r["recipients"][0]));
                var sent = Sent();
                Assert.Contains("to sign document 1", sent.HTMLBody);
                Assert.Contains("to sign document 2", sent.HTMLBody);
                Assert.Equal(new[] { "a.pdf", "b.docx", "logo.png" }, Names(sent));
            }
        }

        [Fact]
        public void CryptStoresTheMessageAndSendsOnlyTheNotice()
        {
            using (var server = new Server())
            {
                Send(Draft(), () => Sent() != null, "radioButtonCrypt");
                // The stored message keeps the subject, the body and all three attachment names,
                // while only a notice is mailed.
                var stored = JObject.Parse(File.ReadAllText(server.State("messages/1/.message.json")));
                Assert.Equal("Contract", (string)stored["Subject"]);
                Assert.Contains("Please read", (string)stored["Body"]);
                Assert.Equal(3, stored["Names"].Count());
                var sent = Sent();
                Assert.Equal("New encrypted message", sent.Subject);
                Assert.Contains("EvveTix notification - New encrypted message", sent.Body);
                Assert.DoesNotContain("Please read", sent.Body);
                Assert.Empty(sent.Attachments.Items);
            }
        }

        [Fact]
        public void FileInFilesTheDocumentsAndSendsNothing()
        {
            // Server entries ending in "/" are folders; FileIn files into the one named by the
            // node argument.
            using (var server = new Server("Docs/", "Other/"))
            {
                // FileIn sends no mail, so the wait condition is constant false and the result is
                // judged by the returned message.
                var messages = Send(Draft(), () => false, "radioButtonFileIn", "Docs");
                Assert.Equal(new[] { "a.pdf", "b.docx" }, Directory.GetFiles(Path.Combine(server.Root, "Docs")).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("Attachments were successfully filed in", messages.Single());
                Assert.Null(Sent());
            }
        }

        [Fact]
        public void AttachAddsTheChosenFileAndSendsNothing()
        {
            using (new Server("contract.pdf", "Docs/", "Other/"))
            {
                var mail = Harness.Draft("bob@example.com", "Contract", "Here");
                // Attach shows no message and the wait ends once the draft gains an attachment;
                // the seeded file's content is "content of contract.pdf".
                Assert.Empty(Send(mail, () => mail.Attachments.Count > 0, "radioButtonAttach", "contract.pdf"));
                Assert.Equal("content of contract.pdf", System.Text.Encoding.UTF8.GetString(mail.Attachments[1].Content));
                Assert.Null(Sent());
            }
        }

        [Fact]
        public void FileInWithoutADocumentIsRefused()
        {
            using (new Server("Docs/", "Other/"))
            {
                // Only an image is attached, so FileIn is refused for lack of a Word or PDF file.
                var messages = Send(Harness.Draft("bob@example.com", "Contract", "Here", "logo.png"), () => false, "radioButtonFileIn", "Docs");
                Assert.Contains("Please attach at least one file", messages.Single());
            }
        }

        [Fact]
        public void EmptySubjectAnsweredNoSendsNothing()
        {
            using (new Server())
            {
                var mail = Harness.Draft("bob@example.com", "", "Here", "a.pdf");
                var asked = false;
                // The wait ends only after the empty-subject question was asked and every form has
                // closed.
                Click(Ribbon<RibbonSendSequred>().buttonSendSafely, mail, () => asked && System.Windows.Forms.Application.OpenForms.Count == 0, form =>
                {
                    asked = form is EmptySubjectForm;
                    Click(form, "buttonNo");
                });
                Assert.True(asked);
                Assert.Null(Sent());
                // Answering No leaves the draft with its attachment.
                Assert.Equal(new[] { "a.pdf" }, Names(mail));
            }
        }

        [Fact]
        public void FailedSendPutsTheDocumentsBack()
        {
            using (new Server())
            {
                var mail = Draft();
                // An empty mail.json as the mail store makes the send fail after the portal
                // choice.
                MailItem.MailFolder = Path.Combine(Server.Temp(), "mail.json");
                File.WriteAllText(MailItem.MailFolder, "");
                var messages = Send(mail, () => false, "radioButtonPortal");
                Assert.NotEmpty(messages);
                // The documents taken off for upload are back on the draft after the failure.
                Assert.Equal(new[] { "a.pdf", "b.docx", "logo.png" }, Names(mail));
            }
        }
    }
}
