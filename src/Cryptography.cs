/*
 * Replaces an Outlook mail's encrypted content with plain content in one of two ways.
 * EvveTixPgpDecrypt decrypts the PGP-armored body, and each attachment that Helper.IsImage
 * rejects, with the key from user settings. It writes the decrypted copies to a temporary folder
 * before swapping them into the item. EvveTixDecrypt sends the link found in the HTML body to the
 * web service and replaces the subject, body and all attachments with what comes back. Both save
 * the item and delete their temporary folder in a finally block, so the folder goes even when a
 * later step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using IO.Swagger.Api;
using Microsoft.Office.Interop.Outlook;
using Safester.CryptoLibrary.Api;
using Exception = System.Exception;

namespace ElveRo
{
    /// <summary>
    /// Decrypts received mail in place: end-to-end (PGP) with the stored private key, or through the
    /// EvveTix service for a mail sent with Crypt.
    /// </summary>
    internal class Cryptography
    {
        /// <summary>
        /// Decrypts the armored body and every non-image attachment. All is decrypted before the item
        /// is changed, so a wrong password throws and leaves the item as it was.
        /// </summary>
        internal static void EvveTixPgpDecrypt(ref MailItem oEmail, string password)
        {
            var decryptor = new Decryptor(Properties.Settings.Default.PrivatePgpKey, password.ToCharArray());
            // Text before the armor header is cut off, so only the PGP block is decrypted; a body
            // without the header gives IndexOf -1, and Substring then throws before the item
            // changes.
            var body = decryptor.Decrypt(oEmail.Body.Substring(oEmail.Body.IndexOf("-----BEGIN PGP MESSAGE-----")));

            // A fresh GUID-named folder under the temp path keeps this call's files apart from any
            // other call's.
            var dir = Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";
            Directory.CreateDirectory(dir);
            try
            {
                var files = new List<string>();
                // The Outlook Attachments collection is 1-based, hence the loop runs from 1 to
                // Count inclusive.
                for (int i = 1; i <= oEmail.Attachments.Count; i++)
                {
                    if (!Helper.IsImage(oEmail.Attachments[i].FileName))
                    {
                        // Path.GetFileName strips any directory part of the attachment name, so
                        // the file lands inside the temp folder.
                        var filePath = dir + Path.GetFileName(oEmail.Attachments[i].FileName);
                        // The encrypted copy gets an extra suffix so that the decrypted output can
                        // take the plain name, which becomes the new attachment's name.
                        oEmail.Attachments[i].SaveAsFile(filePath + ".encrypted");
                        using (Stream inputStream = File.OpenRead(filePath + ".encrypted"))
                        using (Stream outputStream = File.Create(filePath))
                        {
                            decryptor.Decrypt(inputStream, outputStream);
                        }
                        files.Add(filePath);
                    }
                }

                // Removing by index shifts later attachments down, so the loop runs from the end.
                // With [A, image B, C], it removes C, skips B, then removes A, leaving B.
                for (int i = oEmail.Attachments.Count; i >= 1; i--)
                {
                    if (!Helper.IsImage(oEmail.Attachments[i].FileName))
                        oEmail.Attachments.Remove(i);
                }
                // The decrypted files are added only after the removals, so the loop above never
                // sees them.
                foreach (var file in files)
                    oEmail.Attachments.Add(file);
                oEmail.Body = body;
                oEmail.Save();
            }
            finally
            {
                // The recursive delete removes both the .encrypted copies and the decrypted files
                // once the item has been saved.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Gets the message that the body's link names back from the service, and puts its subject,
        /// body and attachments into the item.
        /// </summary>
        internal static void EvveTixDecrypt(ref MailItem oEmail, string accessToken)
        {
            // Takes the first href whose URL carries a SenderEmailId query parameter; group 1 is
            // the URL without its quotes.
            var emailUrl = Regex.Match(oEmail.HTMLBody, "href=\"([^\"]*\\?SenderEmailId=[^\"]*)\"").Groups[1].Value;

            EmailApi emailApi = new EmailApi();
            // The header goes onto the shared Configuration.Default, which every ApiBase starts
            // with, so it stays for later calls from any Api object.
            emailApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);
            var response = emailApi.EmailEncryptionReceivePostWithHttpInfo(emailUrl);
            // ApiClient turns an empty answer into null Data; this is checked first, so the next
            // test can read Data's fields.
            if (response.Data == null)
                throw new Exception($"Oops! Something went wrong on EvveTix web site. Response.StatusCode = {response.StatusCode}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example.");
            // A non-200 status and Success false both stop here, before any attachment is removed.
            if (response.StatusCode != ThisAddIn.HTTP_SUCCESS_CODE || response.Data.Success == false)
                throw new Exception($"Can't perform operation because of error.\nResponse.ErrorCode = {response.Data.ErrorCode}.\nResponse.ErrorMessage = {response.Data.ErrorMessage}.");

            var dir = Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";
            Directory.CreateDirectory(dir);
            try
            {
                // Always removes index 1, because the collection renumbers after each removal.
                while (oEmail.Attachments.Count > 0)
                    oEmail.Attachments.Remove(1);
                // Each returned attachment is written to the temp folder under its bare file name
                // and then attached from there.
                foreach (var attachment in response.Data.Attachments)
                {
                    var filePath = dir + Path.GetFileName(attachment.Name);
                    File.WriteAllBytes(filePath, attachment.Content);
                    oEmail.Attachments.Add(filePath);
                }
                oEmail.Subject = response.Data.Subject;
                oEmail.HTMLBody = response.Data.Body;
                oEmail.Save();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
