// Stand-in for the configuration service (and its sign-in) that ConfigurationApiClient calls; the real one can't be had here.
// It keeps everything in memory and answers every api/... route of the client in the shapes the client reads
// (ResponseModel<T>; on an error a 4xx status with the reason in Errors):
// - api/Account/Token gives a new token for the Account login and password of appsettings.json and refuses others (401);
//   every other route wants that bearer token (401).
// - Categories, configuration files and basic settings files are nodes of one tree (listed, got by id, deleted with
//   their children). A configuration file's Type and Version must be one of the Masters of appsettings.json; its user
//   config starts as that master. A basic settings file holds a text, read and replaced.
// - Templates are keys with values; the migration preview of a file is its version, the newest master version of its
//   type and that master's text; MigrateConfiguration moves the file to a known version of its type.
using System.Collections.Concurrent;
using Allabex.Configuration.Share.Models;
using Allabex.Configuration.Share.Models.Dto;

var app = WebApplication.CreateBuilder(args).Build();
var account = app.Configuration.GetSection("Account").Get<UserCredentials>()!;
var masters = app.Configuration.GetSection("Masters").Get<List<Master>>()!;
var tokens = new ConcurrentDictionary<string, bool>();
var nodes = new ConcurrentDictionary<Guid, TreeNodeDto>();
var texts = new ConcurrentDictionary<Guid, string>(); // user configs and basic settings
var templates = new ConcurrentDictionary<string, TemplateKeyDto>();

IResult Error(int status, string reason) => Results.Json(new ResponseModel { Errors = [reason] }, statusCode: status);
IResult Ok<T>(T data) => Results.Json(new ResponseModel<T> { Data = data });
IResult NotFound(Guid id) => Error(404, $"Node {id} not found");
Master? MasterOf(ConfigurationFileDto file) => masters.FirstOrDefault(m => m.Type == file.Type && m.Version == file.Version);
IResult Text<T>(Guid id) where T : TreeNodeDto => nodes.GetValueOrDefault(id) is T ? Ok(texts[id]) : NotFound(id);
IResult Replace<T>(Guid id, string content) where T : TreeNodeDto
{
    if (nodes.GetValueOrDefault(id) is not T) return NotFound(id);
    texts[id] = content;
    return Ok(true);
}
T Add<T>(T node, string text) where T : TreeNodeDto
{
    node.Id = Guid.NewGuid();
    nodes[node.Id] = node;
    texts[node.Id] = text;
    return node;
}

app.Use(async (ctx, next) =>
{
    var auth = ctx.Request.Headers.Authorization.ToString();
    if (ctx.Request.Path != "/api/Account/Token" && !(auth.StartsWith("Bearer ") && tokens.ContainsKey(auth[7..])))
        await Error(401, "Unauthorized").ExecuteAsync(ctx);
    else
        await next();
});

app.MapPost("api/Account/Token", (UserCredentials c) =>
{
    if (c.Login != account.Login || c.Password != account.Password)
        return Error(401, "Wrong login or password");
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Results.Json(token);
});

app.MapPost("api/BasicSettings/CreateBasicSettingsFile", (BasicSettingsFileDto dto) => Ok(Add(dto, "")));
app.MapGet("api/BasicSettings/GetBasicSettingsFile", (Guid id) => Text<BasicSettingsFileDto>(id));
app.MapPatch("api/BasicSettings/UpdateBasicSettingsFile", (UpdateBasicSettingsDto dto) => Replace<BasicSettingsFileDto>(dto.Id, dto.Content));
app.MapGet("api/BasicSettings/GetBasicSettingsFiles", () => Ok(nodes.Values.OfType<BasicSettingsFileDto>().ToList()));

app.MapPost("api/Configuration/CreateConfigurationCategory", (ConfigurationCategoryDto dto) => Ok(Add(dto, "")));
app.MapPost("api/Configuration/CreateConfigurationFile", (ConfigurationFileDto dto) =>
    MasterOf(dto) is { } master ? Ok(Add(dto, master.Config)) : Error(400, $"Unknown configuration type {dto.Type} {dto.Version}"));
app.MapPost("api/Configuration/CopyConfigurationFile", (CopyConfigurationFileDto dto) =>
    nodes.GetValueOrDefault(dto.Id) is ConfigurationFileDto file
        ? Ok(Add(new ConfigurationFileDto { ParentId = dto.ParentId, Name = dto.Name, Type = file.Type, Version = file.Version }, texts[file.Id]))
        : NotFound(dto.Id));
