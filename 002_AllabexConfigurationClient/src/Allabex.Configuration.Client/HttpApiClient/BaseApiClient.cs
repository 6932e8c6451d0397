/*
 * Sends JSON requests through an injected HttpClient and turns the responses into typed results
 * for derived API clients. Each public verb method passes its arguments to one private method.
 * That method builds an absolute URI from the client's BaseAddress, the relative path and optional
 * query parameters. It adds an Accept header and an optional Authorization header, serializes any
 * body as camel-cased JSON, sends the request and reads the response stream. A success status
 * deserializes the body into T, and any other status raises a RequestException.
 */
using Allabex.Configuration.Share.Authentications;
using Allabex.Services.Common.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Allabex.Configuration.Client.HttpApiClient
{
    public abstract class BaseApiClient: IDisposable
    {
        /// <summary>
        /// Owned by this instance: Dispose disposes it, so if the same HttpClient is shared
        /// elsewhere it stops working for those users too.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Used as both the Accept header and the request body's content type; derived classes can
        /// reassign it.
        /// </summary>
        protected string MediaType = "application/json";

        protected BaseApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<T> ExecuteGetRequestAsync<T>(string relativeUrl,  QueryStringParameters parameters = null, IAuthenticationData authentication = null, CancellationToken cancellationToken = default)
        {
            // GET passes a null body, so no content is attached; object only fills the unused body
            // type parameter.
            return await ExecuteRequestAsync<T, object>(HttpMethod.Get,relativeUrl,parameters, authentication, null, cancellationToken).ConfigureAwait(false);
        }

        public async Task<T> ExecutePostRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default) where TBody: class
        {
            return await ExecuteRequestAsync<T, TBody>(HttpMethod.Post, relativeUrl, parameters, authentication, body, cancellationToken).ConfigureAwait(false);
        }

        public async Task<T> ExecutePutRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default) where TBody : class
        {
            return await ExecuteRequestAsync<T, TBody>(HttpMethod.Put, relativeUrl, parameters, authentication, body, cancellationToken).ConfigureAwait(false);
        }

        public async Task<T> ExecuteDeleteRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default) where TBody : class
        {
            return await ExecuteRequestAsync<T, TBody>(HttpMethod.Delete, relativeUrl, parameters, authentication, body, cancellationToken).ConfigureAwait(false);
        }

        public async Task<T> ExecutePatchRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default) where TBody : class
        {
            // PATCH is built from its method name rather than taken from a static HttpMethod
            // property.
            return await ExecuteRequestAsync<T, TBody>(new HttpMethod("PATCH"), relativeUrl, parameters, authentication, body, cancellationToken).ConfigureAwait(false);
        }

        private async Task<T> ExecuteRequestAsync<T, TBody>(HttpMethod httpMethod, string relativeUrl, QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default)
            where TBody : class
        {
            var uri = CreateActionUri($"{_httpClient.BaseAddress}{relativeUrl}", parameters);

            using var requestMessage = CreateHttpRequestMessage(httpMethod, uri, authentication);

            if (body != null)
            {
                requestMessage.Content = CreateStringContent(body);
            }

            // ResponseContentRead buffers the whole body before returning, so the stream opened
            // next is read from memory.
            using var response = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
            await using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var streamReader = new StreamReader(stream, Encoding.UTF8);
            using var jsonReader = new JsonTextReader(streamReader);

            var serializer = CreateJsonSerializer();
            // Type metadata is turned off for reading, so "$type" entries in a response don't
            // choose the result type; request bodies still serialize with TypeNameHandling.Auto.
            serializer.TypeNameHandling = TypeNameHandling.None;

            if (response.IsSuccessStatusCode)
            {
                return serializer.Deserialize<T>(jsonReader);
            }

            // ExceptionHandler always throws, so the return below only completes the method's code
            // paths.
            ExceptionHandler(serializer, jsonReader, uri, response.StatusCode, response.ReasonPhrase);
            return default;
        }

        private void ExceptionHandler(JsonSerializer jsonSerializer, JsonReader jsonReader, Uri requestUri, HttpStatusCode httpStatusCode, string reasonPhrase)
        {
            string responseMessage = null;
            try
            {
                // Untyped deserialization keeps whatever JSON arrived, and ToString renders it as
                // text. An empty body gives null here.
                var result = jsonSerializer.Deserialize(jsonReader);
                responseMessage = result?.ToString();
            }
            catch { }

            throw new RequestException(requestUri.ToString(), httpStatusCode, reasonPhrase, responseMessage);
        }

        private Uri CreateActionUri(string relativeUrl, QueryStringParameters parameters = null)
        {
            if (parameters != null)
            {
                var queryString = new QueryString(parameters);
                relativeUrl = queryString.AppendToUrl(relativeUrl);
            }

            // Because the string already starts with the base address, this removes slashes only
            // when no base address was set.
            relativeUrl = relativeUrl.TrimStart('/');
            return new Uri(relativeUrl ?? "");
        }

        /// <summary>
        /// Indented formatting only affects outgoing request bodies, since the reader ignores
        /// layout.
        /// </summary>
        private JsonSerializer CreateJsonSerializer() => new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };

        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod httpMethod, Uri uri, IAuthenticationData authentication)
        {
            var requestMessage = new HttpRequestMessage(httpMethod, uri);
            requestMessage.Headers.UserAgent.Clear();
            requestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(MediaType));

            // If authentication is present, add it to the request headers
            if (authentication != null)
            {
                // Scheme and Parameter go into the header unchanged, so Scheme "Bearer" with a
                // token yields "Authorization: Bearer <token>".
                requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(authentication.Scheme, authentication.Parameter);
            }
            return requestMessage;
        }

        /// <summary>
        /// Virtual so derived clients can change how bodies are encoded; it is only called when the
        /// body is non-null.
        /// </summary>
        protected virtual StringContent CreateStringContent<TBody>(TBody body = null)
            where TBody : class
        {
            var sb = new StringBuilder();
            using var sw = new StringWriter(sb);
            using var jsonWriter = new JsonTextWriter(sw);

            var serializer = CreateJsonSerializer();

            serializer.Serialize(jsonWriter, body);

            return new StringContent(sb.ToString(), Encoding.UTF8, MediaType);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
