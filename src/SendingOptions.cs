/*
 * Resolves the recipients of an outgoing mail item and checks the item against fixed limits before
 * an EvveTix send. GetRecipients builds the EmailData list that both CheckRestrictions overloads
 * then inspect. The general overload applies shared caps on recipients, attachment count and size.
 * The action overload adds per-action rules and delegates FileIn to CheckFileInRestrictions. Each
 * check reports failure by returning false and writing a user-facing message into warningMsg, and
 * image attachments are left out of attachment counts and size limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ElveRo;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Drawing;

namespace ElveRo
{
    public class SendingOptions
    {
        /// <summary>
        /// Megabytes. Attachment.Size is compared in bytes after this is multiplied by 1024 twice,
        /// so the byte limit is 15 * 1024 * 1024 = 15,728,640.
        /// </summary>
        private static readonly int MaxFileSizeMb = 15;
        private static readonly int MinRecipientsAmount = 1;
        private static readonly int MaxRecipientsAmountPortal = 1;
        private static readonly int MaxRecipientsAmountEncrypt = 1;
        private static readonly int MaxRecipientsAmountSign = 1;
        private static readonly int MaxRecipientsAmount = 2;
        private static readonly int MinAttachmentsAmount = 1;
        private static readonly int MaxAttachmentsAmountSign = 5;
        public static readonly int MaxAttachmentsAmount = 5;

        /// <summary>
        /// Starts from the address entry's address. If that lacks an @, it tries the linked
        /// contact's Email1Address and then the Exchange user's address. Any exception returns an
        /// empty string and puts the message in errorMsg, and callers treat that as unresolved.
        /// </summary>
        public static string GetEmailAddressFromRecipient(Recipient recipient, ref string errorMsg)
        {
            string toAddress = "";
            try
            {
                toAddress = recipient.AddressEntry.Address;
                if (!toAddress.Contains("@") && recipient.AddressEntry.GetContact() != null)
                    toAddress = recipient.AddressEntry.GetContact().Email1Address;
                if (!toAddress.Contains("@") && recipient.AddressEntry.GetExchangeUser() != null)
                    toAddress = recipient.AddressEntry.GetExchangeUser().Address;
            }
            catch (System.Exception ex)
            {
                errorMsg = ex.Message;
                return "";
            }
            return toAddress;
        }

        public static bool GetRecipients(ref MailItem oEmail, ref List<EmailData> recipients, ref string warningMsg)
        {
            try
            {
                foreach (Recipient recipient in oEmail.Recipients)
                {
                    string errorMsg = "";
                    string emailAddress = GetEmailAddressFromRecipient(recipient, ref errorMsg);
                    // One recipient that cannot be resolved aborts the whole collection, and
                    // entries already added stay in the list.
                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        warningMsg = "Cannot resolve recipient. "+errorMsg +". Sending was canceled";
                        return false;
                    }

                    recipients.Add(new EmailData() { email_address = emailAddress });
                }
            }
            catch (System.Exception ex)
            {
                // This path does not return, so the fallback below can still produce recipients.
                warningMsg = "Cannot resolve recipient. " + ex.Message + ". Sending was canceled";
            }

            if (recipients.Count == 0)
            {
                // Fallback when Recipients yields nothing: each of To, CC and BCC that contains an
                // @ is added as a single entry holding the whole field text.
                if (oEmail.To != null && oEmail.To.Contains('@'))
                    recipients.Add(new EmailData() { email_address = oEmail.To });
                if (oEmail.CC != null && oEmail.CC.Contains('@'))
                    recipients.Add(new EmailData() { email_address = oEmail.CC });
                if(oEmail.BCC != null && oEmail.BCC.Contains('@'))
                    recipients.Add(new EmailData() { email_address = oEmail.BCC });
            }

            if (recipients.Count == 0)
            {
                warningMsg = "Cannot resolve recipient. Sending was canceled";
            }

            // True only when at least one recipient exists; the list is only appended to, never
            // cleared, so any entries already in it are counted too.
            return recipients.Count > 0;
        }

        /// <summary>
        /// Checks run in this order: at least one recipient, at most MaxAttachmentsAmount non-image
        /// attachments, at most two recipients, then each non-image attachment within the size
        /// limit. The first failure sets the message and stops.
        /// </summary>
        public static bool CheckRestrictions(ref MailItem oEmail, ref List<EmailData> recipients, ref string warningMsg)
        {
            if (recipients.Count < MinRecipientsAmount)
            {
                warningMsg = "Please splecify at least one email.";
                return false;
            }

            if (OutlookHelper.NotImageAttachmentsCount(ref oEmail) > MaxAttachmentsAmount)
            {
                warningMsg = "Max number of attachments that can be attached is " + MaxAttachmentsAmount + ". Sending was canceled";
                return false;
            }

            if (recipients.Count > MaxRecipientsAmount)
            {
                warningMsg = "Max number of recipients is " + MaxRecipientsAmount + ". Sending was canceled";
                return false;
            }

            // Outlook's Attachments collection is 1-based, so i runs from 1 to Count inclusive.
            // Example: a 20 MB PDF exceeds 15,728,640 bytes and fails, while a 20 MB image passes.
            for (int i = 1; i <= oEmail.Attachments.Count; i++)
            {
                if (!Helper.IsImage(oEmail.Attachments[i].FileName) && oEmail.Attachments[i].Size > MaxFileSizeMb * 1024 * 1024)
                {
                    warningMsg = string.Format("Attachment size exceeds the allowable limit ({0} MB). Sending was canceled", MaxFileSizeMb);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Per-action limits on top of the general check. Sign and Default need at least one
        /// non-image attachment. Sign also caps attachments at five and recipients at one, and
        /// Default and Crypt cap recipients at one. FileIn returns the result of
        /// CheckFileInRestrictions, and any other action passes.
        /// </summary>
        public static bool CheckRestrictions(EvveTixAction action, ref MailItem oEmail, ref List<EmailData> recipients, ref string warningMsg)
        {
            if (action == EvveTixAction.Sign || action == EvveTixAction.Default)
            {
                if (OutlookHelper.NotImageAttachmentsCount(ref oEmail) < MinAttachmentsAmount)
                {
                    warningMsg = "The email was not sent. Please attach at least one file in Word or PDF format and try again.";
                    return false;
                }
            }

            if (action == EvveTixAction.Sign)
            {
                if (OutlookHelper.NotImageAttachmentsCount(ref oEmail) > MaxAttachmentsAmountSign)
                {
                    warningMsg = "Max number of attachments that can be attached for signature is " + MaxAttachmentsAmountSign + ". Sending was canceled";
                    return false;
                }

                if (recipients.Count > MaxRecipientsAmountSign)
                {
                    warningMsg = "Max number of recipients for signature is " + MaxRecipientsAmountSign + ". Sending was canceled";
                    return false;
                }
            }
            else if (action == EvveTixAction.Default)
            {
                if (recipients.Count > MaxRecipientsAmountPortal)
                {
                    warningMsg = "Portal Upload. Max number of recipients is " + MaxRecipientsAmountPortal + ". Sending was canceled";
                    return false;
                }
            }
            else if (action == EvveTixAction.Crypt)
            {
                if (recipients.Count > MaxRecipientsAmountEncrypt)
                {
                    warningMsg = "Encrypt. Max number of recipients is " + MaxRecipientsAmountEncrypt + ". Sending was canceled";
                    return false;
                }
            }
            else if (action == EvveTixAction.FileIn)
            {
                return CheckFileInRestrictions(ref oEmail, ref warningMsg);
            }

            return true;
        }

        /// <summary>
        /// Requires at least one non-image attachment and applies the same per-attachment size
        /// limit as the general check, without looking at recipients.
        /// </summary>
        public static bool CheckFileInRestrictions(ref MailItem oEmail, ref string warningMsg)
        {
            if (OutlookHelper.NotImageAttachmentsCount(ref oEmail) <= 0)
            {
                warningMsg = "The email was not sent. Please attach at least one file in Word or PDF format and try again.";
                return false;
            }

            for (int i = 1; i <= oEmail.Attachments.Count; i++)
            {
                if (!Helper.IsImage(oEmail.Attachments[i].FileName) && oEmail.Attachments[i].Size > MaxFileSizeMb * 1024 * 1024)
                {
                    warningMsg = string.Format("Attachment size exceeds the allowable limit ({0} MB). Sending was canceled", MaxFileSizeMb);
                    return false;
                }
            }
            return true;
        }
    

    }
}
