/*
 * Handles the Send Securely button on the mail compose ribbon. A click finds a single mail item
 * and checks the access token, then runs the send on a BackgroundWorker. Progress reports show a
 * Wait dialog. On completion the dialog closes, any cancellation or error is reported, and the
 * per-email temp folder is removed. GetMailItem accepts both inspector and explorer contexts.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Exception = System.Exception;

namespace ElveRo
{
    public partial class RibbonSendSequred
    {

        private void buttonSendSafely_Click(object sender, RibbonControlEventArgs evArg)
        {
            // Null when the context holds no mail item or several items are selected, in which
            // case the click does nothing.
            MailItem oEmail = GetMailItem(evArg);

            if (oEmail != null)
            {
                if (!ThisAddIn.CheckAccessToken())
                {
                    MessageBox.Show("Something went wrong when retrieving the access token.\nIf the problem persists, please restart Outlook or contact EvveTix at support@docvault.example", "EvveTix alert");
                    return;
                }

                Wait dlgWait = new Wait();
                // Send fills this through ref, and the completion handler reads it later to name
                // the temp folder to delete.
                var emailGuid = "";
                BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
                worker.DoWork += (s,e) =>
                    {
                        // Here s is the worker itself, handed to Send by ref.
                        EvveTixSendSafely.Send(ref oEmail, Properties.Settings.Default.AccessToken, ref emailGuid, ref s);
                    };
                
                worker.ProgressChanged += (s, e) =>
                    {
                        // Show runs on every progress report, so the dialog first appears with the
                        // first report; a send that reports no progress never shows it.
                        dlgWait.Show();
                        dlgWait.SetProgress(e.ProgressPercentage, e.UserState.ToString());
                    };
                    
                worker.RunWorkerCompleted += (s, e) =>
                {
                    dlgWait.Close();

                    if (e.Cancelled)
                        MessageBox.Show("Canceled!", "EvveTix alert");
                    else if (e.Error != null)
                        MessageBox.Show(e.Error.Message, "EvveTix alert");

                    // Cleanup runs alike after success, cancel or error, and any failure to delete
                    // is ignored.
                    if (!string.IsNullOrEmpty(emailGuid))
                    {
                        try
                        {
                            Directory.Delete(Path.GetTempPath() + emailGuid + "\\", true);
                        }
                        catch (Exception) { }
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        private MailItem GetMailItem(RibbonControlEventArgs e)
        {
            if (e.Control.Context is Inspector)
            {
                var inspector = (Inspector)e.Control.Context;
                if (inspector.CurrentItem is MailItem)
                {
                    return inspector.CurrentItem as MailItem;
                }
            }
            if (e.Control.Context is Explorer)
            {
                var explorer = (Explorer)e.Control.Context;
                Selection selection = explorer.Selection;

                if (selection.Count != 1)
                    return null;

                if (selection[1] is MailItem)
                {
                    return selection[1] as MailItem;
                }
            }
            return null;
        }

        private void RibbonSendSequred_Load(object sender, RibbonUIEventArgs e)
        {
        }
    }

}
