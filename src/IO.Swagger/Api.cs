/*
 * Thin typed wrappers over the EvveTix web API, each method posting to one path through a fresh
 * ApiClient. ApiBase starts every wrapper on the shared Configuration.Default, so a header added
 * through any wrapper goes with every later request from all of them. Form fields go through
 * ApiClient.AddFields, which skips null values, and streams go through ApiClient.AddFile. The
 * listing call instead sends its Body model as a snake_case JSON request body. Each method hands
 * back the HTTP status with the deserialized answer rather than throwing on an error status.
 */
using System.Collections.Generic;
using System.IO;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json;
using RestSharp;

namespace IO.Swagger.Api
{
    public class ApiBase
    {
        /// <summary>
        /// Holds the static instance itself, not a copy; assign a new Configuration to keep headers
        /// to one object.
        /// </summary>
        public Configuration Configuration { get; set; } = Configuration.Default;

        protected ApiClient ApiClient
        {
            // A new ApiClient is built on every access, so each call uses whatever Configuration
            // is set at that moment.
            get { return new ApiClient(this.Configuration); }
        }
    }

    public class FolderApi : ApiBase
    {
        public ApiResponse<InlineResponse200> ListingPostWithHttpInfo(Body body)
        {
            // With the snake_case settings, FolderId is sent as folder_id; a null FolderId is
            // still written, as JSON null.
            return this.ApiClient.Post<InlineResponse200>("/listing", r => r.AddParameter("application/json", JsonConvert.SerializeObject(body, ApiClient.SerializerSettings), ParameterType.RequestBody));
        }
    }

    public class PortalApi : ApiBase
    {
        public ApiResponse<InlineResponse2014> PortalsListPostWithHttpInfo()
        {
            // No fields are added, so the request carries only the default headers.
            return this.ApiClient.Post<InlineResponse2014>("/portals/list");
        }

        public ApiResponse<InlineResponse2011> PortalsSendfilePostWithHttpInfo(string email, Stream file, string firstName, string lastName, string portalName, string message, string subject)
        {
            return this.ApiClient.Post<InlineResponse2011>("/portals/sendfile", r =>
            {
                ApiClient.AddFields(r, "email", email, "first_name", firstName, "last_name", lastName, "portal_name", portalName, "message", message, "subject", subject);
                ApiClient.AddFile(r, "file", file);
            });
        }
    }

    public class SigningApi : ApiBase
    {
        public ApiResponse<InlineResponse2012> SigningRequestPostWithHttpInfo(string action, string title, string message, Stream file, string recipients, string cc, string expiresAt, string reminder, string redirectUrl, string callbackUrl, bool? notify)
        {
            return this.ApiClient.Post<InlineResponse2012>("/signing/request", r =>
            {
                // Nullable notify is sent as bool.ToString text, True or False, and left out when
                // null.
                ApiClient.AddFields(r, "action", action, "title", title, "message", message, "recipients", recipients, "cc", cc, "expires_at", expiresAt, "reminder", reminder, "redirect_url", redirectUrl, "callback_url", callbackUrl, "notify", notify);
                ApiClient.AddFile(r, "file", file);
            });
        }
    }

    public class FilesApi : ApiBase
    {
        public ApiResponse<InlineResponse201> FileUploadPostWithHttpInfo(Stream file, long? folderId)
        {
            return this.ApiClient.Post<InlineResponse201>("/file/upload", r =>
            {
                // folder_id is omitted when null; otherwise it goes out as decimal text.
                ApiClient.AddFields(r, "folder_id", folderId);
                ApiClient.AddFile(r, "file", file);
            });
        }
    }

    public class EmailApi : ApiBase
    {
        /// <summary>
        /// Data is the raw answer, whose RawBytes are the file.
        /// </summary>
        public ApiResponse<IRestResponse> FileDownloadPostWithHttpInfo(long? fileId)
        {
            // Uses the untyped Post because the answer is file bytes, not JSON; the status is cast
            // from the HttpStatusCode enum to its number.
            var response = this.ApiClient.Post("/file/download", r => ApiClient.AddFields(r, "file_id", fileId));
            return new ApiResponse<IRestResponse>((int)response.StatusCode, response);
        }

        public ApiResponse<InlineResponse2015> EmailEncryptionSendPostWithHttpInfo(string senderEmail, string recipientEmail, string body, string subject, List<string> attachments)
        {
            return this.ApiClient.Post<InlineResponse2015>("/email/encryption/send", r =>
            {
                ApiClient.AddFields(r, "sender_email", senderEmail, "recipient_email", recipientEmail, "body", body, "subject", subject);
                // Attachments are file paths, each added under the same field name, attachments.
                foreach (var attachment in attachments)
                    r.AddFile("attachments", attachment);
            });
        }

        public ApiResponse<InlineResponse2017> EmailEncryptionReceivePostWithHttpInfo(string emailUrl)
        {
            return this.ApiClient.Post<InlineResponse2017>("/email/encryption/receive", r => ApiClient.AddFields(r, "email_url", emailUrl));
        }

        public ApiResponse<InlineResponse2016> EmailEncryptionEndToEndPublicKeyGetPostWithHttpInfo(string email)
        {
            return this.ApiClient.Post<InlineResponse2016>("/email/encryption/end-to-end/public-key/get", r => ApiClient.AddFields(r, "email", email));
        }

        public ApiResponse<InlineResponse201> EmailEncryptionEndToEndPublicKeyReplacePostWithHttpInfo(string publicKey)
        {
            return this.ApiClient.Post<InlineResponse201>("/email/encryption/end-to-end/public-key/replace", r => ApiClient.AddFields(r, "public_key", publicKey));
        }
    }
}
