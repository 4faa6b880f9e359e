/*
 * Sets the label of the ribbon button on Outlook's mail read window and, on click, runs a
 * background job for the open or selected message. `RibbonViewEmail_Load` sorts the message into
 * one of three kinds: a PGP-armored body with a stored private key, an "encrypted message" notice,
 * or anything else. `buttonView_Click` repeats the same checks to decide which options the
 * parameters dialog offers. It then runs the chosen action (PGP decrypt, server decrypt, or
 * uploading attachments) on a `BackgroundWorker`, which reports progress to a `Wait` dialog. The
 * temporary folder for attachments is shared between the worker's handlers through the captured
 * `randomDir` variable.
 */
using Microsoft.Office.Tools.Ribbon;
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using IO.Swagger.Client;

namespace ElveRo
{
    public partial class RibbonViewEmail
    {
        /// <summary>
        /// Runs when the ribbon loads and picks the button label; these conditions must stay in
        /// step with the ones in `buttonView_Click`, or the label will not match the actions the
        /// dialog offers.
        /// </summary>
        private void RibbonViewEmail_Load(object sender, RibbonUIEventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Application oApplication = Globals.ThisAddIn.Application;
            try
            {
                // With no inspector open there is nothing to inspect, and the label keeps the
                // blank value set by the designer.
                if (oApplication.Inspectors.Count > 0)
                {
                    // The read window that this ribbon belongs to.
                    var inspector = (Microsoft.Office.Interop.Outlook.Inspector)this.Context;
                    var oEmail = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;
                    // A PGP block only counts as end-to-end when a private key is stored, since
                    // without the key there is nothing to decrypt with.
                    if (oEmail.Body != null && oEmail.Body.Contains("BEGIN PGP MESSAGE") && !string.IsNullOrEmpty(Properties.Settings.Default.PrivatePgpKey))
                    {
                        buttonView.Label = "End-to-end";
                    }
                    else if (oEmail.Subject != null && oEmail.Subject == "New encrypted message" && oEmail.Body != null && oEmail.Body.Contains("New encrypted message"))
                    {
                        buttonView.Label = "Decrypt";
                    }
                    else
                    {
                        buttonView.Label = "File";
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Does nothing when `GetMailItem` finds no single mail item; otherwise checks the access
        /// token first, because every later step sends it or uses it.
        /// </summary>
        private void buttonView_Click(object sender, RibbonControlEventArgs evArg)
        {
            var oEmail = GetMailItem(evArg);
            if (oEmail != null)
            {
                if (!ThisAddIn.CheckAccessToken())
                {
                    MessageBox.Show("Something went wrong when retrieving the access token.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example", "EvveTix alert");
                }
                else
                {
                    Wait dlgWait = new Wait();
                    var randomDir = "";
                    // The worker's `DoWork` handler owns the dialogs and the network calls.
                    // Anything it throws reaches `RunWorkerCompleted` as `e.Error`, which is how
                    // the messages thrown below are shown to the user.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += (s, e) =>
                    {
                        ViewSafelyParameters frm = new ViewSafelyParameters();
                        frm.SenderEmail = oEmail.Sender.Address;
                        // The same classification as in the load handler, here used to enable
                        // options on the parameters form rather than to set the label.
                        if (oEmail.Body != null && oEmail.Body.Contains("BEGIN PGP MESSAGE") && !string.IsNullOrEmpty(Properties.Settings.Default.PrivatePgpKey))
                        {
                            frm.EndToEndEnabled = true;
                        }
                        else if (oEmail.Subject != null && oEmail.Subject == "New encrypted message" && oEmail.Body != null && oEmail.Body.Contains("New encrypted message"))
                        {
                            frm.DecryptEnabled = true;
                        }

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            if (frm.action == EvveTixAction.EndToEnd)
                            {
                                // The condition is checked again after the user's choice, so a
                                // stored key is still required at the moment of decrypting.
                                if (oEmail.Body != null && oEmail.Body.Contains("BEGIN PGP MESSAGE") && !string.IsNullOrEmpty(Properties.Settings.Default.PrivatePgpKey))
                                {
                                    GetPasswordForm gpfrm = new GetPasswordForm();
                                    // Decryption runs only when the password form returns `Yes`;
                                    // any other result leaves the message unchanged.
                                    if (gpfrm.ShowDialog() == DialogResult.Yes)
                                    {
                                        Cryptography.EvveTixPgpDecrypt(ref oEmail, gpfrm.Password);
                                    }
                                }
                            }
                            else if (frm.action == EvveTixAction.FileIn)
                            {
                                // A GUID names a fresh folder under the temp path, so files saved
                                // by different clicks cannot collide; the same name is used later
                                // to delete the folder.
                                randomDir = Guid.NewGuid().ToString();
                                try
                                {
                                    System.IO.Directory.CreateDirectory(Path.GetTempPath() + randomDir + "\\");
                                }
                                catch(Exception)
                                {
                                    throw new Exception("Unable to create temporary directory for saving attachments. Sending of this message has been cancelled.");
                                }

                                worker.ReportProgress(20, "Connecting to EvveTix");
                                var notImageAttachmentsCount = OutlookHelper.NotImageAttachmentsCount(ref oEmail);
                                int processedAttachmentsCount = 0;
                                // Outlook attachment collections are 1-based, so the loop runs
                                // from 1 to `Count` inclusive, and images are skipped.
                                for (int i = 1; i <= oEmail.Attachments.Count; i++)
                                {
                                    if (!Helper.IsImage(oEmail.Attachments[i].FileName))
                                    {
                                        // Progress starts at 20 and grows by integer arithmetic
                                        // over the non-image count. With 3 documents the reports
                                        // are 20, 48 (85*1/3 = 28) and 76 (85*2/3 = 56).
                                        worker.ReportProgress(20 + 85 * processedAttachmentsCount / notImageAttachmentsCount, String.Format("Processing document no. {0}", processedAttachmentsCount + 1));
                                        processedAttachmentsCount++;
                                        var filePath = Path.GetTempPath() + randomDir + "\\" + Path.GetFileName(oEmail.Attachments[i].FileName);
                                        // Each attachment is written to disk so that it can be
                                        // streamed to the upload call by its file path.
                                        oEmail.Attachments[i].SaveAsFile(filePath);
                                        using (var fs = new FileStream(filePath, FileMode.Open))
                                        {
                                            IO.Swagger.Api.FilesApi filesApi = new IO.Swagger.Api.FilesApi();
                                            filesApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + Properties.Settings.Default.AccessToken);
                                            var response = filesApi.FileUploadPostWithHttpInfo(fs, frm.FolderId);
                                            // A reply that carries an explicit `false` success
                                            // flag aborts with the server's error code and
                                            // message.
                                            if (response.Data.Success.HasValue)
                                            {
                                                if (!response.Data.Success.Value)
                                                {
                                                    throw new Exception(String.Format("Can't perform operation because of error.\nResponse.ErrorCode = {0}.\nResponse.ErrorMessage = {1}.\nSending of this message has been cancelled.", response.Data.ErrorCode, response.Data.ErrorMessage));
                                                }
                                            }

                                            // Any status other than the success code ends `DoWork`
                                            // quietly, so the remaining attachments are not
                                            // uploaded and no error is reported.
                                            if (response.StatusCode != ThisAddIn.HTTP_SUCCESS_CODE)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            else if(frm.action == EvveTixAction.Decrypt)
                            {
                                Cryptography.EvveTixDecrypt(ref oEmail, Properties.Settings.Default.AccessToken);
                            }
                        }
                    };
                    // Each progress report calls `Show` on the wait dialog, so the first report is
                    // what makes it appear; actions that never report progress never display it.
                    worker.ProgressChanged += (s, e) =>
                    {
                        dlgWait.Show();
                        dlgWait.SetProgress(e.ProgressPercentage, e.UserState.ToString());
                    };
                    // Shows any error, closes the wait dialog, then removes the temp folder.
                    // `randomDir` is non-empty only if the file-upload branch ran.
                    worker.RunWorkerCompleted += (s, e) =>
                    {
                        if (e.Cancelled)
                        {
                            MessageBox.Show("Canceled!", "EvveTix alert");
                        }
                        else if (e.Error != null)
                        {
                            MessageBox.Show(e.Error.Message, "EvveTix alert");
                        }
                        dlgWait.Close();

                        // Removes this click's temporary folder; a failed delete is ignored so it
                        // cannot hide the result.
                        if (!string.IsNullOrEmpty(randomDir))
                        {
                            try
                            {
                                Directory.Delete(Path.GetTempPath() + randomDir + "\\", true);
                            }
                            catch (Exception) { }
                        }
                    };
                    worker.RunWorkerAsync(null);
                }
            }
        }

        /// <summary>
        /// Returns the current item of an inspector, or the one selected item of an explorer. It
        /// returns null for other item types, for contexts of other kinds, and for selections of
        /// zero or several items.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem GetMailItem(Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Get the selected mail item.
            if (e.Control.Context is Microsoft.Office.Interop.Outlook.Inspector)
            {
                Microsoft.Office.Interop.Outlook.Inspector inspector = e.Control.Context as Microsoft.Office.Interop.Outlook.Inspector;

                if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    return inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                }
            }
            // Get the selected mail item.
            if (e.Control.Context is Microsoft.Office.Interop.Outlook.Explorer)
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = e.Control.Context as Microsoft.Office.Interop.Outlook.Explorer;
                var selection = explorer.Selection;
                if (selection.Count != 1)
                {
                    return null;
                }

                // Explorer selections are also 1-based, so index 1 is the single selected item.
                if (selection[1] is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    return selection[1] as Microsoft.Office.Interop.Outlook.MailItem;
                }
            }
            return null;
        }
    }
}
