/*
 * Wraps HTTP access to one server for the API classes derived from it: each request goes through a
 * single static HttpClient and handler shared by all subclasses, and each relative url is appended
 * to ConfigHelper.Host. Request bodies are serialized to JSON with Newtonsoft.Json, and JSON
 * responses are deserialized into the caller's type. Cookies assigned through the cookies property
 * go into the shared handler, so later requests from any subclass send them.
 */
using Rhino.NortaRex.Services.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    internal abstract class ApiBase
    {
        /// <summary>
        /// Holds the collection last assigned through cookies; the getter returns only this, not
        /// whatever else the handler's container has gathered.
        /// </summary>
        private static CookieCollection _cookieCollection;

        private static HttpClient httpClient;
        private static HttpClientHandler httpClientHandler;

        protected static CookieCollection cookies
        {
            get
            {
                return _cookieCollection;
            }
            set
            {
                _cookieCollection = value;
                // The handler's properties cannot change after its first request, so the cookies
                // are added to its own container: one with the same name, domain and path replaces
                // the earlier one. The value must not be null, because CookieContainer.Add rejects
                // null.
                httpClientHandler.CookieContainer.Add(_cookieCollection);
            }
        }

        static ApiBase()
        {
            httpClientHandler = new HttpClientHandler();
            httpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            httpClient = new HttpClient(httpClientHandler);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ver = ver.Substring(0, ver.Length - 2);
            httpClient.DefaultRequestHeaders.Add("user-agent", "PF-PVP/" + ver);
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
        }

        /// <summary>
        /// Creates or overwrites fileName with the body, but writes nothing and returns false when
        /// GetAsync returns null for a non-success status.
        /// </summary>
        protected async Task<bool> GetAsFileSync(string url, string fileName)
        {
            var content = await GetAsync(url);
            if (content != null)
            {
                using (var stream = new FileStream(fileName, FileMode.Create))
                {
                    stream.Write(content, 0, content.Length);
                }
                return true;
            }
            Console.WriteLine(false);
            return false;
        }

        /// <summary>
        /// Returns null for a non-success status; network failures still throw from HttpClient.
        /// </summary>
        protected async Task<byte[]> GetAsync(string url)
        {
            HttpResponseMessage response = await httpClient.GetAsync(ConfigHelper.Host + url, HttpCompletionOption.ResponseContentRead);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Unlike the byte overload, this does not check the status code, so an error response body
        /// is also deserialized as T.
        /// </summary>
        protected async Task<T> GetAsync<T>(string url)
        {
            HttpResponseMessage response = await httpClient.GetAsync(ConfigHelper.Host + url, HttpCompletionOption.ResponseContentRead);
            return await ParseJsonAsync<T>(response);
        }

        private async Task<T> ParseJsonAsync<T>(HttpResponseMessage response)
        {
            string json = await response.Content.ReadAsStringAsync();
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Blocks the calling thread until both the post and the parsing finish; the body is parsed
        /// whatever the status.
        /// </summary>
        protected T Post<T>(string url, object data)
        {
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            var response = httpClient.PostAsync(ConfigHelper.Host + url, content).GetAwaiter().GetResult();
            return ParseJsonAsync<T>(response).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Posts one multipart part per file, each named after its file, then one text part per
        /// non-null public instance property of data, using its ToString text. It returns the raw
        /// response body whatever the status. Each file is read fully into memory, and data must
        /// not be null, since its GetType call would throw.
        /// </summary>
        protected async Task<string> Upload(string url, object data, IList<string> files)
        {
            var multiForm = new MultipartFormDataContent();

            foreach (var file in files)
            {
                var fileContent = new ByteArrayContent(File.ReadAllBytes(file));
                fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(GetMimeType(Path.GetExtension(file)));
                multiForm.Add(fileContent, Path.GetFileName(file), Path.GetFileName(file));
            }

            var props = data.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(prop => prop.Name, prop => prop.GetValue(data, null));
            foreach (var prop in props)
            {
                if (prop.Value != null)
                {
                    multiForm.Add(new StringContent(prop.Value.ToString()), prop.Key);
                }
            }

            using (var res = await httpClient.PostAsync(ConfigHelper.Host + url, multiForm))
            {
                return await res.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Contains matches case-sensitively, so "notes.txt" gives text/plain but "photo.PNG" falls
        /// through to application/octet-stream.
        /// </summary>
        private string GetMimeType(string extension)
        {
            if (extension.Contains(".txt"))
            {
                return "text/plain";
            }

            if (extension.Contains(".png"))
            {
                return "image/png";
            }

            return "application/octet-stream";
        }

        /// <summary>
        /// With useGZip set, the same JSON content is wrapped in CompressedContent with the GZip
        /// method before posting. Either way the body is parsed as T without a status check.
        /// </summary>
        protected async Task<T> PostAsync<T>(string url, object data, bool useGZip = false)
        {
            StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            HttpResponseMessage response;

            if (!useGZip)
            {
                response = await httpClient.PostAsync(ConfigHelper.Host + url, content);
                return await ParseJsonAsync<T>(response);
            }

            CompressedContent dataCompressedContent = new CompressedContent(content, CompressionMethod.GZip);
            response = await httpClient.PostAsync(ConfigHelper.Host + url, dataCompressedContent);
            return await ParseJsonAsync<T>(response);
        }

        /// <summary>
        /// The Uri constructor throws if ConfigHelper.Host plus url is not a valid absolute URI.
        /// </summary>
        private static HttpRequestMessage CreateRequest(string url, HttpMethod method)
        {
            HttpRequestMessage request = new HttpRequestMessage() { Method = method };
            Uri uri = new Uri(ConfigHelper.Host + url);
            request.RequestUri = uri;
            return request;
        }
    }
}
