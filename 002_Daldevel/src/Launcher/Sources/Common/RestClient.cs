/*
 * Sends JSON requests over HttpWebRequest to endpoints under one base address and turns the
 * replies into result entities, strings, booleans or raw bytes. Each public method builds its
 * request inside a factory delegate and hands it to one of three private response readers, which
 * all go through GetResponse. When a WebException occurs, the overridable HandleWebException hook
 * can ask for one retry. The retry rebuilds the request from the same delegate. All requests from
 * one instance share a cookie container and a token header. Byte and string helpers encrypt and
 * decrypt with AES when a session key has been set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Api.Serialization;
using Daldevel.Launcher.Sources.Common.Entities;
using Daldevel.Launcher.Sources.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#pragma warning disable 1591

namespace Daldevel.Launcher.Sources.Common
{
    public class RestClient
    {
        private const string Accept = "Accept-application/json";
        private const string Content = "text/json";

        private const string GET = "GET";
        private const string DELETE = "DELETE";
        private const string POST = "POST";
        private const string PUT = "PUT";

        /// <summary>
        /// Request bodies are written with camel-case property names, and defaults and nulls are
        /// left out. A new settings object is built on each access.
        /// </summary>
        protected static JsonSerializerSettings JsonSerializerSettings => new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Used only when reading responses. It keeps the default property names and adds the two
        /// custom converters, so reply JSON is read differently from the camel-case request bodies.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings;

        static RestClient()
        {
            serializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DefaultContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.Indented
            };

            serializerSettings.Converters.Add(new SessionSettingsConverter());
            serializerSettings.Converters.Add(new SecureStringConverter());
        }

        public RestClient(string baseAddress) : this(baseAddress, Guid.Empty)
        { }

        public RestClient(string baseAddress, Guid tokenId)
        {
            TokenId = tokenId;
            cookie = new CookieContainer();
            // The trailing slash is trimmed so that FormatUrl can always join the parts with
            // exactly one '/'.
            baseAddress = baseAddress.TrimEnd('/');
            this.baseAddress = baseAddress;
        }

        public bool UseWindowsAuthentication { get; set; }
        internal byte[] SessionKey { get; set; }
        internal Guid TokenId { get; set; }

        /// <summary>
        /// With no session key, or an empty one, the bytes pass through unchanged. Otherwise they
        /// go to the AES helper, which takes the IV with the data as its name implies.
        /// </summary>
        public byte[] SessionDecrypt(byte[] cipherData)
        {
            if ((SessionKey == null) || (SessionKey.Length == 0))
            {
                return cipherData;
            }

            return AdvancedEncryptionUtility.AesWithIVDecrypt(cipherData, SessionKey);
        }

        public byte[] SessionEncrypt(byte[] plainData)
        {
            if ((SessionKey == null) || (SessionKey.Length == 0))
            {
                return plainData;
            }

            return AdvancedEncryptionUtility.AesWithIVEncrypt(plainData, SessionKey);
        }

        public Task<DeleteInfoEntity> DeleteRequestAsync(string apiUrl)
        {
            // GetResponseAsync needs a factory rather than a finished request, because a retry
            // must build and send the request again.
            return GetResponseAsync<DeleteInfoEntity>(() => CreateRequest(apiUrl, DELETE));
        }

        /// <summary>
        /// The body is written inside the factory, so a retry serializes postObject again onto the
        /// new request stream. The cancellation token only reaches this variant and
        /// GetInfoDataRequestAsync.
        /// </summary>
        public async Task<InfoDataEntity<K>> GetInfoDataFromBodyRequestAsync<T, K>(string apiUrl, T postObject, bool allowRetry = true, CancellationToken cancellationToken = default) where T : class
        {
            return await GetResponseAsync<InfoDataEntity<K>>(() =>
            {
                var webRequest = CreateRequest(apiUrl, POST);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(postObject, writer);
                }

                return webRequest;
            }, allowRetry, cancellationToken);
        }

        public Task<InfoDataEntity<T>> GetInfoDataRequestAsync<T>(string apiUrl, bool allowRetry = true, CancellationToken cancellationToken = default)
        {
            return GetResponseAsync<InfoDataEntity<T>>(() => CreateRequest(apiUrl, GET), allowRetry, cancellationToken);
        }

        public Task<bool> GetBoolRequestAsync(string apiUrl)
        {
            // The reply body is read as a JSON boolean, for example "true" gives true. A reply
            // with no stream gives false.
            return GetResponseBoolAsync(() => CreateRequest(apiUrl, GET));
        }

        public Task<InfoMultipleDataEntity<T>> GetInfoMultipleDataRequestAsync<T>(string apiUrl)
        {
            return GetResponseAsync<InfoMultipleDataEntity<T>>(() => CreateRequest(apiUrl, GET));
        }

        public Task<InfoMultipleDataEntity<K>> GetInfoMultipleFromBodyDataRequestAsync<T, K>(string apiUrl, T postObject) where T : class
        {
            return GetResponseAsync<InfoMultipleDataEntity<K>>(() =>
            {
                var webRequest = CreateRequest(apiUrl, POST);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(postObject, writer);
                }

                return webRequest;
            });
        }

        public async Task<byte[]> GetRawDataAsync(string apiUrl)
        {
            // This call blocks on GetResponse and does not use the retry path or the reply checks
            // of the other methods. A null response stream gives a null array.
            using (var response = (HttpWebResponse)CreateRequest(apiUrl, GET).GetResponse())
            {
                return await ReadCompleteStreamAsync(response.GetResponseStream());
            }
        }

        public Task<T> PostRawDataAsync<T>(string apiUrl, byte[] content, string fileName = null) where T : SaveInfoEntity, new()
        {
            return GetResponseAsync<T>(() =>
            {
                // A null payload is sent as an empty body instead of failing in
                // BinaryWriter.Write.
                if (content == null)
                {
                    content = new byte[] { };
                }

                var webRequest = CreateRequest(apiUrl, POST);

                if (!string.IsNullOrEmpty(fileName))
                {
                    // The optional file name travels as an inline Content-Disposition header. The
                    // content type stays the JSON type set by CreateRequest.
                    webRequest.Headers.Add("Content-Disposition", $"inline; filename={fileName}");
                }

                using (var writer = new BinaryWriter(webRequest.GetRequestStream()))
                {
                    writer.Write(content);
                }

                return webRequest;
            });
        }

        public Task<string> PostRequestRawAsync<T>(string apiUrl, T postObject) where T : class
        {
            return GetResponseStringAsync(() =>
            {
                var webRequest = CreateRequest(apiUrl, POST);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(postObject, writer);
                }

                return webRequest;
            });
        }

        public Task<SaveInfoEntity> PostRequestAsync(string apiUrl)
        {
            // Passing null makes PrepareBodyObject write nothing, so the POST goes out with an
            // empty body.
            return PostRequestAsync<object, SaveInfoEntity>(apiUrl, null);
        }

        public Task<SaveInfoEntity> PostRequestAsync<T>(string apiUrl, T postObject) where T : class
        {
            return PostRequestAsync<T, SaveInfoEntity>(apiUrl, postObject);
        }

        public Task<T> PostRequestAsync<T>(string apiUrl, MultipartFormDataContent multipartFormDataContent) where T : SaveInfoEntity, new()
        {
            return GetResponseAsync<T>(() =>
            {
                var webRequest = CreateRequest(apiUrl, POST);
                // The whole multipart body is buffered by blocking on the task, so its exact
                // length is known for ContentLength before the stream is opened.
                var contentLength = multipartFormDataContent.ReadAsByteArrayAsync().Result;
                // This replaces the JSON content type set by CreateRequest with the multipart
                // type, including its boundary parameter.
                webRequest.ContentType = multipartFormDataContent.Headers.ContentType.ToString();
                webRequest.ContentLength = contentLength.Length;

                using (var requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(contentLength, 0, contentLength.Length);
                }

                return webRequest;
            });
        }

        public Task<U> PostRequestAsync<T, U>(string apiUrl, T postObject) where T : class where U : SaveInfoEntity, new()
        {
            return GetResponseAsync<U>(() =>
            {
                var webRequest = CreateRequest(apiUrl, POST);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(postObject, writer);
                }

                return webRequest;
            });
        }

        public Task<InfoMultipleDataEntity<K>> PutInfoMultipleFromBodyDataRequestAsync<T, K>(string apiUrl, T postObject) where T : class
        {
            return GetResponseAsync<InfoMultipleDataEntity<K>>(() =>
            {
                var webRequest = CreateRequest(apiUrl, PUT);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(postObject, writer);
                }

                return webRequest;
            });
        }

        public Task<SaveInfoEntity> PutRequestAsync(string apiUrl)
        {
            return PutRequestAsync<object, SaveInfoEntity>(apiUrl, null);
        }

        public Task<SaveInfoEntity> PutRequestAsync<T>(string apiUrl, T putObject) where T : class
        {
            return PutRequestAsync<T, SaveInfoEntity>(apiUrl, putObject);
        }

        public Task<T> PutRequest<T>(string apiUrl, MultipartFormDataContent multipartFormDataContent) where T : SaveInfoEntity, new()
        {
            return GetResponseAsync<T>(() =>
            {
                var webRequest = CreateRequest(apiUrl, PUT);
                // Same buffering as the multipart POST: the body is read fully and blocking, then
                // written with an explicit length and the multipart content type.
                var contentLength = multipartFormDataContent.ReadAsByteArrayAsync().Result;
                webRequest.ContentType = multipartFormDataContent.Headers.ContentType.ToString();
                webRequest.ContentLength = contentLength.Length;

                using (var requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(contentLength, 0, contentLength.Length);
                }

                return webRequest;
            });
        }

        public Task<U> PutRequestAsync<T, U>(string apiUrl, T putObject) where T : class where U : SaveInfoEntity, new()
        {
            return GetResponseAsync<U>(() =>
            {
                var webRequest = CreateRequest(apiUrl, PUT);

                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    PrepareBodyObject(putObject, writer);
                }

                return webRequest;
            });
        }

        /// <summary>
        /// The input is expected as hex text. It is turned into bytes, decrypted, then read as
        /// UTF-8. Null and empty input come back unchanged without decoding.
        /// </summary>
        public string SessionDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            var cipherBytes = Api.Helpers.StringHelper.HexStringToByteArray(cipherText);
            var plainBytes = SessionDecrypt(cipherBytes);
            return Encoding.UTF8.GetString(plainBytes);
        }

        /// <summary>
        /// Only null short-circuits, so an empty string still goes through encryption and hex
        /// encoding. With no session key, "A" becomes the hex text of its UTF-8 byte 0x41.
        /// </summary>
        public string SessionEncrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }

            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            return Api.Helpers.StringHelper.ByteArrayToHexString(SessionEncrypt(plainBytes));
        }

        protected static async Task<string> ReadResponseAsync(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                return await sr.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Called by CreateRequest after the default headers and before the cookie and credential
        /// setup, so a derived class can add or replace headers.
        /// </summary>
        protected virtual void SetRequestHeaders(HttpWebRequest webRequest)
        {
            //Do nothing, but allow derived class to do stuff
        }

        /// <summary>
        /// A derived class sets retry to true to ask for one more attempt. The base leaves it
        /// false, so the base client never retries.
        /// </summary>
        protected virtual void HandleWebException(WebException ex, ref bool retry)
        {
            //Do nothing, but allow derived class to do stuff
        }

        protected HttpWebRequest CreateRequest(string apiUrl, string verb)
        {
            // See FormatUrl for how the relative path is joined to the base address.
            apiUrl = FormatUrl(apiUrl);

            var webRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            webRequest.ContentType = Content;
            webRequest.Accept = Accept;
            webRequest.Method = verb;
            // The token header is sent on every request, even when the client was built without a
            // token and TokenId is Guid.Empty.
            webRequest.Headers.Add("tokenId", TokenId.ToString());
            SetRequestHeaders(webRequest);
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // Sharing one container lets cookies set by earlier replies go out with later requests
            // from this instance.
            webRequest.CookieContainer = cookie;
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            return webRequest;
        }

        private async Task<T> GetResponseAsync<T>(Func<HttpWebRequest> requestCreator, bool allowRetry = true, CancellationToken cancellationToken = default) where T : BaseResultEntity, new()
        {
            try
            {
                var request = requestCreator();

                // On cancellation the request is aborted, which makes a pending GetResponse fail.
                // The check below also stops a reply that arrived before cancellation from being
                // read.
                using (cancellationToken.Register(() => request.Abort(), useSynchronizationContext: false))
                {
                    using (var response = GetResponse(request, allowRetry))
                    {
                        var responseValue = response.GetResponseStream();
                        cancellationToken.ThrowIfCancellationRequested();

                        if (responseValue == null)
                        {
                            // A reply without a body stream is reported as an error entity
                            // carrying the HTTP status description instead of throwing.
                            return new T { Result = SaveResult.Error, ErrorMessage = response.StatusDescription };
                        }

                        var responseString = await ReadResponseAsync(responseValue);

                        // Any reply containing the text "Unexpected exception" anywhere is turned
                        // into a WebException. That throw happens outside GetResponse, so it is
                        // never retried.
                        if (responseString != null && responseString.Contains("Unexpected exception"))
                        {
                            throw new WebException("Unexpected exception");
                        }

                        try
                        {
                            return JsonConvert.DeserializeObject<T>(responseString, serializerSettings);
                        }
                        catch (JsonReaderException)
                        {
                            // A body that is not valid JSON is reported as WebApiRedirectToLogin
                            // rather than thrown. A JSON body that merely lacks fields still
                            // deserializes normally.
                            return new T { Result = SaveResult.WebApiRedirectToLogin };
                        }
                    }
                }
            }
            catch (RetryException)
            {
                // The retry passes allowRetry false, so GetResponse rethrows any second failure
                // and at most two attempts are made.
                return await GetResponseAsync<T>(requestCreator, false);
            }
        }

        private async Task<string> GetResponseStringAsync(Func<HttpWebRequest> requestCreator, bool allowRetry = true)
        {
            try
            {
                // It follows the same retry and "Unexpected exception" rules as GetResponseAsync,
                // but returns the raw text, and null when there is no body stream.
                using (var response = GetResponse(requestCreator(), allowRetry))
                {
                    var responseValue = response.GetResponseStream();

                    if (responseValue == null)
                    {
                        return null;
                    }

                    var responseString = await ReadResponseAsync(responseValue);

                    if (responseString != null && responseString.Contains("Unexpected exception"))
                    {
                        throw new WebException("Unexpected exception");
                    }

                    return responseString;
                }
            }
            catch (RetryException)
            {
                return await GetResponseStringAsync(requestCreator, false);
            }
        }

        private async Task<bool> GetResponseBoolAsync(Func<HttpWebRequest> requestCreator, bool allowRetry = true)
        {
            try
            {
                using (var response = GetResponse(requestCreator(), allowRetry))
                {
                    var responseValue = response.GetResponseStream();

                    if (responseValue == null)
                    {
                        return false;
                    }

                    var responseString = await ReadResponseAsync(responseValue);

                    if (responseString != null && responseString.Contains("Unexpected exception"))
                    {
                        throw new WebException("Unexpected exception");
                    }

                    // Reply JSON is read with serializerSettings, the same settings
                    // GetResponseAsync uses.
                    return JsonConvert.DeserializeObject<bool>(responseString, serializerSettings);
                }
            }
            catch (RetryException)
            {
                return await GetResponseBoolAsync(requestCreator, false);
            }
        }

        private void PrepareBodyObject<T>(T bodyObject, StreamWriter streamWriter) where T : class
        {
            // With a null body nothing is written, and the request stream is closed by the
            // caller's using block.
            if (bodyObject == null)
            {
                return;
            }

            var content = JsonConvert.SerializeObject(bodyObject, JsonSerializerSettings);
            streamWriter.Write(content);
            streamWriter.Flush();
            // Closing the writer also closes the request stream. The caller's using block then
            // disposes it again.
            streamWriter.Close();
        }

        private HttpWebResponse GetResponse(WebRequest request, bool allowRetry)
        {
            try
            {
                // A non-success HTTP status surfaces here as a WebException, so it reaches the
                // retry decision below.
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (allowRetry)
                {
                    var retry = false;
                    HandleWebException(ex, ref retry);

                    if (retry)
                    {
                        // RetryException only signals the callers' catch blocks to rebuild the
                        // request. When no retry is requested, the bare throw rethrows the
                        // original WebException with its stack trace.
                        throw new RetryException();
                    }
                }

                throw;
            }
        }

        private static async Task<byte[]> ReadCompleteStreamAsync(Stream input)
        {
            if (input == null)
            {
                return null;
            }

            // The stream is copied in 16 KB chunks until a read returns 0, then returned as one
            // array.
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        private string FormatUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                // A null or empty path targets the base address itself.
                return baseAddress;
            }

            url = url.TrimEnd('/');

            if (!url.StartsWith("/"))
            {
                url = "/" + url;
            }

            // For example, base "srv/api" with "items/" gives "/items", and the result is
            // "srv/api/items".
            return baseAddress + url;
        }

        private readonly string baseAddress;
        private readonly CookieContainer cookie;
    }
}
