/*
 * Sends JSON requests over a supplied HttpClient and turns the replies back into typed objects.
 * Each public verb method hands its method, URL, query parameters, credentials and optional body
 * to ExecuteRequestAsync. That method builds the URI from the client's BaseAddress, sets the
 * headers and serializes the body with camelCase names. A success status deserializes the reply
 * into T. Any other status makes ExceptionHandler read the error list and throw RequestException.
 * The class owns the HttpClient and disposes it.
 */
using System.Net.Http.Headers;
using Allabex.Configuration.Share.Authentications;
using Allabex.Configuration.Share.Models;
using Allabex.Services.Common.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Allabex.Configuration.Client.HttpApiClient;

public abstract class BaseApiClient<TR> : IDisposable
{
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Used both as the Accept header value and as the content type of request bodies, so a derived
    /// client can switch both at once.
    /// </summary>
    protected string MediaType = "application/json";

    protected BaseApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<T> ExecuteGetRequestAsync<T>(string relativeUrl, QueryStringParameters parameters = null,
        IAuthenticationData authentication = null, CancellationToken cancellationToken = default)
    {
        return await ExecuteRequestAsync<T, object>(HttpMethod.Get, relativeUrl, parameters, authentication,
            null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<T> ExecutePostRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null,
        IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default)
        where TBody : class => await ExecuteRequestAsync<T, TBody>(HttpMethod.Post, relativeUrl, parameters,
        authentication, body, cancellationToken).ConfigureAwait(false);

    public async Task<T> ExecutePutRequestAsync<T, TBody>(string relativeUrl, QueryStringParameters parameters = null,
        IAuthenticationData authentication = null, TBody body = null, CancellationToken cancellationToken = default)
        where TBody : class => await ExecuteRequestAsync<T, TBody>(HttpMethod.Put, relativeUrl, parameters,
        authentication, body, cancellationToken).ConfigureAwait(false);

    public async Task<T> ExecuteDeleteRequestAsync<T, TBody>(string relativeUrl,
        QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null,
        CancellationToken cancellationToken = default) where TBody : class => await ExecuteRequestAsync<T, TBody>(
        HttpMethod.Delete, relativeUrl, parameters,
        authentication, body, cancellationToken).ConfigureAwait(false);
    
    public async Task<T> ExecutePatchRequestAsync<T, TBody>(string relativeUrl,
        QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null,
        CancellationToken cancellationToken = default) where TBody : class => await ExecuteRequestAsync<T, TBody>(
        new HttpMethod("PATCH"), relativeUrl, parameters,
        authentication, body, cancellationToken).ConfigureAwait(false);

    private async Task<T> ExecuteRequestAsync<T, TBody>(HttpMethod httpMethod, string relativeUrl,
        QueryStringParameters parameters = null, IAuthenticationData authentication = null, TBody body = null,
        CancellationToken cancellationToken = default) where TBody : class
    {
        var requestUri = CreateActionUri($"{_httpClient.BaseAddress}{relativeUrl}", parameters);

        using var httpRequestMessage = CreateHttpRequestMessage(httpMethod, requestUri, authentication);

        // With no body, such as every GET, which passes null, the request is sent without content.
        if (body != null)
            httpRequestMessage.Content = CreateStringContent(body);

        // ResponseContentRead means the whole reply body is buffered before SendAsync completes.
        using var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage,
            HttpCompletionOption.ResponseContentRead,
            cancellationToken).ConfigureAwait(false);

        await using var stream =
            await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        {
            await using var jsonReader = new JsonTextReader(new StreamReader(stream, System.Text.Encoding.UTF8));
            var jsonSerializer = CreateJsonSerializer();
            // CreateJsonSerializer sets TypeNameHandling.Auto for writing bodies. Reading replies
            // turns it off, so $type entries in a reply do not choose the concrete type to build.
            jsonSerializer.TypeNameHandling = TypeNameHandling.None;

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return jsonSerializer.Deserialize<T>(jsonReader);
            }
            else
            {
                // ExceptionHandler always throws, so a non-success status never returns a value to
                // the caller.
                ExceptionHandler(jsonSerializer, jsonReader, requestUri, httpResponseMessage.StatusCode,
                    httpResponseMessage.ReasonPhrase);
            }
        }

        return default;
    }

    /// <summary>
    /// Reads the error reply as a ResponseModel. If the body cannot be read that way, for example
    /// plain text or HTML, the error list stays empty. Errors ["a","b"] become the message part
    /// "a,b".
    /// </summary>
    private void ExceptionHandler(JsonSerializer jsonSerializer, JsonReader jsonReader, Uri requestUri,
        System.Net.HttpStatusCode httpStatusCode, string reasonPhrase)
    {
        ResponseModel content = null;

        try
        {
            content = jsonSerializer.Deserialize<ResponseModel>(jsonReader);
        }
        catch
        {
            // ignored
        }

        throw new RequestException(requestUri.ToString(), httpStatusCode, reasonPhrase,
            string.Join(',', content?.Errors ?? new List<string>()));
    }

    private Uri CreateActionUri(string relativeUrl, QueryStringParameters parameters = null)
    {
        if (parameters != null)
        {
            var queryString = new QueryString(parameters);
            relativeUrl = queryString.AppendToUrl(relativeUrl);
        }

        relativeUrl = relativeUrl.TrimStart('/');

        return new Uri(relativeUrl);
    }

    /// <summary>
    /// A new serializer is built per call, so changing TypeNameHandling on one instance never
    /// affects another.
    /// </summary>
    private JsonSerializer CreateJsonSerializer()
    {
        return new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };
    }

    private HttpRequestMessage CreateHttpRequestMessage(HttpMethod httpMethod, Uri uri,
        IAuthenticationData authentication)
    {
        var httpRequestMessage = new HttpRequestMessage(httpMethod, uri);

        // The request carries no User-Agent values. Accept is set from MediaType.
        httpRequestMessage.Headers.UserAgent.Clear();
        httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(MediaType));

        if (authentication != null)
        {
            // For example, Scheme "Bearer" with a token as Parameter produces the header
            // "Authorization: Bearer <token>".
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
                authentication.Scheme, authentication.Parameter);
        }

        return httpRequestMessage;
    }

    /// <summary>
    /// Serializes the body to JSON text in memory with the camelCase serializer. It wraps that text
    /// as UTF-8 content labelled with MediaType. Derived clients may override it to change the
    /// encoding.
    /// </summary>
    protected virtual StringContent CreateStringContent<TBody>(TBody body = null) where TBody : class
    {
        var sb = new System.Text.StringBuilder();

        using (var writer = new JsonTextWriter(new StringWriter(sb)))
        {
            var serializer = CreateJsonSerializer();
            serializer.Serialize(writer, body);
            return new StringContent(sb.ToString(), System.Text.Encoding.UTF8, MediaType);
        }
    }

    /// <summary>
    /// Disposes the HttpClient passed to the constructor, so that client cannot be used elsewhere
    /// after this.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}