app.MapGet("api/Configuration/GetUserConfig", (Guid id) => Text<ConfigurationFileDto>(id));
app.MapGet("api/Configuration/GetMasterConfig", (Guid id) =>
    nodes.GetValueOrDefault(id) is ConfigurationFileDto file ? Ok(MasterOf(file)!.Config) : NotFound(id));
app.MapGet("api/Configuration/GetAvailableConfigurationTypes", () => Ok(masters.GroupBy(m => m.Type)
    .Select(g => new ConfigurationTypeDto { Type = g.Key, Versions = g.Select(m => m.Version).ToList() }).ToList()));
app.MapPatch("api/Configuration/UpdateUserConfig", (UpdateUserConfigDto dto) => Replace<ConfigurationFileDto>(dto.Id, dto.Content));
app.MapGet("api/Configuration/GetConfigurationFiles", (string type, string version) =>
    Ok(nodes.Values.OfType<ConfigurationFileDto>().Where(f => f.Type == type && f.Version == version).ToList()));

app.MapGet("api/Migration/GetMigrationPreview", (Guid id) =>
{
    if (nodes.GetValueOrDefault(id) is not ConfigurationFileDto file) return NotFound(id);
    var newest = masters.Where(m => m.Type == file.Type).MaxBy(m => Version.Parse(m.Version))!;
    return Ok(new MigrationPreview { FromVersion = file.Version, ToVersion = newest.Version, MasterConfig = newest.Config });
});
app.MapPost("api/Migration/MigrateConfiguration", (MigrateConfigurationFileDto dto) =>
{
    if (nodes.GetValueOrDefault(dto.Id) is not ConfigurationFileDto file) return NotFound(dto.Id);
    if (!masters.Any(m => m.Type == file.Type && m.Version == dto.Version))
        return Error(400, $"Unknown version {dto.Version} of {file.Type}");
    file.Version = dto.Version;
    return Ok(true);
});

app.MapGet("api/Template/GetTemplateKeys", () => Ok(templates.Values.ToList()));
app.MapGet("api/Template/GetAvailableTemplateKeys", () => Ok(templates.Values.Where(k => k.Values.Count > 0).ToList()));
app.MapPost("api/Template/CreateTemplateKey", (TemplateKeyDto dto) =>
{
    dto.Values ??= [];
    return templates.TryAdd(dto.Name, dto) ? Ok(dto) : Error(400, $"Template key {dto.Name} exists");
});
app.MapDelete("api/Template/DeleteTemplateKey", (string keyName) =>
    templates.TryRemove(keyName, out _) ? Results.Json(new ResponseModel()) : Error(404, $"Template key {keyName} not found"));
app.MapPost("api/Template/AddTemplateValue", (string keyName, TemplateValueDto dto) =>
{
    if (!templates.TryGetValue(keyName, out var key)) return Error(404, $"Template key {keyName} not found");
    dto.Id = Guid.NewGuid();
    lock (key) key.Values.Add(dto);
    return Ok(dto);
});
app.MapDelete("api/Template/RemoveTemplateValue", (Guid id) =>
{
    foreach (var key in templates.Values)
        lock (key)
            if (key.Values.RemoveAll(v => v.Id == id) > 0)
                return Results.Json(new ResponseModel());
    return Error(404, $"Template value {id} not found");
});

app.MapGet("api/Tree/GetTreeNodes", () => Ok(nodes.Values.ToList()));
app.MapGet("api/Tree/GetNodeById", (Guid id) => nodes.TryGetValue(id, out var node) ? Results.Json(node) : NotFound(id));
app.MapDelete("api/Tree/DeleteNode", (Guid id) =>
{
    if (!nodes.ContainsKey(id)) return NotFound(id);
    void Delete(Guid nodeId)
    {
        foreach (var child in nodes.Values.Where(n => n.ParentId == nodeId).ToList())
            Delete(child.Id);
        nodes.TryRemove(nodeId, out _);
        texts.TryRemove(nodeId, out _);
    }
    Delete(id);
    return Results.Json(new ResponseModel());
});

app.Run();

record Master(string Type, string Version, string Config);
