/*
 * Drives the add-in's ribbons without starting a server. One test covers the options dialog's
 * revoke buttons, which clear the stored token and key pair. The other covers the read button's
 * label, chosen from the open mail's subject and body and from whether a private key is stored.
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using static ElveRo.Tests.Harness;

namespace ElveRo.Tests
{
    public class AddInTests
    {
        [Fact]
        public void OptionsRevokeClearsTheTokenAndTheKeys()
        {
            Properties.Settings.Default.AccessToken = "token";
            Properties.Settings.Default.PrivatePgpKey = "private";
            Properties.Settings.Default.PublicPgpKey = "public";
            string label = null;
            // Run shows the options dialog on the UI thread. The answer clicks both revoke
            // buttons, reads the label and closes the form, and label becoming non-null ends the
            // wait.
            Run(() => Ribbon<RibbonEvveTixOptions>().Options.PerformClick(new Explorer()), () => label != null, form =>
            {
                Click(form, "buttonRevokePgpKeys");
                Click(form, "buttonRevokeToken");
                label = Control<Label>(form, "labelAuth").Text;
                form.Close();
            });
            Assert.Equal("No Auth data", label);
            Assert.Equal("", Properties.Settings.Default.AccessToken);
            Assert.Equal("", Properties.Settings.Default.PrivatePgpKey);
            Assert.Equal("", Properties.Settings.Default.PublicPgpKey);
        }

        [Theory]
        [InlineData("Hi", "-----BEGIN PGP MESSAGE-----\nx", "key", "End-to-end")]
        [InlineData("Hi", "-----BEGIN PGP MESSAGE-----\nx", "", "File")]
        [InlineData("New encrypted message", "EvveTix notification - New encrypted message", "key", "Decrypt")]
        [InlineData("New encrypted message", "Hello", "key", "File")]
        public void ReadRibbonLabelFollowsTheMail(string subject, string body, string privateKey, string label)
        {
            Properties.Settings.Default.PrivatePgpKey = privateKey;
            var ribbon = Ribbon<RibbonViewEmail>();
            var inspectors = Globals.ThisAddIn.Application.Inspectors.Items;
            // The ribbons and the Application are created once for all tests, so inspectors left
            // by earlier cases are cleared before this mail's inspector is added.
            inspectors.Clear();
            ribbon.Context = new Inspector(new MailItem { Subject = subject, Body = body });
            inspectors.Add((Inspector)ribbon.Context);
            ribbon.PerformLoad();
            Assert.Equal(label, ribbon.buttonView.Label);
        }
    }
}
