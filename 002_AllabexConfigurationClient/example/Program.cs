// Example of ConfigurationApiClient: token, a category and a configuration file in it, its master and user configs,
// the user config updated and read back, the tree, the category deleted.
// dotnet run --project 002_AllabexConfigurationClient/example -- http://127.0.0.1:5090/ admin admin
using Allabex.Configuration.Client;
using Allabex.Configuration.Share.Models;
using Allabex.Configuration.Share.Models.Dto;
using Allabex.Services.Common.Exceptions;

var url = args[0].TrimEnd('/') + "/";
using var client = new ConfigurationApiClient(new HttpClient { BaseAddress = new Uri(url) });
var ct = CancellationToken.None;
try
{
    // The token returned here is passed to every later call.
    var token = await client.GetAccessTokenAsync(new UserCredentials { Login = args[1], Password = args[2] }, ct);
    var category = (await client.CreateConfigurationCategory(new ConfigurationCategoryDto { Name = "Example" }, token, ct)).Data;
    // Uses the first available type and its first version; an empty list fails with an indexing
    // exception, which the catch below does not handle.
    var type = (await client.GetAvailableConfigurationTypesAsync(token, ct)).Data[0];
    var file = (await client.CreateConfigurationFile(new ConfigurationFileDto
        { ParentId = category.Id, Name = "example.json", Type = type.Type, Version = type.Versions[0] }, token, ct)).Data;
    Console.WriteLine($"File {file.Name} ({file.Type} {file.Version}) in category {category.Name}");
    Console.WriteLine("Master config: " + (await client.GetMasterConfigAsync(file.Id, token, ct)).Data);
    Console.WriteLine("User config:   " + (await client.GetUserConfigAsync(file.Id, token, ct)).Data);
    await client.UpdateUserConfigAsync(new UpdateUserConfigDto { Id = file.Id, Content = "{ \"edited\": true }" }, token, ct);
    Console.WriteLine("User config:   " + (await client.GetUserConfigAsync(file.Id, token, ct)).Data);
    foreach (var node in (await client.GetTreeNodesAsync(token, ct)).Data)
        Console.WriteLine($"Node {node.Id} {node.Name} (parent {node.ParentId})");
    await client.DeleteNodeByIdAsync(category.Id, token, ct);
    // The node count printed after deletion shows whether the file node went with its category.
    Console.WriteLine($"Category deleted, {(await client.GetTreeNodesAsync(token, ct)).Data.Count} nodes left");
}
catch (RequestException e)
{
    Console.WriteLine("Request failed: " + e.Message);
    // Only RequestException is caught; it gives exit code 1, while a full run gives 0.
    return 1;
}
return 0;
