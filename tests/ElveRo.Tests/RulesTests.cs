/*
 * Tests the rules that decide whether a secure send is refused, and the check for an inline image
 * in an HTML body. Each case builds a draft through Harness and runs it through Check, which calls
 * the general restrictions first and then, if an action is given, that action's own restrictions.
 * It asserts the exact refusal text, or null when the draft passes both.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using static ElveRo.Tests.Harness;

namespace ElveRo.Tests
{
    public class RulesTests
    {
        /// <summary>The general checks, then the chosen action's, as Send runs them; the refusal or null.</summary>
        private static string Check(MailItem mail, EvveTixAction? action)
        {
            var recipients = new List<EmailData>();
            var message = "";
            // GetRecipients must succeed first because both CheckRestrictions overloads work on
            // the recipient list it fills. The message starts empty and holds the refusal text
            // once a check returns false.
            Assert.True(SendingOptions.GetRecipients(ref mail, ref recipients, ref message));
            if (!SendingOptions.CheckRestrictions(ref mail, ref recipients, ref message)) return message;
            // The action's checks run only after the general checks pass, so a draft over a
            // general limit gets the general refusal whatever action is chosen.
            if (action != null && !SendingOptions.CheckRestrictions(action.Value, ref mail, ref recipients, ref message)) return message;
            return null;
        }

        [Theory]
        [InlineData("a@x.com;b@x.com;c@x.com", 1, null, "Max number of recipients is 2. Sending was canceled")]
        [InlineData("a@x.com", 6, null, "Max number of attachments that can be attached is 5. Sending was canceled")]
        [InlineData("a@x.com;b@x.com", 1, EvveTixAction.Portal, "Portal Upload. Max number of recipients is 1. Sending was canceled")]
        [InlineData("a@x.com", 0, EvveTixAction.Portal, "The email was not sent. Please attach at least one file in Word or PDF format and try again.")]
        [InlineData("a@x.com", 0, EvveTixAction.Sign, "The email was not sent. Please attach at least one file in Word or PDF format and try again.")]
        [InlineData("a@x.com;b@x.com", 1, EvveTixAction.Sign, "Max number of recipients for signature is 1. Sending was canceled")]
        [InlineData("a@x.com;b@x.com", 1, EvveTixAction.Crypt, "Encrypt. Max number of recipients is 1. Sending was canceled")]
        [InlineData("a@x.com", 0, EvveTixAction.FileIn, "The email was not sent. Please attach at least one file in Word or PDF format and try again.")]
        [InlineData("a@x.com", 0, EvveTixAction.Crypt, null)]
        [InlineData("a@x.com", 5, EvveTixAction.FileIn, null)]
        public void LimitsOfASecureSend(string to, int documents, EvveTixAction? action, string refusal)
        {
            // Builds d1.pdf to dN.pdf plus logo.png. With 0 documents only the image remains,
            // which Portal, Sign and FileIn refuse as having no Word or PDF file but Crypt
            // accepts. With 5 documents FileIn passes although the draft holds six attachments, so
            // the image does not push it past the stated limit of five.
            var mail = Draft(to, "Subject", "Body", Enumerable.Range(1, documents).Select(i => "d" + i + ".pdf").Concat(new[] { "logo.png" }).ToArray());
            Assert.Equal(refusal, Check(mail, action));
        }

        [Fact]
        public void DocumentsOverTheSizeLimitAreRefusedAndImagesAreNot()
        {
            var mail = Draft("a@x.com", "Subject", "Body");
            var dir = Server.Temp();
            foreach (var name in new[] { "big.png", "big.pdf" })
            {
                // 15 * 1024 * 1024 + 1 bytes is one byte over 15 MB. The PNG passes alone; the PDF
                // is added beside it and that draft is refused.
                File.WriteAllBytes(Path.Combine(dir, name), new byte[15 * 1024 * 1024 + 1]);
                mail.Attachments.Add(Path.Combine(dir, name));
                Assert.Equal(name == "big.png" ? null : "Attachment size exceeds the allowable limit (15 MB). Sending was canceled", Check(mail, null));
            }
        }

        [Fact]
        public void BodyHtmlContainsImageAnswersWhetherTheImageIsThere()
        {
            var cid = "";
            // The cid argument receives what follows the file name in the cid reference, here
            // "@01D".
            Assert.True(Helper.BodyHtmlContainsImage("<img src=\"cid:logo.png@01D\">", "logo.png", ref cid));
            Assert.Equal("@01D", cid);
            Assert.False(Helper.BodyHtmlContainsImage("<p>no image</p>", "logo.png", ref cid));
        }
    }
}
