/*
 * Data shapes for the web API's JSON, matched by ApiClient's snake_case settings, so FolderId maps
 * to folder_id and SenderEmailId to sender_email_id. Each answer type derives from
 * InlineResponse201 and so carries its success and error fields beside its own data. Every member
 * is a reference or nullable type, so a field missing from an answer stays null.
 */
using System.Collections.Generic;

namespace IO.Swagger.Model
{
    public class Body
    {
        /// <summary>
        /// The parameter is optional, so new Body() leaves FolderId null.
        /// </summary>
        public Body(int? folderId = null)
        {
            this.FolderId = folderId;
        }

        public int? FolderId { get; set; }
    }

    /// <summary>
    /// The success and error fields that every answer carries.
    /// </summary>
    public class InlineResponse201
    {
        public bool? Success { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class InlineResponse200 : InlineResponse201
    {
        public List<Listing> Listing { get; set; }
    }

    public class Listing
    {
        public enum TypeEnum
        {
            /// <summary>
            /// Numeric JSON values map directly onto these members.
            /// </summary>
            Number1 = 1,
            Number2 = 2
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public TypeEnum? Type { get; set; }
        public string Extension { get; set; }
    }

    public class InlineResponse2014 : InlineResponse201
    {
        public List<Portal> Portals { get; set; }
    }

    public class Portal
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public List<PortalEmail> Invites { get; set; }
        public List<PortalEmail> Members { get; set; }
    }

    public class PortalEmail
    {
        public string Email { get; set; }
    }

    public class InlineResponse2011 : InlineResponse201
    {
        public string Url { get; set; }
    }

    public class InlineResponse2012 : InlineResponse201
    {
        public string SigningUrl { get; set; }
    }

    public class InlineResponse2015 : InlineResponse201
    {
        public string EmailUrl { get; set; }
        public string SenderEmailId { get; set; }
    }

    public class InlineResponse2016 : InlineResponse201
    {
        public string PublicKey { get; set; }
    }

    public class InlineResponse2017 : InlineResponse201
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Filled by EvveTixDecrypt into the mail, one file per entry.
        /// </summary>
        public List<EmailAttachment> Attachments { get; set; }
    }

    public class EmailAttachment
    {
        public string Name { get; set; }
        /// <summary>
        /// Newtonsoft reads a byte array from a base64 JSON string.
        /// </summary>
        public byte[] Content { get; set; }
    }
}
