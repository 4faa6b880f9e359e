/*
 * Prepares an Outlook draft for protected delivery and then sends it. After subject and recipient
 * checks and a parameters dialog, it either downloads a file into the draft and stops, or saves
 * the draft's attachments to a per-send temp folder and passes them to a web-service call (portal
 * upload, signing request, folder filing or per-recipient encrypted send) or to local PGP
 * encryption. Links returned by the service are wrapped in HTML notice blocks placed at the top
 * and bottom of the body before sending. Progress goes to the BackgroundWorker passed as sender.
 * The static token lets the key lookup authorize, and the returned guid lets the restore method
 * re-attach saved files after a failed send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using IO.Swagger.Api;
using Microsoft.Office.Core;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Safester.CryptoLibrary.Api;
using Exception = System.Exception;

namespace ElveRo
{
    internal class EvveTixSendSafely
    {
        /// <summary>
        /// Shared between Send and GetPublicPgpKey. Send overwrites it on every call before any key
        /// lookup can happen, so the lookup uses the token of the send in progress.
        /// </summary>
        static string AccessToken = "";

        /// <summary>
        /// Runs the whole send on the draft passed by ref. sender must be a BackgroundWorker that
        /// reports progress, since it is cast without a check. The method returns false when the
        /// user cancels either dialog, and also after the Attach action, which changes the draft
        /// without sending it. It returns true once a send has been tried, even if Outlook's Send
        /// failed. Every other failure reaches the caller as an exception holding only the message
        /// text.
        /// </summary>
        public static bool Send(ref MailItem oEmail, string accessToken, ref string guid, ref object sender)
        {
            try
            {
                AccessToken = accessToken; //for getPublicPgpKey

                // guid is cleared before any early return or throw, so a cancelled run hands back
                // an empty guid. A temp folder name is only handed back once one has been created.
                guid = "";
                oEmail.Save();

                if (string.IsNullOrEmpty(oEmail.Subject))
                {
                    EmptySubjectForm cEmptySubjectForm = new EmptySubjectForm();
                    if (cEmptySubjectForm.ShowDialog() != DialogResult.Yes) return false;
                    // A single space makes the subject non-empty, so later code sees a subject and
                    // the user is not asked again.
                    oEmail.Subject = " ";
                }

                string errMessage = "";
                List<EmailData> recipients = new List<EmailData>();

                //there must be at least one recipient:
                if (!SendingOptions.GetRecipients(ref oEmail, ref recipients, ref errMessage))
                {
                    // These first two checks run before the parameters dialog, so an invalid draft
                    // fails before the user picks an action.
                    throw new Exception(errMessage);
                }

                //all other restrictions:
                if (!SendingOptions.CheckRestrictions(ref oEmail, ref recipients, ref errMessage))
                {
                    throw new Exception(errMessage);
                }

                SendSafelyParameters oSendSafelyParameters = new SendSafelyParameters();
                if (oSendSafelyParameters.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                // This overload checks again against the chosen action, because some limits depend
                // on which action was picked.
                if (!SendingOptions.CheckRestrictions(oSendSafelyParameters.action, ref oEmail, ref recipients, ref errMessage))
                {
                    throw new Exception(errMessage);
                }

                // The guid names this send's temporary folder under the temp path. It goes back to
                // the caller through ref so EvveTixRestoreHandledEmail can find the saved files.
                guid = Guid.NewGuid().ToString();

                try
                {
                    // Every attachment, every downloaded file and every encrypted copy for this
                    // send goes into this folder. Any failure to create it is replaced by a
                    // message that explains the send was cancelled.
                    System.IO.Directory.CreateDirectory(Path.GetTempPath() + guid + "\\");
                }
                catch (Exception)
                {
                    throw new Exception("Unable to create temporary directory for saving attachments. Sending of this message has been cancelled.");
                }


                // Attach downloads a stored file by its id and adds it to the draft. The message
                // is not sent, which is why this branch returns false after attaching.
                if (oSendSafelyParameters.action == EvveTixAction.Attach)
                {
                    EmailApi emailApi = new EmailApi();
                    emailApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);
                    var response = emailApi.FileDownloadPostWithHttpInfo(oSendSafelyParameters.AttachFileId);
                    if (response.StatusCode != ThisAddIn.HTTP_SUCCESS_CODE)
                    {
                        // The same text is shown to the user here and then carried on in the
                        // exception.
                        MessageBox.Show($"Oops! Something went wrong on EvveTix web site. Response.StatusCode = {response.StatusCode}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@securefiles.example. Sending was canceled", "EvveTix alert");
                        throw new Exception($"Oops! Something went wrong on EvveTix web site. Response.StatusCode = {response.StatusCode}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@securefiles.example. Sending was canceled");
                    }
                    // GetFullPath resolves ".." and rooted names before the prefix test. With
                    // saveFolder C:\T\g\, the name "..\a.pdf" resolves to C:\T\a.pdf and fails
                    // StartsWith. A null or empty name resolves to the folder itself and fails the
                    // length test, so only a file directly inside the folder is written.
                    string saveFolder = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath() + guid + "\\");
                    string savePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(saveFolder, oSendSafelyParameters.AttachFileName ?? ""));
                    if (!savePath.StartsWith(saveFolder, StringComparison.OrdinalIgnoreCase) || savePath.Length == saveFolder.Length)
                    {
                        throw new Exception("The file name of the downloaded document is not valid. Sending was canceled");
                    }

                    using (var fileStream = System.IO.File.Create(savePath))
                    {
                        fileStream.Write(response.Data.RawBytes, 0, response.Data.RawBytes.Length);
                    }
                    oEmail.Attachments.Add(savePath);
                    // The downloaded file is now an attachment of the open draft, and false tells
                    // the caller that nothing was sent.
                    return false;

                }


                ((BackgroundWorker)sender).ReportProgress(20, "Connecting to EvveTix");

                // urls collects one link per portal recipient, per signed document or per
                // encrypted-send recipient. attachments_filepaths collects every saved copy, for
                // the Crypt request and for re-attaching after end-to-end encryption.
                List<string> urls = new List<string>();
                List<string> attachments_filepaths = new List<string>(); //for sending one email for all recipients
                // Starting at success lets actions that make no service call, such as EndToEnd,
                // pass the status check further down.
                int response_status_code = ThisAddIn.HTTP_SUCCESS_CODE;

                // Crypt counts every attachment because the loop below also processes images for
                // Crypt. Other actions take the helper's count. This value is only the divisor for
                // the progress percentage.
                var attachments_count = (oSendSafelyParameters.action == EvveTixAction.Crypt ? oEmail.Attachments.Count : OutlookHelper.NotImageAttachmentsCount(ref oEmail));
                int processed_attachments_count = 0;

                string SenderEmailId = "";

                Encryptor encryptor = null;
                List<PgpPublicKey> encKeys = null;
                if (oSendSafelyParameters.action == EvveTixAction.EndToEnd)
                {
                    // The public key is fetched once, before the loop, and only for the first
                    // recipient. Together with the key from settings, it is used for every
                    // attachment and for the body.
                    InitEndToEnd(recipients[0].email_address, ref encryptor, ref encKeys);
                }

                // Outlook's Attachments collection is 1-based, so the index runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= oEmail.Attachments.Count; i++)
                {
                    // Images stay in the message untouched, except under Crypt, where every
                    // attachment is processed.
                    if (!Helper.IsImage(oEmail.Attachments[i].FileName) || oSendSafelyParameters.action == EvveTixAction.Crypt)
                    {
                        ((BackgroundWorker)sender).ReportProgress(20 + ((85 * processed_attachments_count) / (attachments_count)), string.Format("Processing document no. {0}", processed_attachments_count + 1));

                        processed_attachments_count++;

                        // GetFileName drops any directory part of the attachment name, so the copy
                        // always sits directly in this send's folder.
                        string filepath = System.IO.Path.GetTempPath() + guid + "\\" + System.IO.Path.GetFileName(oEmail.Attachments[i].FileName);

                        // This saved copy is the source for the upload calls, the path list for
                        // Crypt, and the target the encrypted file overwrites for EndToEnd.
                        oEmail.Attachments[i].SaveAsFile(filepath);
                        attachments_filepaths.Add(filepath);

                        if (oSendSafelyParameters.action == EvveTixAction.Portal ||
                            oSendSafelyParameters.action == EvveTixAction.Sign   ||
                            oSendSafelyParameters.action == EvveTixAction.FileIn)
                        {
                            // A single stream serves all uploads of this document and is closed
                            // before the next attachment is handled.
                            using (System.IO.FileStream currentFile = new System.IO.FileStream(filepath, System.IO.FileMode.Open))
                            {
                                if (oSendSafelyParameters.action == EvveTixAction.Portal)
                                {
                                    PortalApi portalApi = new PortalApi();
                                    portalApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

                                    //for multiple recipients we duplicate one email into several emails for all recipients:
                                    foreach (EmailData recipient in recipients)
                                    {
                                        // Each recipient's upload reads the saved copy from its start.
                                        currentFile.Position = 0;

                                        // Each recipient gets a separate portal upload carrying
                                        // the plain-text body, and each upload returns its own
                                        // link.
                                        var pResponse = portalApi.PortalsSendfilePostWithHttpInfo(recipient.email_address, currentFile, null, null, null, oEmail.Body, null);
                                        // A failed status stops the recipient loop here. The check
                                        // after the using block then stops the attachment loop,
                                        // and the later status check throws.
                                        response_status_code = pResponse.StatusCode;
                                        if (response_status_code != ThisAddIn.HTTP_SUCCESS_CODE)
                                            break;
                                        urls.Add(pResponse.Data.Url);
                                        // A null Success counts as success, and only an explicit
                                        // false throws. The same rule applies to every response
                                        // checked below.
                                        if (pResponse.Data.Success != null && !(bool)pResponse.Data.Success)
                                            throw new Exception($"Can't perform operation because of error.\nResponse.ErrorCode = {pResponse.Data.ErrorCode}.\nResponse.ErrorMessage = {pResponse.Data.ErrorMessage}.\nSending of this message has been cancelled.");
                                    }
                                }
                                else if (oSendSafelyParameters.action == EvveTixAction.Sign)
                                {
                                    SigningApi signingApi = new SigningApi();
                                    signingApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

                                    // One signing request is made per document, with all
                                    // recipients serialized to JSON in that one call. The result
                                    // is one signing link per document rather than one per
                                    // recipient.
                                    var response = signingApi.SigningRequestPostWithHttpInfo("send", null, null, currentFile, Newtonsoft.Json.JsonConvert.SerializeObject(recipients.ToArray()), null, null, null, null, null, true);
                                    response_status_code = response.StatusCode;
                                    urls.Add(response.Data.SigningUrl);
                                    if (response.Data.Success != null && !(bool)response.Data.Success)
                                        throw new Exception($"Can't perform operation because of error.\nResponse.ErrorCode = {response.Data.ErrorCode}.\nResponse.ErrorMessage = {response.Data.ErrorMessage}.\nSending of this message has been cancelled.");

                                }
                                else if (oSendSafelyParameters.action == EvveTixAction.FileIn)
                                {
                                    FilesApi filesApi = new FilesApi();
                                    // This call authorizes with the token stored in settings, not
                                    // the accessToken parameter.
                                    filesApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + Properties.Settings.Default.AccessToken);
                                    // Files the document into the folder chosen in the dialog. No
                                    // link comes back, so urls stays empty for FileIn.
                                    var response = filesApi.FileUploadPostWithHttpInfo(currentFile, oSendSafelyParameters.FolderId);
                                    response_status_code = response.StatusCode;

                                    if (response.Data.Success != null && !(bool)response.Data.Success)
                                        throw new Exception($"Can't perform operation because of error.\nResponse.ErrorCode = {response.Data.ErrorCode}.\nResponse.ErrorMessage = {response.Data.ErrorMessage}.\nSending of this message has been cancelled.");
                                }
                            }
                            // Stops handling further attachments once any upload, signing or
                            // filing call returns a non-success status.
                            if (response_status_code != ThisAddIn.HTTP_SUCCESS_CODE)
                                break;

                        }

                        else if (oSendSafelyParameters.action == EvveTixAction.EndToEnd)
                        {
                            // The plain copy is saved again under an extra suffix. It is then
                            // encrypted into the original path, so attachments_filepaths ends up
                            // pointing at the encrypted files.
                            oEmail.Attachments[i].SaveAsFile(filepath + ".unencrypted");

                            using (Stream inputStream = File.OpenRead(filepath + ".unencrypted"))
                            using (Stream outputStream = File.Create(filepath))
                            {
                                // Encrypts to both keys from InitEndToEnd: the first recipient's
                                // key and the key from settings.
                                encryptor.Encrypt(encKeys, inputStream, outputStream);
                            }
                        }

                    }
                }

                if (oSendSafelyParameters.action == EvveTixAction.Crypt)
                {
                    // Crypt makes one service call per recipient after all attachments are saved,
                    // sending the HTML body, the subject and every saved path.
                    EmailApi eEmailApi = new EmailApi();
                    eEmailApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

                    foreach (EmailData recipient in recipients)
                    {
                        // The sender address is resolved from the account or the Exchange entry,
                        // because Exchange senders otherwise have no plain SMTP address.
                        var eResponse = eEmailApi.EmailEncryptionSendPostWithHttpInfo(GetSenderSMTPAddress(ref oEmail), recipient.email_address, oEmail.HTMLBody, oEmail.Subject, attachments_filepaths);

                        // Each pass overwrites the status and SenderEmailId, so the later check
                        // and every link built below use the last recipient's values.
                        response_status_code = eResponse.StatusCode;
                        urls.Add(eResponse.Data.EmailUrl);
                        SenderEmailId = eResponse.Data.SenderEmailId;
                        if (eResponse.Data.Success != null && !(bool)eResponse.Data.Success)
                            throw new Exception($"Can't perform operation because of error.\nResponse.ErrorCode = {eResponse.Data.ErrorCode}.\nResponse.ErrorMessage = {eResponse.Data.ErrorMessage}.\nSending of this message has been cancelled.");
                    }
                }

                // A non-success status left by any action is turned into the cancellation message
                // here.
                if (response_status_code != ThisAddIn.HTTP_SUCCESS_CODE)
                    throw new Exception($"Oops! Something went wrong on EvveTix web site. Response.StatusCode = {response_status_code}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@securefiles.example. Sending of this message has been cancelled.");

                if (response_status_code == ThisAddIn.HTTP_SUCCESS_CODE)
                {
                    if (oSendSafelyParameters.action == EvveTixAction.FileIn)
                    {
                        ((BackgroundWorker)sender).ReportProgress(100, "Attachments were successfully filed in"); //100 - to close
                        // FileIn ends by throwing its success text, so the message is never sent.
                        // The outer catch passes the text to the caller as an exception message.
                        throw new Exception("Attachments were successfully filed in");
                    }

                    ((BackgroundWorker)sender).ReportProgress(90, "Processing email text");

                    // Processed attachments are removed unless the user chose to keep them.
                    // Portal, Crypt and EndToEnd always remove them, so only Sign and FileIn
                    // honour LeaveAttachments, and FileIn has already returned by this point.
                    if (!oSendSafelyParameters.LeaveAttachments || oSendSafelyParameters.action == EvveTixAction.Portal || oSendSafelyParameters.action == EvveTixAction.Crypt || oSendSafelyParameters.action == EvveTixAction.EndToEnd)
                    {
                        for (int i = 1; i <= oEmail.Attachments.Count; i++)
                        {
                            if (!Helper.IsImage(oEmail.Attachments[i].FileName) || oSendSafelyParameters.action == EvveTixAction.Crypt)
                            {
                                // After a deletion, the later attachments shift down one place.
                                // Stepping i back re-checks the same index. With [a.pdf, b.pdf],
                                // deleting a at 1 moves b to 1, and i goes 1 to 0 and back to 1,
                                // so b is handled. Without the step back, b would be skipped.
                                oEmail.Attachments[i].Delete();
                                i--;
                            }
                        }

                    }

                    // The encrypted copies replace the removed originals, and the plain-text body
                    // is replaced by its encrypted form.
                    if (oSendSafelyParameters.action == EvveTixAction.EndToEnd)
                    {
                        foreach (var attachment_filepath in attachments_filepaths)
                            oEmail.Attachments.Add(attachment_filepath);

                        oEmail.Body = encryptor.Encrypt(encKeys, oEmail.Body);
                    }

                    // Notice blocks are only built when there is a link to show, or for Crypt.
                    // EndToEnd produces no links and keeps its encrypted body as it is.
                    if (urls.Count > 0 || oSendSafelyParameters.action == EvveTixAction.Crypt)
                    {
                        string HTMLBody = oEmail.HTMLBody;
                        string message1 = "";
                        string message2 = "";
                        // HTMLBody is edited below, so a rich-text item is first switched to HTML
                        // format.
                        if (oEmail.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText)
                            oEmail.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;

                        // message1 goes right after the opening body tag and message2 right before
                        // the closing one. Crypt gives one link per recipient with SenderEmailId
                        // appended, Portal shows only the first link, and Sign lists every
                        // document link.
                        switch (oSendSafelyParameters.action)
                        {
                            case EvveTixAction.Crypt:

                                message1 = @"<p style=""font-family:Arial; font-size:12pt; color:#03484e; margin-top:0; margin-bottom:12;"">EvveTix notification - New encrypted message</p>";
                                message1 += @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message1 += @"<table width=""740"" border=""0"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-bottom:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message1 += @"  <tr>";
                                message1 += @"    <td>";
                                foreach (var url in urls)
                                {
                                    message1 += @"      <p>Please <a style=""background-color:#FFFF00;"" href=""" + url + "?SenderEmailId=" + SenderEmailId + @""">click here</a> to view the message.</p>";
                                }
                                message1 += @"      <p>Please see further instructions at the bottom of this email.</p> ";
                                message1 += @"      <hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;"">";
                                message1 += @"    </td> ";
                                message1 += @"  </tr> ";
                                message1 += @"</table> ";

                                message2 = @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message2 += @"<table width=""740"" border=""0"" cellpadding=""3"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-top:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message2 += @"  <tr>";
                                message2 += @"    <td>";
                                message2 += @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">EvveTix - further instructions</p>";
                                message2 += @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">To access the email:</p>";
                                message2 += @"      <ol style=""margin-top:3; margin-bottom:0"">";
                                message2 += @"        <li>";
                                message2 += @"          <p style=""margin-top:0; margin-bottom:0"">Click on the link above.</p>";
                                message2 += @"        </li>";
                                message2 += @"        <li>";
                                message2 += @"          <p style=""margin-top:0; margin-bottom:0"">Provide EvveTix login credentials.</p>";
                                message2 += @"        </li>";
                                message2 += @"        <li>";
                                message2 += @"          <p style=""margin-top:0; margin-bottom:0"">If you do not have login credentials you will be asked to create them.</p>";
                                message2 += @"        </li>";
                                message2 += @"      </ol>";
                                message2 += @"    </td>";
                                message2 += @"  </tr>";
                                message2 += @"</table>";
                                message2 += @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                break;

                            case EvveTixAction.Portal:

                                message1 = @"<p style=""font-family:Arial; font-size:12pt; color:#03484e; margin-top:0; margin-bottom:12;"">EvveTix notification - New document(s) in your portal</p>";
                                message1 += @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message1 = message1 + @"<table width=""740"" border=""0"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-bottom:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message1 = message1 + @"  <tr>";
                                message1 = message1 + @"    <td>";

                                if (urls.Count > 0)
                                {
                                    message1 = message1 + @"      <p>Please <a style=""background-color:#FFFF00;"" href=""" + urls[0] + @""">click here</a> to access your secure portal.</p>";
                                }

                                message1 = message1 + @"      <p>Please see the message from the sender below and further instructions at the bottom of this email.</p> ";

                                message1 = message1 + @"      <hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;"">";
                                message1 = message1 + @"    </td> ";
                                message1 = message1 + @"  </tr> ";
                                message1 = message1 + @"</table> ";

                                message2 = @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message2 = message2 + @"<table width=""740"" border=""0"" cellpadding=""3"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-top:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message2 = message2 + @"  <tr>";
                                message2 = message2 + @"    <td>";
                                message2 = message2 + @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">EvveTix - further instructions</p>";
                                message2 = message2 + @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">To access the document(s):</p>";
                                message2 = message2 + @"      <ol style=""margin-top:3; margin-bottom:0"">";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">Click on the link above.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">Provide EvveTix login credentials.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">If you do not have login credentials you will be asked to create them.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"      </ol>";
                                message2 = message2 + @"    </td>";
                                message2 = message2 + @"  </tr>";
                                message2 = message2 + @"</table>";
                                message2 = message2 + @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                break;

                            case EvveTixAction.Sign:

                                message1 = @"<p style=""font-family:Arial; font-size:12pt; color:#03484e; margin-top:0; margin-bottom:12;"">EvveTix notification - New e-signature request</p>";
                                message1 = message1 + @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message1 = message1 + @"<table width=""740"" border=""0"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-bottom:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message1 = message1 + @"  <tr>";
                                message1 = message1 + @"    <td>";

                                // Lists the document count, one per signing link. With 3 links the
                                // text reads "sent 3 document(s)" and three numbered links follow.
                                // With exactly 1 link, the single-link sentence is used instead.
                                message1 = message1 + @"      <p>You have been sent " + urls.Count.ToString() + " document(s) to sign online.</p> ";

                                if (urls.Count > 1)
                                {
                                    message1 = message1 + @"      <p>Once ready, please click on the link(s) below which will take you to our secure document signing page:</p> ";
                                    for (int i = 0; i < urls.Count; i++)
                                    {
                                        message1 = message1 + @"      <p>Please click <a style=""background-color:#FFFF00;"" href=""" + urls[i] + @""">here</a> to sign document " + (i + 1) + "</p>";
                                    }
                                }
                                else if (urls.Count > 0)
                                {
                                    message1 = message1 + @"      <p>Once ready, please <a style=""background-color:#FFFF00;"" href=""" + urls[0] + @""">click here</a> to access your secure document signing page.</p>";
                                }
                                message1 = message1 + @"      <p>Please see the message from the sender below and further instructions at the bottom of this email.</p> ";

                                message1 = message1 + @"      <hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;"">";
                                message1 = message1 + @"    </td> ";
                                message1 = message1 + @"  </tr> ";
                                message1 = message1 + @"</table> ";

                                message2 = @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                message2 = message2 + @"<table width=""740"" border=""0"" cellpadding=""3"" style=""font-family:Arial; font-size:10pt; color:#333333; padding-top:6px; margin-top:0; margin-bottom:0; border-collapse:collapse;"">";
                                message2 = message2 + @"  <tr>";
                                message2 = message2 + @"    <td>";
                                message2 = message2 + @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">EvveTix - further instructions</p>";
                                message2 = message2 + @"      <p style=""margin-top:0; margin-bottom:0; font-weight:bold"">How to electronically sign the agreement:</p>";
                                message2 = message2 + @"      <ol style=""margin-top:3; margin-bottom:0"">";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">Click on the link above to view and sign the document in your web browser. You will be asked to provide your login credentials first. If you do not have them, EvveTix will ask you to create them.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">If you have been sent more than 1 document to sign, this email will contain more than 1 link.  You need to click on each link to approve each document.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"        <li>";
                                message2 = message2 + @"          <p style=""margin-top:0; margin-bottom:0"">After you sign all documents, you will receive one or more messages with download links to signed versions of the documents you just signed.   These links will expire after 24 hours.  We will also file copies of the signed documents in your free EvveTix account.</p>";
                                message2 = message2 + @"        </li>";
                                message2 = message2 + @"      </ol>";
                                message2 = message2 + @"    </td>";
                                message2 = message2 + @"  </tr>";
                                message2 = message2 + @"</table>";
                                message2 = message2 + @"<table width=""740"" border=""0"">  <tr><td><hr style=""color:#03484e ; background-color:#03484e ;height: 1px; border:none;""></td></tr></table>";
                                break;
                        }


                        if (oSendSafelyParameters.action == EvveTixAction.Crypt)
                        {
                            // For Crypt, the original content has already gone to the service, so
                            // the outgoing email keeps only a fixed subject and an empty body.
                            // HTMLBody is read again so the notice wraps that empty body.
                            oEmail.Subject = "New encrypted message";
                            oEmail.Body = "";
                            HTMLBody = oEmail.HTMLBody;
                        }

                        // Only fully upper- or lower-case tags are normalized, so the lower-case
                        // searches below also find upper-case tags.
                        HTMLBody = HTMLBody.Replace("<BODY", "<body");
                        HTMLBody = HTMLBody.Replace("</BODY>", "</body>");
                        // Both blocks are inserted only when both body tags exist and both blocks
                        // were built. Otherwise the body is written back unchanged.
                        if (HTMLBody.Contains("<body") && HTMLBody.Contains("</body>") && !string.IsNullOrEmpty(message1) && !string.IsNullOrEmpty(message2))
                        {
                            // Finds the ">" that closes the opening body tag. For "<html><body
                            // class=x>Hi</body>", "<body" is at 6, the ">" is at 19, and message1
                            // goes in at index 20, before "Hi".
                            var shift = HTMLBody.IndexOf(">", HTMLBody.IndexOf("<body"));
                            if (shift > 0)
                            {
                                HTMLBody = HTMLBody.Substring(0, shift + 1) + message1 + HTMLBody.Substring(shift + 1);
                                // Replace changes every "</body>" occurrence, putting message2 in
                                // front of each one.
                                HTMLBody = HTMLBody.Replace("</body>", message2 + "</body>");
                            }
                        }

                        oEmail.HTMLBody = HTMLBody;
                    }
                    // The draft is saved with the changed body, attachments and format before Send
                    // is called.
                    oEmail.Save();
                }

                try
                {
                    ((BackgroundWorker)sender).ReportProgress(95, "Sending email");
                    // A send failure is shown to the user and the saved files are put back as
                    // attachments. The method still returns true afterwards.
                    oEmail.Send();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "EvveTix alert");
                    EvveTixRestoreHandledEmail(ref oEmail, guid);
                }

                return true;

            }
            catch (Exception ex)
            {
                // Every exception, including FileIn's success text, is rethrown as a plain
                // Exception carrying only the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds the key list from the key stored in settings and the key the service returns for
        /// one address. encKeys holds the recipient's key first and the settings key second. Any
        /// lookup failure propagates to Send as an exception.
        /// </summary>
        private static void InitEndToEnd(string email, ref Encryptor encryptor, ref List<PgpPublicKey> encKeys)
        {
            var signKey = PgpPublicKeyGetter.ReadPublicKey(Properties.Settings.Default.PublicPgpKey);
            var pk_from_email = PgpPublicKeyGetter.ReadPublicKey(GetPublicPgpKey(email));
            encKeys = new List<PgpPublicKey>() { pk_from_email, signKey };

            encryptor = new Encryptor(false, true);
        }

        /// <summary>
        /// Asks the service for the recipient's public key, authorizing with the static token set
        /// by Send. A non-success status and an explicit Success of false both give the same
        /// cancellation message. A null Success counts as success, and the key string is returned
        /// as received.
        /// </summary>
        private static string GetPublicPgpKey(string email)
        {
            EmailApi emailApi = new EmailApi();
            emailApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + AccessToken);
            var pgpKeyRes = emailApi.EmailEncryptionEndToEndPublicKeyGetPostWithHttpInfo(email);
            if (pgpKeyRes.StatusCode != ThisAddIn.HTTP_SUCCESS_CODE)
            {
                throw new Exception($"The public encryption key for {email} has not been found. Please tell the recipient to (1) install EvveTix Outlook plugin or Chrome extension for Gmail and (2) generate encryption keys in plugin settings.\nSending of this message has been cancelled.");
            }

            if (pgpKeyRes.Data.Success != null && !(bool)pgpKeyRes.Data.Success)
            {
                throw new Exception($"The public encryption key for {email} has not been found. Please tell the recipient to (1) install EvveTix Outlook plugin or Chrome extension for Gmail and (2) generate encryption keys in plugin settings.\nSending of this message has been cancelled.");
            }

            return pgpKeyRes.Data.PublicKey;
        }

        /// <summary>
        /// Re-attaches every file found in this send's temp folder and saves the draft. Errors,
        /// including a missing folder, are shown in a message box and not thrown, so the caller
        /// carries on.
        /// </summary>
        internal static void EvveTixRestoreHandledEmail(ref MailItem oEmail, string guid)
        {
            try
            {
                List<string> attachments = new List<string>();
                attachments.AddRange(System.IO.Directory.EnumerateFiles(System.IO.Path.GetTempPath() + guid + "\\"));
                foreach (string oAttachment in attachments)
                {
                    oEmail.Attachments.Add(oAttachment, Type.Missing, Type.Missing, Type.Missing);
                }
                oEmail.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }

        /// <summary>
        /// Returns an SMTP address for the sender. Exchange senders ("EX") use the Exchange user's
        /// primary address when the entry is an Exchange user or remote user, and otherwise the
        /// MAPI property named by the constant. Other senders use the sending account's address
        /// when an account is set, then SenderEmailAddress. Null is returned when an Exchange
        /// sender or Exchange user cannot be resolved.
        /// </summary>
        private static string GetSenderSMTPAddress(ref Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

            if (mail == null)
            {
                throw new ArgumentNullException();
            }

            // Only Exchange senders need a lookup, since their SenderEmailAddress is not a plain
            // SMTP address.
            if (mail.SenderEmailType == "EX")
            {
                Microsoft.Office.Interop.Outlook.AddressEntry sender = mail.Sender;

                if (sender != null)
                {
                    //Now we have an AddressEntry representing the Sender
                    if (sender.AddressEntryUserType ==
                        Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry
                        || sender.AddressEntryUserType ==
                        Microsoft.Office.Interop.Outlook.OlAddressEntryUserType
                            .olExchangeRemoteUserAddressEntry)
                    {
                        //Use the ExchangeUser object PrimarySMTPAddress
                        Microsoft.Office.Interop.Outlook.ExchangeUser exchUser = sender.GetExchangeUser();
                        return exchUser != null ? exchUser.PrimarySmtpAddress : null;
                    }
                    else
                    {
                        // PropertyAccessor reads the property through its schema name. The result
                        // is null when the property value is not a string.
                        return sender.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                    }
                }
                else
                {
                    return null;
                }
            }

            // The sending account's address is tried before SenderEmailAddress, which is the
            // fallback when no account is set.
            if (mail.SendUsingAccount != null)
            {
                return mail.SendUsingAccount.SmtpAddress;
            }

            return mail.SenderEmailAddress;
        }

    }
}
