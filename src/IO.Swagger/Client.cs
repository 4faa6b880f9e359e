/*
 * A minimal REST layer shared by the API wrappers. Configuration keeps default headers in a
 * dictionary and reads the base address from settings on each access. ApiClient.Post copies those
 * headers into a new RestSharp POST and lets the caller add fields and files. It then executes the
 * request on a new RestClient. The typed Post deserializes the content with snake_case names, and
 * ApiResponse pairs the result with the numeric status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;

namespace IO.Swagger.Client
{
    public class Configuration
    {
        /// <summary>
        /// Settable and static; every ApiBase starts with this one instance, so headers added to it
        /// are shared.
        /// </summary>
        public static Configuration Default { get; set; } = new Configuration();

        public Dictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();

        public string BasePath
        {
            get { return ElveRo.Properties.Settings.Default.BaseAddress; }
        }

        public void AddDefaultHeader(string key, string value)
        {
            // Indexer assignment replaces an existing value, so setting Authorization twice keeps
            // only the latest token.
            this.DefaultHeader[key] = value;
        }
    }

    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, T data)
        {
            this.StatusCode = statusCode;
            this.Data = data;
        }

        public int StatusCode { get; private set; }

        public T Data { get; private set; }
    }

    /// <summary>
    /// Posts a request to the web API; an error status is answered, not thrown.
    /// </summary>
    public class ApiClient
    {
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } };

        public ApiClient(Configuration configuration)
        {
            this.Configuration = configuration;
        }

        public Configuration Configuration { get; private set; }

        public IRestResponse Post(string path, Action<RestRequest> build = null)
        {
            var request = new RestRequest(path, Method.POST);
            foreach (var header in this.Configuration.DefaultHeader)
                request.AddHeader(header.Key, header.Value);
            // The caller's fields and files are added after the headers, on the same request.
            build?.Invoke(request);
            return new RestClient(this.Configuration.BasePath).Execute(request);
        }

        public ApiResponse<T> Post<T>(string path, Action<RestRequest> build = null)
        {
            var response = this.Post(path, build);
            // Null content becomes an empty string, which deserializes to null, so an answer with
            // no body gives null Data rather than an exception.
            return new ApiResponse<T>((int)response.StatusCode, JsonConvert.DeserializeObject<T>(response.Content ?? "", SerializerSettings));
        }

        /// <summary>
        /// Adds the form fields that have a value.
        /// </summary>
        public static void AddFields(RestRequest request, params object[] nameValuePairs)
        {
            // Arguments are name-then-value pairs: AddFields(r, "a", 1, "b", null) adds only a=1.
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                if (nameValuePairs[i + 1] != null)
                    request.AddParameter((string)nameValuePairs[i], nameValuePairs[i + 1].ToString());
            }
        }

        public static void AddFile(RestRequest request, string name, Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                // Copies the stream's bytes from its current position; a FileStream supplies its
                // file name, and any other stream is named after the field.
                request.AddFile(name, memory.ToArray(), stream is FileStream ? Path.GetFileName(((FileStream)stream).Name) : name);
            }
        }
    }
}
