/*
 * Checks which HTTP requests ConfigurationApiClient sends and how it reads the answers, with no
 * server involved. Handler records each request's method, path and query, Authorization header and
 * compacted JSON body, then replies with a set status and body. The tests for each area use Call,
 * which sets the answer, runs one client method with the token "tok" and compares the recorded
 * request as a whole. Separate tests cover the token request, a $type in an answer, an error
 * status and how QueryString is appended to a URL.
 */
using System.Net;
using Allabex.Configuration.Client;
using Allabex.Configuration.Client.HttpApiClient;
using Allabex.Configuration.Share.Models;
using Allabex.Configuration.Share.Models.Dto;
using Allabex.Services.Common.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allabex.Tests;

public class ConfigurationClientTests
{
    /// <summary>Records each request and answers it with <see cref="Answer"/>.</summary>
    class Handler : HttpMessageHandler
    {
        /// <summary>
        /// Overwritten by every request, so only the newest is kept; each test reads it right after
        /// the call it checks, and Body stays null when the request has no content.
        /// </summary>
        public (string Method, string Uri, string? Auth, string? Body) Last;
        /// <summary>
        /// xUnit makes a new class instance for each test, so a status set by one test never
        /// carries over to another.
        /// </summary>
        public HttpStatusCode Status = HttpStatusCode.OK;
        public string Answer = "{}";

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken ct)
        {
            // The body is parsed and written again without whitespace so the expected strings
            // match whatever spacing the client uses; a body that is not JSON would throw here.
            var body = r.Content == null ? null : JToken.Parse(await r.Content.ReadAsStringAsync(ct)).ToString(Formatting.None);
            // PathAndQuery drops scheme and host, so expectations start at "/api/..."; the header
            // prints as "Bearer tok".
            Last = (r.Method.Method, r.RequestUri!.PathAndQuery, r.Headers.Authorization?.ToString(), body);
            return new HttpResponseMessage(Status) { Content = new StringContent(Answer) };
        }
    }

    /// <summary>
    /// A fixed Guid lets the expected JSON and URLs contain it; it prints in lowercase "D" form, as
    /// the client's output does.
    /// </summary>
    static readonly Guid Id = Guid.Parse("11111111-2222-3333-4444-555555555555");
    readonly Handler _handler = new();
    readonly ConfigurationApiClient _client;
    readonly CancellationToken _ct = CancellationToken.None;

    public ConfigurationClientTests()
    {
        // The recorded paths begin at /api, so the client's routes land directly under this base
        // address.
        _client = new ConfigurationApiClient(new HttpClient(_handler) { BaseAddress = new Uri("http://config.test/") });
    }

    /// <summary>Makes the call answered by <paramref name="answer"/> and checks the request it sent with the token "tok".</summary>
    async Task<T> Call<T>(Func<ConfigurationApiClient, Task<T>> call, string answer, string method, string pathAndQuery, string? body = null)
    {
        // The answer is set before the call because the handler replies with whatever Answer holds
        // at that moment.
        _handler.Answer = answer;
        var result = await call(_client);
        // One tuple comparison checks method, path with query, the exact "Bearer tok" header and
        // the body, which is null for GET and DELETE.
        Assert.Equal((method, pathAndQuery, "Bearer tok", body), _handler.Last);
        return result;
    }

    [Fact]
    public async Task Account_token()
    {
        _handler.Answer = "\"new-token\"";
        // This answer is a bare JSON string, not wrapped in data, and the client returns its text.
        Assert.Equal("new-token", await _client.GetAccessTokenAsync(new UserCredentials { Login = "u", Password = "p" }, _ct));
        // The token request has no Authorization header, and the credentials go out as camelCase
        // JSON.
        Assert.Equal(("POST", "/api/Account/Token", (string?)null, """{"login":"u","password":"p"}"""), _handler.Last);
    }

    [Fact]
    public async Task BasicSettings_calls()
    {
        // The $$$ raw string lets {{{Id}}} interpolate while single braces stay JSON. The expected
        // body shows an unset Id sent as Guid.Empty and an unset ParentId sent as null.
        var created = await Call(c => c.CreateBasicSettingsFile(new BasicSettingsFileDto { Name = "s" }, "tok", _ct),
            $$$"""{"data":{"id":"{{{Id}}}","name":"s"}}""", "POST", "/api/BasicSettings/CreateBasicSettingsFile",
            """{"id":"00000000-0000-0000-0000-000000000000","parentId":null,"name":"s"}""");
        // The Id checked here comes from the answer, not from the request.
        Assert.Equal(Id, created.Data.Id);
        // GET methods pass the id as a query parameter and send no body.
        Assert.Equal("k=v", (await Call(c => c.GetBasicSettingsByIdAsync(Id, "tok", _ct), """{"data":"k=v"}""",
            "GET", $"/api/BasicSettings/GetBasicSettingsFile?id={Id}")).Data);
        // Updates go as PATCH with the DTO as the JSON body.
        Assert.True((await Call(c => c.UpdateBasicSettingsAsync(new UpdateBasicSettingsDto { Id = Id, Content = "x" }, "tok", _ct),
            """{"data":true}""", "PATCH", "/api/BasicSettings/UpdateBasicSettingsFile", $$"""{"id":"{{Id}}","content":"x"}""")).Data);
        Assert.Equal("s", (await Call(c => c.GetBasicSettingsFilesAsync("tok", _ct), """{"data":[{"name":"s"}]}""",
            "GET", "/api/BasicSettings/GetBasicSettingsFiles")).Data.Single().Name);
    }

    [Fact]
    public async Task Configuration_calls()
    {
        // The category's own Id is sent unchanged, with parentId null because it was not set.
        Assert.Equal("c", (await Call(c => c.CreateConfigurationCategory(new ConfigurationCategoryDto { Id = Id, Name = "c" }, "tok", _ct),
            """{"data":{"name":"c"}}""", "POST", "/api/Configuration/CreateConfigurationCategory",
            $$"""{"id":"{{Id}}","parentId":null,"name":"c"}""")).Data.Name);
        var file = new ConfigurationFileDto { Id = Id, ParentId = Id, Name = "f", Type = "wBKS", Version = "1.0" };
        // The expected body puts type and version before id, parentId and name, and the string
        // comparison depends on that order.
        Assert.Equal("1.0", (await Call(c => c.CreateConfigurationFile(file, "tok", _ct), """{"data":{"version":"1.0"}}""",
            "POST", "/api/Configuration/CreateConfigurationFile",
            $$"""{"type":"wBKS","version":"1.0","id":"{{Id}}","parentId":"{{Id}}","name":"f"}""")).Data.Version);
        // The copy request names the source file and the new name; ParentId was not set, so it
        // goes as null.
        Assert.Equal("copy", (await Call(c => c.CopyConfigurationFile(new CopyConfigurationFileDto { Id = Id, Name = "copy" }, "tok", _ct),
            """{"data":{"name":"copy"}}""", "POST", "/api/Configuration/CopyConfigurationFile",
            $$"""{"id":"{{Id}}","parentId":null,"name":"copy"}""")).Data.Name);
        Assert.Equal("user", (await Call(c => c.GetUserConfigAsync(Id, "tok", _ct), """{"data":"user"}""",
            "GET", $"/api/Configuration/GetUserConfig?id={Id}")).Data);
        Assert.Equal("master", (await Call(c => c.GetMasterConfigAsync(Id, "tok", _ct), """{"data":"master"}""",
            "GET", $"/api/Configuration/GetMasterConfig?id={Id}")).Data);
        // The collection expression is compared item by item with the versions list of the first
        // type in the answer.
        Assert.Equal(["1.0", "2.0"], (await Call(c => c.GetAvailableConfigurationTypesAsync("tok", _ct),
            """{"data":[{"type":"wBKS","versions":["1.0","2.0"]}]}""", "GET", "/api/Configuration/GetAvailableConfigurationTypes")).Data[0].Versions);
        Assert.True((await Call(c => c.UpdateUserConfigAsync(new UpdateUserConfigDto { Id = Id, Content = "x" }, "tok", _ct),
            """{"data":true}""", "PATCH", "/api/Configuration/UpdateUserConfig", $$"""{"id":"{{Id}}","content":"x"}""")).Data);
        // "w BKS" shows how values are encoded: the space goes out as "+" in the query.
        Assert.Equal("f", (await Call(c => c.GetConfigurationFilesAsync("w BKS", "1.0", "tok", _ct), """{"data":[{"name":"f"}]}""",
            "GET", "/api/Configuration/GetConfigurationFiles?type=w+BKS&version=1.0")).Data.Single().Name);
    }

    [Fact]
    public async Task Migration_calls()
    {
        // The preview's three fields are read from camelCase names inside data.
        var preview = (await Call(c => c.GetMigrationPreviewAsync(Id, "tok", _ct),
            """{"data":{"fromVersion":"1.0","toVersion":"2.0","masterConfig":"m"}}""",
            "GET", $"/api/Migration/GetMigrationPreview?id={Id}")).Data;
        Assert.Equal(("1.0", "2.0", "m"), (preview.FromVersion, preview.ToVersion, preview.MasterConfig));
        // Migration is a POST carrying the file id and the target version in the body.
        Assert.True((await Call(c => c.MigrateConfigurationAsync(new MigrateConfigurationFileDto { Id = Id, Version = "2.0" }, "tok", _ct),
            """{"data":true}""", "POST", "/api/Migration/MigrateConfiguration", $$"""{"id":"{{Id}}","version":"2.0"}""")).Data);
    }

    [Fact]
    public async Task Template_calls()
    {
        // The same answer serves both key lists because only the client's reading of it is
        // checked.
        const string keys = """{"data":[{"name":"host","values":[{"value":"a"}]}]}""";
        Assert.Equal("a", (await Call(c => c.GetTemplateKeysAsync("tok", _ct), keys, "GET", "/api/Template/GetTemplateKeys")).Data[0].Values[0].Value);
        Assert.Equal("host", (await Call(c => c.GetAvailableTemplateKeysAsync("tok", _ct), keys, "GET", "/api/Template/GetAvailableTemplateKeys")).Data[0].Name);
        Assert.Equal("host", (await Call(c => c.CreateTemplateKeyAsync(new TemplateKeyDto { Name = "host", Values = [] }, "tok", _ct),
            """{"data":{"name":"host"}}""", "POST", "/api/Template/CreateTemplateKey", """{"name":"host","values":[]}""")).Data.Name);
        // The key name travels in the query and the value in the body, where the unset Id goes as
        // Guid.Empty.
        Assert.Equal(Id, (await Call(c => c.AddTemplateValueAsync("host", new TemplateValueDto { Value = "a" }, "tok", _ct),
            $$$"""{"data":{"id":"{{{Id}}}","value":"a"}}""", "POST", "/api/Template/AddTemplateValue?keyName=host",
            """{"id":"00000000-0000-0000-0000-000000000000","value":"a"}""")).Data.Id);
        // DELETE answers hold only errors; an empty Errors list means success.
        Assert.Empty((await Call(c => c.RemoveTemplateValueAsync(Id, "tok", _ct), """{"errors":[]}""",
            "DELETE", $"/api/Template/RemoveTemplateValue?id={Id}")).Errors);
        Assert.Empty((await Call(c => c.DeleteTemplateKeyAsync("host", "tok", _ct), """{"errors":[]}""",
            "DELETE", "/api/Template/DeleteTemplateKey?keyName=host")).Errors);
    }

    [Fact]
    public async Task Tree_calls()
    {
        Assert.Equal(Id, (await Call(c => c.GetTreeNodesAsync("tok", _ct), $$"""{"data":[{"id":"{{Id}}","name":"c"}]}""",
            "GET", "/api/Tree/GetTreeNodes")).Data.Single().Id);
        // GetNodeById reads the node JSON directly, with no data wrapper.
        var node = await Call(c => c.GetNodeByIdAsync(Id, "tok", _ct), $$"""{"id":"{{Id}}","parentId":"{{Id}}","name":"c"}""",
            "GET", $"/api/Tree/GetNodeById?id={Id}");
        Assert.Equal((Id, Id, "c"), (node.Id, node.ParentId!.Value, node.Name));
        Assert.Empty((await Call(c => c.DeleteNodeByIdAsync(Id, "tok", _ct), """{"errors":[]}""",
            "DELETE", $"/api/Tree/DeleteNode?id={Id}")).Errors);
    }

    [Fact]
    public async Task A_type_name_in_the_answer_is_not_followed()
    {
        // The answer names an unrelated .NET type in "$type". The test passes only if the client
        // ignores that name and still returns the node with its id.
        _handler.Answer = $$"""{"$type":"System.Object, System.Private.CoreLib","id":"{{Id}}","name":"c"}""";
        Assert.Equal(Id, (await _client.GetNodeByIdAsync(Id, "tok", _ct)).Id);
    }

    [Fact]
    public async Task An_error_status_raises_RequestException_with_the_errors()
    {
        // With a non-success status the body is still read for its error list.
        _handler.Status = HttpStatusCode.BadRequest;
        _handler.Answer = """{"errors":["Unknown version","of wBKS"]}""";
        var e = await Assert.ThrowsAsync<RequestException>(() => _client.GetUserConfigAsync(Id, "tok", _ct));
        // The message is the errors joined by a comma with no space, so ["Unknown version","of
        // wBKS"] becomes "Unknown version,of wBKS".
        Assert.Equal("Unknown version,of wBKS", e.Message);
    }

    [Fact]
    public void QueryString_is_appended_to_a_url_with_or_without_a_query()
    {
        // Values are form-encoded ("x y" becomes "x+y"), and the integer 5 is written as "5".
        var qs = new QueryString(new QueryStringParameters { { "a", "x y" }, { "n", 5 } });
        // A URL without a query gets "?"; a trailing "?" or "&" is reused; after existing pairs an
        // "&" is added, and those pairs stay in front.
        Assert.Equal("http://h/p?a=x+y&n=5", qs.AppendToUrl("http://h/p"));
        Assert.Equal("http://h/p?a=x+y&n=5", qs.AppendToUrl("http://h/p?"));
        Assert.Equal("http://h/p?z=0&a=x+y&n=5", qs.AppendToUrl("http://h/p?z=0"));
        Assert.Equal("http://h/p?z=0&a=x+y&n=5", qs.AppendToUrl("http://h/p?z=0&"));
    }
}
