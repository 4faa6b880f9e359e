/*
 * Counts a mail item's attachments whose file names do not map to an image MIME type, using
 * Helper.IsImage.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ElveRo
{
    class OutlookHelper
    {

        public static int NotImageAttachmentsCount(ref MailItem oEmail)
        {
            int attachments = 0;
            // Outlook collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (var i = 1; i <= oEmail.Attachments.Count; i++)
            {
                if (!Helper.IsImage(oEmail.Attachments[i].FileName))
                {
                    attachments++;
                }
            }
            return attachments;
        }
    }
}
