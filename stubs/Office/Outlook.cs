// Stand-in for Outlook's interop types (Microsoft.Office.Interop.Outlook), not Outlook: the types and
// members that the add-in calls, with mail items that keep their body, attachments and recipients in
// memory and are stored by Send() into a folder, as the stand-in Outlook program shows them.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Mail items live in memory. Every setter and attachment change bumps Version, and setting
    /// Body or HTMLBody rewrites the other. Load rebuilds an item from a folder's mail.json and
    /// re-reads each attachment file from that folder.
    /// </summary>
    public enum OlBodyFormat { olFormatUnspecified, olFormatPlain, olFormatHTML, olFormatRichText }

    public enum OlAddressEntryUserType { olExchangeUserAddressEntry, olExchangeRemoteUserAddressEntry, olSmtpAddressEntry = 30 }

    public class Action { }

    /// <summary>A 1-based collection, as Outlook's are.</summary>
    public class OutlookCollection<T> : IEnumerable
    {
        public readonly List<T> Items = new List<T>();
        public int Count { get { return this.Items.Count; } }
        public T this[int index] { get { return this.Items[index - 1]; } }
        public IEnumerator GetEnumerator() { return this.Items.GetEnumerator(); }
    }

    public class Inspectors : OutlookCollection<Inspector> { }
    public class Selection : OutlookCollection<object> { }
    public class Recipients : OutlookCollection<Recipient> { }

    public class Application
    {
        public Inspectors Inspectors { get; } = new Inspectors();
    }

    public class Inspector
    {
        public Inspector(object item) { this.CurrentItem = item; }
        public object CurrentItem { get; }
    }

    public class Explorer
    {
        public Selection Selection { get; } = new Selection();
    }

    public class Account { public string SmtpAddress { get; set; } }
    public class ContactItem { public string Email1Address { get; set; } }
    public class ExchangeUser { public string Address { get; set; } public string PrimarySmtpAddress { get; set; } }

    public class PropertyAccessor
    {
        // The stand-in holds no MAPI properties.
        public object GetProperty(string schemaName) { return null; }
    }

    public class AddressEntry
    {
        public AddressEntry(string address) { this.Address = address; }
        public string Address { get; }
        /// <summary>
        /// Always SMTP here, whatever the address, where Outlook reports the entry's real type.
        /// </summary>
        public OlAddressEntryUserType AddressEntryUserType { get { return OlAddressEntryUserType.olSmtpAddressEntry; } }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        // SMTP entries have neither a contact nor an Exchange user.
        public ContactItem GetContact() { return null; }
        public ExchangeUser GetExchangeUser() { return null; }
    }

    public class Recipient
    {
        public Recipient(string address) { this.AddressEntry = new AddressEntry(address); }
        public AddressEntry AddressEntry { get; }
    }

    public class Attachment
    {
        internal Attachments Parent;
        public Attachment(string fileName, byte[] content) { this.FileName = fileName; this.Content = content; }
        public string FileName { get; }
        public byte[] Content { get; }
        public int Size { get { return this.Content.Length; } }
        public void SaveAsFile(string path) { File.WriteAllBytes(path, this.Content); }
        public void Delete() { this.Parent.Remove(this.Parent.Items.IndexOf(this) + 1); }
    }

    public class Attachments : OutlookCollection<Attachment>
    {
        private readonly MailItem owner;
        public Attachments(MailItem owner) { this.owner = owner; }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var attachment = new Attachment(Path.GetFileName((string)Source), File.ReadAllBytes((string)Source)) { Parent = this };
            this.Items.Add(attachment);
            this.owner.Version++;
            return attachment;
        }

        public void Remove(int Index)
        {
            this.Items.RemoveAt(Index - 1);
            this.owner.Version++;
        }
    }

    public class MailItem
    {
        /// <summary>Where Send() stores mail, one folder a mail.</summary>
        public static string MailFolder = "mail";

        private string to, cc, bcc, subject, body = "", htmlBody = ToHtml("");

        public MailItem() { this.Attachments = new Attachments(this); }

        /// <summary>Counts the changes, so that a window sees when to show the item again.</summary>
        public int Version { get; internal set; }
        /// <summary>The folder that the item was read from; null for a draft.</summary>
        public string Folder { get; set; }

        public string To { get { return this.to; } set { this.to = value; this.Version++; } }
        public string CC { get { return this.cc; } set { this.cc = value; this.Version++; } }
        public string BCC { get { return this.bcc; } set { this.bcc = value; this.Version++; } }
        public string Subject { get { return this.subject; } set { this.subject = value; this.Version++; } }
        public string Body { get { return this.body; } set { this.body = value ?? ""; this.htmlBody = ToHtml(this.body); this.Version++; } }
        public string HTMLBody { get { return this.htmlBody; } set { this.htmlBody = value ?? ""; this.body = ToText(this.htmlBody); this.Version++; } }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;
        public Attachments Attachments { get; }
        public AddressEntry Sender { get; set; }
        public string SenderEmailType { get { return "SMTP"; } }
        public string SenderEmailAddress { get { return this.Sender?.Address; } }
        public Account SendUsingAccount { get; set; }
        public bool Sent { get; private set; }

        public Recipients Recipients
        {
            get
            {
                // Unlike Outlook's live collection, this is a new list each time, split from To,
                // CC and BCC on semicolons and commas with blanks dropped; it has no Add, so
                // recipients change only through those strings.
                var recipients = new Recipients();
                foreach (var address in string.Join(";", this.to, this.cc, this.bcc).Split(';', ',').Select(a => a.Trim()).Where(a => a != ""))
                    recipients.Items.Add(new Recipient(address));
                return recipients;
            }
        }

        /// <summary>
        /// Unlike Outlook, which saves a new item to Drafts, this writes only an item that was
        /// loaded from a folder, replacing that whole folder.
        /// </summary>
        public void Save()
        {
            if (this.Folder != null)
                this.Write(this.Folder);
        }

        public void Send()
        {
            this.Write(Path.Combine(MailFolder, System.DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")));
            this.Sent = true;
        }

        private void Write(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (Attachment attachment in this.Attachments)
                attachment.SaveAsFile(Path.Combine(folder, attachment.FileName));
            var stored = new StoredMail { To = this.to, CC = this.cc, BCC = this.bcc, Subject = this.subject, Body = this.body, HTMLBody = this.htmlBody, Sender = this.SenderEmailAddress ?? this.SendUsingAccount?.SmtpAddress, Attachments = this.Attachments.Items.Select(a => a.FileName).ToList() };
            File.WriteAllText(Path.Combine(folder, "mail.json"), JsonConvert.SerializeObject(stored, Formatting.Indented));
        }

        /// <summary>Reads a mail that Send() stored.</summary>
        public static MailItem Load(string folder)
        {
            var stored = JsonConvert.DeserializeObject<StoredMail>(File.ReadAllText(Path.Combine(folder, "mail.json")));
            var mail = new MailItem { Folder = folder, to = stored.To, cc = stored.CC, bcc = stored.BCC, subject = stored.Subject, body = stored.Body, htmlBody = stored.HTMLBody, Sender = new AddressEntry(stored.Sender) };
            foreach (var name in stored.Attachments)
                mail.Attachments.Add(Path.Combine(folder, name));
            return mail;
        }

        private class StoredMail
        {
            public string To, CC, BCC, Subject, Body, HTMLBody, Sender;
            public List<string> Attachments;
        }

        private static string ToHtml(string text)
        {
            return "<html><body>" + Regex.Replace(WebUtility.HtmlEncode(text), "\r?\n", "<br>\n") + "</body></html>";
        }

        private static string ToText(string html)
        {
            var text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>\n?|</(p|tr|li|div)>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        }
    }
}
